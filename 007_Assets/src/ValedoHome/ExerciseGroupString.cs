/*
 * Writes an exercise group's localized title into the attached UILabel. It follows either the
 * current group or a fixed index within the current village group. If the label is the label of a
 * UIInput in a parent object, the title goes into that input's default text instead. It
 * re-localizes on exercise-mode changes when m_dynamicChange is set, and on a language change. The
 * setup in Start and OnEnable and the subscription pairing match the icon component.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ExerciseGroupString")]
    [RequireComponent(typeof(UILabel))]
    public class ExerciseGroupString : MonoBehaviour
    {
        [Range(-1, 2)]
        public int m_groupIndex = -1;
        public bool m_dynamicChange = true;

        /// <summary>
        /// OnEnable runs before Start on first activation, so initialisation waits for Start and
        /// later enables repeat it.
        /// </summary>
        private bool m_started = false;
        private UILabel m_uiLabel = null;
        private UIInput m_uiInput = null;
        /// <summary>
        /// The language used at the last Localize, compared in OnLocalize to skip redundant work.
        /// </summary>
        private ValedoLanguage m_language = ValedoLanguage.English;

        protected virtual void OnEnable()
        {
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
            m_uiLabel = GetComponent<UILabel>();
            // The UIInput search is done only when a label exists; Localize compares the input's
            // label with this label to decide where the text goes.
            m_uiInput = (m_uiLabel != null) ? NGUITools.FindInParents<UIInput>(gameObject) : null;

            m_started = true;

            Initialise();
        }

        private void Initialise()
        {
            Localize();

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
                Localize();
            }
        }

        /// <summary>
        /// Re-localizes only when the incoming language differs from the stored one.
        /// </summary>
        private void OnLocalize(ValedoLanguage newLanguage)
        {
            if (m_language != newLanguage)
            {
                Localize();
            }
        }

        private void Localize()
        {
            // The language is recorded before the early returns, so a failed attempt still counts
            // as done for that language.
            m_language = Localization.CurrentLanguage;

            //Sesion need not be set
            if (ExerciseManager.Instance == null)
            {
                return;
            }

            if (m_uiLabel == null)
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
                if (m_groupIndex < ExerciseManager.Instance.GetNoofExerciseGroupsInCurrentVillageGroup())
                {
                    ExerciseManager.ExerciseGroup group = ExerciseManager.Instance.GetExerciseGroupFromIndexInCurrentVillageGroup(m_groupIndex);
                    exerciseGroup = ExerciseManager.Instance.ExerciseGroupData(group);
                }
            }

            // A missing group or an empty title key leaves an empty string, which clears the text.
            string description = string.Empty;
            if (exerciseGroup != null)
            {
                string titleKey = exerciseGroup.m_title;
                if (!string.IsNullOrEmpty(titleKey))
                {
                    description = Localization.Localize(titleKey);
                }
            }

            if ((m_uiInput != null) && (m_uiInput.label == m_uiLabel))
            {
                m_uiInput.defaultText = description;
            }
            else
            {
                m_uiLabel.text = description;
            }
        }
    }
}
