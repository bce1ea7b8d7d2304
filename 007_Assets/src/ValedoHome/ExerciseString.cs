/*
 * Fills the attached UILabel with a localized string whose key comes from ExerciseManager's
 * current village group, exercise group or exercise mode, as selected by m_stringType. It
 * re-localizes on exercise-mode changes when m_dynamicChange is set, and in OnLocalize when the
 * language differs from the one last used. Start does the first initialisation, later enables
 * repeat it, and OnDisable removes the mode handler.
 */
using UnityEngine;

namespace ValedoHome
{
    [RequireComponent(typeof(UILabel))]
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ExerciseString")]
    public class ExerciseString : MonoBehaviour
    {
        public StringType m_stringType;
        public bool m_dynamicChange = true;

        /// <summary>
        /// Keeps OnEnable from initialising before Start on the first activation.
        /// </summary>
        private bool m_started = false;
        private UILabel m_uiLabel = null;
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

        private void OnLocalize(ValedoLanguage newLanguage)
        {
            if (m_language != newLanguage)
            {
                Localize();
            }
        }

        /// <summary>
        /// Records the language, picks the key for the string type and localizes it. If no key
        /// results, the label keeps its current text.
        /// </summary>
        private void Localize()
        {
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

            string key = null;
            switch (m_stringType)
            {
                case StringType.VillageGroupTitle:
                    key = ExerciseManager.Instance.CurrentVillageGroupData().m_title;
                    break;
                case StringType.ExerciseModeTitle:
                    key = ExerciseManager.Instance.CurrentExerciseModeData().m_title;
                    break;
                // The tutorial description is read from the exercise group data, not from the mode
                // data.
                case StringType.ExerciseModeTutorialDescription:
                    key = ExerciseManager.Instance.CurrentExerciseGroupData().m_tutorialDescription;
                    break;
                case StringType.ExerciseModeDescription:
                    key = ExerciseManager.Instance.CurrentExerciseModeData().m_description;
                    break;
                case StringType.ExerciseGroupTitle:
                    key = ExerciseManager.Instance.CurrentExerciseGroupData().m_title;
                    break;

            }

            // ExerciseGroupExplorerText and ExerciseDifficulty have no case, so the key stays
            // null. For those types, and for an empty key, the label is left unchanged.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            m_uiLabel.text = Localization.Localize(key);
        }

        public enum StringType
        {
            VillageGroupTitle,
            ExerciseGroupExplorerText,
            ExerciseModeTitle,
            ExerciseModeTutorialDescription,
            ExerciseModeDescription,

            ExerciseGroupTitle,
			ExerciseDifficulty,
        }
    }
}
