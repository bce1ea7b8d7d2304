/*
 * Drives the player's audio and visual feedback: flying and ambient sounds, the on-path sound,
 * glow and material shine, camera saturation, and per-sensor movement-violation effects with
 * material highlights. Init must run first. It picks the pelvis or torso set of attached effects
 * and flying sound, parents effects to the player's bones, switches the path and ambient outputs
 * off, and builds the violation-level table with every level reset to None. After that,
 * UpdateSpeed and SetHeightT feed continuous parameters, SetOnPath updates path feedback, and the
 * cutscene methods toggle outputs. Several methods write float properties on the shared
 * m_player.m_playerMaterials.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PlayerEffects")]
    public class PlayerEffects : MonoBehaviour
    {
        [System.Serializable]
        public class FlyingSound
        {
            public AudioEmitter m_emitter;
            AudioCurveBasedVolume m_volumeFromSpeed;
            AudioCurveBasedPitch m_pitchFromHeight;
            AudioCurveBasedPitch m_pitchFromSpeed;

            public void Init()
            {
                if (m_emitter != null)
                {
                    m_volumeFromSpeed = m_emitter.GetComponent<AudioCurveBasedVolume>();
                    // Pitch components are told apart only by their order on the emitter: the
                    // first follows height and the second follows speed. With a single pitch
                    // component, only height changes pitch.
                    var pitches = m_emitter.GetComponents<AudioCurveBasedPitch>();
                    if (pitches.Length > 0)
                    {
                        m_pitchFromHeight = pitches[0];
                    }
                    if (pitches.Length > 1)
                    {
                        m_pitchFromSpeed = pitches[1];
                    }
                }
            }
            /// <summary>
            /// Speed drives both the volume curve and the second pitch curve. Any component that
            /// was not found is skipped.
            /// </summary>
            public void UpdateSpeed(float speed)
            {
                if (m_volumeFromSpeed != null)
                {
                    m_volumeFromSpeed.SetVolumeParameter(speed);
                }
                if (m_pitchFromSpeed != null)
                {
                    m_pitchFromSpeed.SetPitchParameter(speed);
                }
            }
            public void SetHeightT(float heightT)
            {
                if (m_pitchFromHeight != null)
                {
                    m_pitchFromHeight.SetPitchParameter(heightT);
                }
            }
        }

        public GameObject m_onPathSound;
        public AudioCrossFader m_ambientSoundCrossFader;
        public AudioEmitter m_ambientSoundPlayer;
        public FlyingSound m_flyingSoundTorso;
        public FlyingSound m_flyingSoundPelvis;
        /// <summary>
        /// Sound name passed to AudioController.Play when the player moves from off the path to on
        /// it.
        /// </summary>
        public string m_joinPathSound = "on_target_start";

        [System.Serializable]
        public class AttachedEffect
        {
            public GameObject m_attachObject;
            [HideInInspector]
            public EffectBase m_effect;
            public string m_boneToAttachTo;
            public void Init()
            {
                // The true argument includes inactive children, so an effect is found even while
                // its object is switched off.
                m_effect = m_attachObject == null ? null : m_attachObject.GetComponentInChildren<EffectBase>(true);
            }
        }

        public AttachedEffect[] m_effectsWhenUsingPelvis = new AttachedEffect[0];
        public AttachedEffect[] m_effectsWhenUsingTorso = new AttachedEffect[0];
        public EffectBase m_onPathEffect;

        /// <summary>
        /// Found lazily on the main camera by FindGrayscaleComponent.
        /// </summary>
        GrayscaleEffect m_grayscaleEffect;

        /// <summary>
        /// With m_saturationMax below, this bounds the saturation that SetOnPath sets;
        /// CutsceneStart resets saturation to the maximum.
        /// </summary>
        [SerializeField]
        float m_saturationMin = 0.5f;
        [SerializeField]
        float m_saturationMax = 1.0f;

        [System.Serializable]
        public class ViolationTypeEffects
        {
            /// <summary>
            /// Init and SetMovementViolationLevel_Internal index this array with every level value,
            /// so it must reach the highest level or they throw. Null slots are allowed and
            /// skipped.
            /// </summary>
            [AutoSizeArrayByEnum(typeof(SensorManager.MovementViolationLevel))]
            public AttachedEffect[] m_levelEffects = new AttachedEffect[0];
            public void Init(Player player)
            {
                for (int i = 0; i < m_levelEffects.Length; ++i)
                {
                    if (m_levelEffects[i] != null)
                    {
                        m_levelEffects[i].Init();
                        player.AttachGameObject(m_levelEffects[i].m_attachObject, m_levelEffects[i].m_boneToAttachTo, false);
                    }
                }

            }
        }
        [System.Serializable]
        public class BadMovementEffects
        {
            [AutoSizeArrayByEnum(typeof(SensorManager.MovementViolationType))]
            public ViolationTypeEffects[] m_violationEffects = new ViolationTypeEffects[0];

            /// <summary>
            /// Unlike level slots, each type entry is dereferenced here, so every slot must be
            /// filled.
            /// </summary>
            public void Init(Player player)
            {
                for (int i = 0; i < m_violationEffects.Length; ++i)
                {
                    m_violationEffects[i].Init(player);
                }
            }
        }
        /// <summary>
        /// Both sensor sets are initialised and attached in Init, whichever sensor drives the
        /// flying effects.
        /// </summary>
        public BadMovementEffects m_badMovementEffectPelvis = new BadMovementEffects();
        public BadMovementEffects m_badMovementEffectTorso = new BadMovementEffects();

        /// <summary>
        /// Current violation level of one sensor, one slot per MovementViolationType. Slots start
        /// at the enum's default value until Init resets them.
        /// </summary>
        class ViolationData
        {
            public SensorManager.MovementViolationLevel[] m_levels = new SensorManager.MovementViolationLevel[System.Enum.GetValues(typeof(SensorManager.MovementViolationType)).Length];
        }
        /// <summary>
        /// One entry per SensorType. Entries stay null until Init, so setting a violation level
        /// before Init throws.
        /// </summary>
        ViolationData[] m_violationLevels = new ViolationData[System.Enum.GetValues(typeof(ExerciseManager.SensorType)).Length];

        AttachedEffect[] m_attachedEffects;

        FlyingSound m_flyingSound;

        Player m_player;
        /// <summary>
        /// usingPelvis picks which attached effects and flying sound UpdateSpeed and SetHeightT
        /// will drive. Calling Init again re-attaches the chosen set and rebuilds the violation
        /// table.
        /// </summary>
        public void Init(Player player, bool usingPelvis)
        {
            m_player = player;
            if (usingPelvis)
            {
                m_attachedEffects = m_effectsWhenUsingPelvis;
                m_flyingSound = m_flyingSoundPelvis;
            }
            else
            {
                m_attachedEffects = m_effectsWhenUsingTorso;
                m_flyingSound = m_flyingSoundTorso;
            }
            // Entries of the chosen array are dereferenced without a null check.
            foreach (var eff in m_attachedEffects)
            {
                eff.Init();
                m_player.AttachGameObject(eff.m_attachObject, eff.m_boneToAttachTo, true);
            }

            // Path and ambient outputs start off. SetOnPath turns the path sound and effect back
            // on, and CutsceneEnd turns the ambient outputs back on.
            if (m_onPathSound != null)
            {
                m_onPathSound.SetActive(false);
            }
            if (m_onPathEffect != null)
            {
                m_onPathEffect.EnableEffectRecursive(false);
            }
            if (m_flyingSound != null)
            {
                m_flyingSound.Init();
            }

            if (m_ambientSoundPlayer != null)
            {
                m_ambientSoundPlayer.gameObject.SetActive(false);
            }
            if (m_ambientSoundCrossFader != null)
            {
                m_ambientSoundCrossFader.gameObject.SetActive(false);
            }

            m_badMovementEffectPelvis.Init(player);
            m_badMovementEffectTorso.Init(player);
            // Only the Pelvis sensor uses the pelvis set; every other sensor type maps to the
            // torso set, here and in SetMovementViolationLevel_Internal.
            foreach (ExerciseManager.SensorType sensorType in System.Enum.GetValues(typeof(ExerciseManager.SensorType)))
            {
                int sensor = (int)sensorType;
                m_violationLevels[sensor] = new ViolationData();
                var badMovement = sensorType == ExerciseManager.SensorType.Pelvis ? m_badMovementEffectPelvis : m_badMovementEffectTorso;
                foreach (SensorManager.MovementViolationType violationType in System.Enum.GetValues(typeof(SensorManager.MovementViolationType)))
                {
                    var violation = badMovement.m_violationEffects[(int)violationType];
                    // Every level effect is switched off first, so the only effect left on is the
                    // one the None call below enables.
                    foreach (SensorManager.MovementViolationLevel level in System.Enum.GetValues(typeof(SensorManager.MovementViolationLevel)))
                    {
                        var levelEffect = violation.m_levelEffects[(int)level];

                        if (levelEffect != null && levelEffect.m_effect != null)
                        {
                            levelEffect.m_effect.EnableEffectRecursive(false);
                        }
                    }
                    // The internal variant is used because the public one returns early when the
                    // default stored level already equals None. That would leave the None effect
                    // and the material highlights unset.
                    SetMovementViolationLevel_Internal(sensorType, violationType, SensorManager.MovementViolationLevel.None);
                }
            }
        }

        /// <summary>
        /// The lookup is repeated on every call until a GrayscaleEffect is found. After that the
        /// cached one is kept.
        /// </summary>
        void FindGrayscaleComponent()
        {
            if (m_grayscaleEffect == null && Camera.main != null)
            {
                m_grayscaleEffect = Camera.main.GetComponentInChildren<GrayscaleEffect>();
            }
        }

        /// <summary>
        /// Starts true, so a first SetOnPath(true) plays no join sound. The sound plays only on a
        /// false-to-true change.
        /// </summary>
        bool m_onPath = true;

        /// <summary>
        /// Requires Init, because m_attachedEffects is null before it. Each attached effect maps
        /// speed to intensity through its own curve.
        /// </summary>
        public void UpdateSpeed(float speed)
        {
            for (int i = 0; i < m_attachedEffects.Length; ++i)
            {
                var eff = m_attachedEffects[i];
                if (eff.m_effect != null)
                {
                    eff.m_effect.SetEffectIntensityFromCurveRecursive(speed);
                }
            }
            if (m_flyingSound != null)
            {
                m_flyingSound.UpdateSpeed(speed);
            }
        }
        /// <summary>
        /// heightT drives the height pitch of the flying sound and the ambient cross-fade volume.
        /// </summary>
        public void SetHeightT(float heightT)
        {
            if (m_flyingSound != null)
            {
                m_flyingSound.SetHeightT(heightT);
            }
            if (m_ambientSoundCrossFader != null)
            {
                m_ambientSoundCrossFader.SetVolumeParameter(heightT);
            }
        }
        /// <summary>
        /// Hides the path and ambient outputs, restores saturation to m_saturationMax and zeroes
        /// the shine on every player material.
        /// </summary>
        public void CutsceneStart()
        {
            if (m_onPathSound != null)
            {
                m_onPathSound.SetActive(false);
            }
            if (m_onPathEffect != null)
            {
                m_onPathEffect.EnableEffectRecursive(false);
            }

            if (m_ambientSoundPlayer != null)
            {
                m_ambientSoundPlayer.gameObject.SetActive(false);
            }
            if (m_ambientSoundCrossFader != null)
            {
                m_ambientSoundCrossFader.gameObject.SetActive(false);
            }

            FindGrayscaleComponent();
            if (m_grayscaleEffect != null)
            {
                m_grayscaleEffect.saturation = m_saturationMax;
            }

            for (int i = 0; i < m_player.m_playerMaterials.Length; i++)
            {
                m_player.m_playerMaterials[i].SetFloat("_ShineStrength", 0f);
            }
        }

        /// <summary>
        /// Only the ambient outputs come back here. The path sound and effect return with the next
        /// SetOnPath call.
        /// </summary>
        public void CutsceneEnd()
        {
           
            if (m_ambientSoundPlayer != null)
            {
                m_ambientSoundPlayer.gameObject.SetActive(true);
            }
            if (m_ambientSoundCrossFader != null)
            {
                m_ambientSoundCrossFader.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// distT sets the glow and shine, and distTRaw sets the saturation target. Example: distT
        /// 0.25 gives hit 0.75, and distT 1.4 gives hit 0. Only the lower bound is clamped, so a
        /// negative distT gives a hit above 1.
        /// </summary>
        public void SetOnPath(bool onPath, float distT, bool expectedToBeOnPath, float distTRaw)
        {
            if (m_onPath != onPath)
            {
                m_onPath = onPath;
                if (onPath)
                {
                    AudioController.Play(m_joinPathSound);
                }
            }

            if (m_onPathSound != null)
            {
                m_onPathSound.SetActive(onPath);
            }

            float hit = 1f - distT;
            if (hit < 0f)
            {
                hit = 0;
            }
            if (m_onPathEffect != null)
            {

                m_onPathEffect.EnableEffectRecursive(onPath);
                m_onPathEffect.SetEffectIntensityFromCurveRecursive(hit);
            }
            for (int i = 0; i < m_player.m_playerMaterials.Length; i++)
            {
                m_player.m_playerMaterials[i].SetFloat("_ShineStrength", hit);
            }

            FindGrayscaleComponent();
            if (m_grayscaleEffect != null)
            {
                // On an expected path section, saturation moves a fraction of Time.deltaTime
                // toward 1 - distTRaw/5. For example, distTRaw 2.5 targets 0.5, and at 60 fps each
                // frame closes about 1/60 of the gap. Otherwise saturation rises by 2 per second.
                if (expectedToBeOnPath)
                {
                    m_grayscaleEffect.saturation = Mathf.Lerp(m_grayscaleEffect.saturation, 1f-distTRaw/5, Time.deltaTime);
                }
                else
                {
                    m_grayscaleEffect.saturation += 2 * Time.deltaTime;
                }
                // With the defaults the result stays within [0.5, 1] whichever branch ran.
                m_grayscaleEffect.saturation = Mathf.Clamp(m_grayscaleEffect.saturation, m_saturationMin, m_saturationMax);
            }
        }

        /// <summary>
        /// One highlight value per channel is shared by both sensors. The Pelvis sensor writes
        /// green and every other sensor writes red, and both values are pushed to every material.
        /// </summary>
        float m_highlightRed;
        float m_highlightGreen;
        /// <summary>
        /// Switches off the effect for the stored level, stores the new level and switches on its
        /// effect. When the old and new levels are equal, the same effect is switched off and then
        /// on again.
        /// </summary>
        void SetMovementViolationLevel_Internal(ExerciseManager.SensorType sensorType, SensorManager.MovementViolationType type, SensorManager.MovementViolationLevel level)
        {
            int sensor = (int)sensorType;
            int violationType = (int)type;
            int newLevel = (int)level;
            int oldLevel = (int)m_violationLevels[sensor].m_levels[violationType];

            var badMovement = sensorType == ExerciseManager.SensorType.Pelvis ? m_badMovementEffectPelvis : m_badMovementEffectTorso;
            var oldEffect = badMovement.m_violationEffects[violationType].m_levelEffects[oldLevel];
            if (oldEffect != null && oldEffect.m_effect != null)
            {
                oldEffect.m_effect.EnableEffectRecursive(false);
            }

            m_violationLevels[sensor].m_levels[violationType] = level;

            var newEffect = badMovement.m_violationEffects[violationType].m_levelEffects[newLevel];
            if (newEffect != null && newEffect.m_effect != null)
            {
                newEffect.m_effect.EnableEffectRecursive(true);
            }

            // Any level other than None sets the channel to 1, so Mild, Medium and Severe give the
            // same highlight. None clears the channel.
            if (sensorType == ExerciseManager.SensorType.Pelvis)
            {
                switch (level)
                {
                    case SensorManager.MovementViolationLevel.None:
                        m_highlightGreen = 0;
                        break;
                    case SensorManager.MovementViolationLevel.Medium:
                        m_highlightGreen = 1f;
                        break;
                    case SensorManager.MovementViolationLevel.Mild:
                        m_highlightGreen = 1f;
                        break;
                    case SensorManager.MovementViolationLevel.Severe:
                        m_highlightGreen = 1f;
                        break;
                }
            }
            else
            {
                switch (level)
                {
                    case SensorManager.MovementViolationLevel.None:
                        m_highlightRed = 0;
                        break;
                    case SensorManager.MovementViolationLevel.Medium:
                        m_highlightRed = 1;
                        break;
                    case SensorManager.MovementViolationLevel.Mild:
                        m_highlightRed = 1;
                        break;
                    case SensorManager.MovementViolationLevel.Severe:
                        m_highlightRed = 1;
                        break;
                }
            }


            for (int i = 0; i < m_player.m_playerMaterials.Length; i++)
            {
                m_player.m_playerMaterials[i].SetFloat("_HighlightRed", m_highlightRed);
                m_player.m_playerMaterials[i].SetFloat("_HighlightGreen", m_highlightGreen);
            }
        }

        /// <summary>
        /// Skips all work when the stored level for this sensor and type already matches.
        /// </summary>
        public void SetMovementViolationLevel(ExerciseManager.SensorType sensorType, SensorManager.MovementViolationType type, SensorManager.MovementViolationLevel level)
        {
            SensorManager.MovementViolationLevel oldLevel = m_violationLevels[(int)sensorType].m_levels[(int)type];
            if (oldLevel == level)
            {
                return; //same level, do nothing                
            }

            SetMovementViolationLevel_Internal(sensorType, type, level);
        }
    }
}
