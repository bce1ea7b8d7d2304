/*
 * Shows an exercise group's icon on the attached UISprite. It follows either the current group or
 * a fixed index within the current village group. After Start has run once, every enable
 * re-applies the icon and subscribes to exercise-mode changes, and every disable unsubscribes, so
 * each cycle adds and removes one handler. The sprite's width is then set to match the atlas
 * sprite's aspect ratio at the current height.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ExerciseGroupIcon")]
    [RequireComponent(typeof(UISprite))]
    public class ExerciseGroupIcon : MonoBehaviour
    {
        /// <summary>
        /// -1 follows the current exercise group; 0 to 2 select a group by its position in the
        /// current village group.
        /// </summary>
        [Range(-1, 2)]
        public int m_groupIndex = -1;
        public bool m_dynamicChange = true;
        /// <summary>
        /// Chooses the fill variant of the group icon instead of the plain one.
        /// </summary>
        public bool m_fill = false;

        /// <summary>
        /// In Unity, OnEnable runs before Start on the first activation. This flag leaves that
        /// first initialisation to Start, so the handler is not subscribed twice.
        /// </summary>
        private bool m_started = false;
        private UISprite m_uiSprite = null;

        protected virtual void OnEnable()
        {
            m_uiSprite = GetComponent<UISprite>();
            if (m_started)
            {
                Initialise();
            }
        }

        protected virtual void OnDisable()
        {
            //Sesion need not be set
            if (ExerciseManager.Instance != null)
            {
                ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
            }
        }

        protected virtual void Start()
        {
            m_uiSprite = GetComponent<UISprite>();

            m_started = true;

            Initialise();
        }

        private void Initialise()
        {
            Apply();

            //Sesion need not be set
            if (ExerciseManager.Instance != null)
            {
                ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
            }
        }

        private void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
        {
            if (m_dynamicChange)
            {
                Apply();
            }
        }

        private void Apply()
        {
            //Sesion need not be set
            if (ExerciseManager.Instance == null)
            {
                return;
            }

            if (m_uiSprite == null)
            {
                return;
            }

            ExerciseManager.ExerciseGroupTableEntry exerciseGroup = null;
            if (m_groupIndex < 0)
            {
                exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroupData();
            }
            else
            {
                // An index at or past the group count leaves exerciseGroup null, and the sprite is
                // hidden.
                if (m_groupIndex < ExerciseManager.Instance.GetNoofExerciseGroupsInCurrentVillageGroup())
                {
                    ExerciseManager.ExerciseGroup group = ExerciseManager.Instance.GetExerciseGroupFromIndexInCurrentVillageGroup(m_groupIndex);
                    exerciseGroup = ExerciseManager.Instance.ExerciseGroupData(group);
                }
            }

            string spriteName = null;
            if (exerciseGroup != null)
            {
                // A group with no atlas, or one marked disabled, produces no sprite name, and the
                // sprite is disabled.
                if (exerciseGroup.m_iconAtlas != null && !exerciseGroup.m_disabled)
                {
                    if (!m_fill)
                    {
                        spriteName = exerciseGroup.m_iconSprite;
                    }
                    else
                    {
                        spriteName = exerciseGroup.m_iconFillSprite;
                    }
                }
            }

            if (!string.IsNullOrEmpty(spriteName))
            {
                m_uiSprite.enabled = true;

                m_uiSprite.atlas = exerciseGroup.m_iconAtlas;
                m_uiSprite.spriteName = spriteName;

                UISpriteData spriteData = m_uiSprite.GetAtlasSprite();
                if (spriteData != null)
                {
                    //Account for border padding
                    float width = spriteData.width + spriteData.paddingLeft + spriteData.paddingRight;
                    float height = spriteData.height + spriteData.paddingTop + spriteData.paddingBottom;
                    m_uiSprite.width = Mathf.RoundToInt(m_uiSprite.height * (width / height));
                }
            }
            else
            {
                m_uiSprite.enabled = false;
            }
        }
    }
}
