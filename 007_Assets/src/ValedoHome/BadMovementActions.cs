/*
 * Each frame, unless the game is paused, this component reads a violation level for every
 * violation type from both the pelvis and torso sensors, storing them by the type's position in
 * the enum's value array. While the player is in a cutscene every level is forced to None. Both
 * arrays pass down nested serializable classes: each type routes its level to a per-type object,
 * and on a change that object hides every level entry and then shows the one for the new level by
 * running action objects. One shared level on the static instance can block all further changes
 * until ResolveBlockingViolation is called with that same level. Start must run before Update,
 * because Start fills the value array that Update loops over.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/BadMovementActions")]
    public class BadMovementActions : MonoBehaviour
    {
        /// <summary>
        /// Enum values in declaration order, filled in Start; the pelvis and torso arrays use the
        /// same positions, so slot N belongs to the N-th declared violation type.
        /// </summary>
        private SensorManager.MovementViolationType[] m_violationTypeValues;

        [Serializable]
        public class BadMovementTypeActions
        {
            [SerializeField]
            [AutoSizeArrayByEnum(typeof(SensorManager.MovementViolationType))]
            private BadMovementLevelActions[] m_types = new BadMovementLevelActions[0];

            public void UpdateState( SensorManager.MovementViolationLevel[] levelsPerType )
            {
                // Bounded by the shorter array, so a serialized array whose size differs from the
                // enum count skips the extra entries instead of throwing.
                int length = Mathf.Min( levelsPerType.Length, m_types.Length );
                for( int index = 0; index < length; ++index )
                {
                    m_types[index].UpdateState( levelsPerType[index] );
                }
            }

            [Serializable]
            public class BadMovementLevelActions
            {
                /// <summary>
                /// Starts at None, so a first call with None returns at once and no hide actions
                /// run at startup.
                /// </summary>
                private SensorManager.MovementViolationLevel m_level = SensorManager.MovementViolationLevel.None;

                [AutoSizeArrayByEnum(typeof(SensorManager.MovementViolationLevel))]
                [SerializeField]
                private BadMovementActionPair[] m_levels = new BadMovementActionPair[0];

                public void UpdateState(SensorManager.MovementViolationLevel level)
                {
                    if( level == m_level )
                        return;

                    // Can't run as already blocked by another violation
                    if (BadMovementActions.GetInstance().GetBlockingViolation() != SensorManager.MovementViolationLevel.None)
                        return;

                    // Stored only after the blocking check passes, so a change refused while
                    // blocked still differs from m_level and is retried on a later frame.
                    m_level = level;

                    int levelCount = m_levels.Length;

                    // Hide all first
                    for (int newLevelIndex = 0; newLevelIndex < levelCount; ++newLevelIndex)
                    {
                        m_levels[newLevelIndex].UpdateState(false);
                    }

                    // Show only the one...
                    int idxLevel = (int)level;
                    for (int newLevelIndex = 0; newLevelIndex < levelCount; ++newLevelIndex)
                    {                        
                        // The hide loop has already made every pair inactive, so here only the
                        // matching index changes state. Example: moving to level 2 with four
                        // entries runs the previous entry's hide actions above, then entry 2's
                        // show actions.
                        m_levels[newLevelIndex].UpdateState(newLevelIndex == idxLevel);
                    }

                    // Checking violation level, don't check for none blocking.
                    if (m_levels[idxLevel].IsBlocking() && level != SensorManager.MovementViolationLevel.None)
                    {
                        // The shared level is now set, so every level object for every type and
                        // both sensors returns early, leaving its display frozen until the
                        // matching level is resolved.
                        BadMovementActions.GetInstance().SetBlockingViolation(level);
                    }
                }

                [Serializable]
                public class BadMovementActionPair
                {
                    [SerializeField]
                    private GameObject m_showActions;

                    [SerializeField]
                    private GameObject m_hideActions;
                    
                    [SerializeField]
                    private bool m_blockingViolation;

                    /// <summary>
                    /// Whether show actions were run last; the early return in UpdateState means
                    /// each transition runs its action object once.
                    /// </summary>
                    private bool m_active;

                    public bool IsBlocking()
                    {
                        return m_blockingViolation;
                    }

                    public void UpdateState(bool active)
                    {
                        if( active == m_active )
                            return;

                        m_active = active;

                        // Going inactive runs the hide object and going active runs the show
                        // object.
                        ActionListManager.Execute( (!active) ? m_hideActions : m_showActions );
                    }
                }
            }
        }

        [SerializeField]
        private BadMovementTypeActions m_pelvis = new BadMovementTypeActions();
        [SerializeField]
        private BadMovementTypeActions m_torso = new BadMovementTypeActions();

        /// <summary>
        /// Sized from the enum count when the component is constructed; Start resets each slot to
        /// None.
        /// </summary>
        private SensorManager.MovementViolationLevel[] m_levelsPelvis = new SensorManager.MovementViolationLevel[Enum.GetValues( typeof( SensorManager.MovementViolationType ) ).Length];
        private SensorManager.MovementViolationLevel[] m_levelsTorso = new SensorManager.MovementViolationLevel[Enum.GetValues( typeof( SensorManager.MovementViolationType ) ).Length];
        /// <summary>
        /// Set in Awake, so with several components the last one to wake is what GetInstance
        /// returns.
        /// </summary>
        private static BadMovementActions m_instance = null;

        /// <summary>
        /// Shared by every level object; it is not None while some entry marked as blocking is
        /// shown.
        /// </summary>
        private SensorManager.MovementViolationLevel m_blockingViolation;

        public static BadMovementActions GetInstance()
        {
            return m_instance;
        }

        public SensorManager.MovementViolationLevel GetBlockingViolation()
        {
            return m_blockingViolation;
        }

        public void SetBlockingViolation(SensorManager.MovementViolationLevel level)
        {
            m_blockingViolation = level;
        }

        protected virtual void Awake()
        {
            m_instance = this;
        }

        protected virtual void Start()
        {
            m_violationTypeValues = HelperFunctions.CreateEnumValueArray<SensorManager.MovementViolationType>();
            for( int index = 0, length = m_violationTypeValues.Length; index < length; ++index )
            {
                m_levelsPelvis[index] = SensorManager.MovementViolationLevel.None;
                m_levelsTorso[index] = SensorManager.MovementViolationLevel.None;
            }
        }

        protected virtual void Update()
        {
            if( Global.IsPaused() )
                return;

            Player player = Player.Instance;
            // A missing player counts as not in a cutscene.
            bool playerInCutscene = player != null && player.IsInCutscene;

            for( int index = 0, length = m_violationTypeValues.Length; index < length; ++index )
            {
                SensorManager.MovementViolationType violationType = m_violationTypeValues[index];
                // In a cutscene every level reads as None, which hides any shown entry unless a
                // block is active.
                m_levelsPelvis[index] = (playerInCutscene) ? SensorManager.MovementViolationLevel.None : SensorManager.Instance.GetMovementViolationLevel( ExerciseManager.SensorType.Pelvis, violationType );
                m_levelsTorso[index] = (playerInCutscene) ? SensorManager.MovementViolationLevel.None : SensorManager.Instance.GetMovementViolationLevel( ExerciseManager.SensorType.Torso, violationType );
            }
            
            // Pelvis runs first, so a blocking level set by a pelvis entry stops torso changes in
            // the same frame.
            m_pelvis.UpdateState( m_levelsPelvis );
            m_torso.UpdateState( m_levelsTorso );
        }

        public void ResolveBlockingViolation(SensorManager.MovementViolationLevel level)
        {
            // Clears only a matching level; resolving a different level leaves the current block
            // in place.
            if (m_blockingViolation == level)
            {
                m_blockingViolation = SensorManager.MovementViolationLevel.None;
            }
        }
    }
}
