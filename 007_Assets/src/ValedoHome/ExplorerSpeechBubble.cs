/*
 * Shows a localised hint in a label and, after a delay counted in real time or when a watched
 * choice reports an interface change, runs an action list. Start and each later enable reset the
 * countdown and text through Initialise, Update drives the countdown, and Localize picks either
 * the help key or the current exercise mode description depending on m_displayedModeText.
 */
using UnityEngine;

namespace ValedoHome {
    //########## CLASS DESCRIPTION ##########
    // This class manages the explorer speech bubble text

    [RequireComponent(typeof(UILabel))]
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ExplorerSpeechBubble")]
    public class ExplorerSpeechBubble : MonoBehaviour
    {
        public GameObject m_switchToModeTextActions;

        private bool m_started = false;
        private UILabel m_uiLabel;
        private bool m_displayedModeText = false;
        private float m_modeTextTimer = 0.0f;

        [LocalizationKeyAttribute]
        public string m_helpKey = string.Empty;
        public float m_modeTextDelayTime = 10.0f;
        public NGUIChoice[] m_notifiers = new NGUIChoice[0];

        private ValedoLanguage m_language = ValedoLanguage.English;

        protected virtual void OnEnable()
        {
            // The first OnEnable comes before Start, so the label has not been fetched yet; Start
            // performs that first initialisation, and later enables restart the countdown and
            // text.
            if (m_started)
            {
                Initialise();
            }

            for (int i = 0; i < m_notifiers.Length; i++)
            {
                m_notifiers[i].m_onChangeParam += new NGUIChoice.OnChange(SwitchToModeText);
            }
        }

        protected virtual void OnDisable()
        {
            for (int i = 0; i < m_notifiers.Length; i++)
            {
                m_notifiers[i].m_onChangeParam -= new NGUIChoice.OnChange(SwitchToModeText);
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
            m_modeTextTimer = m_modeTextDelayTime;
            m_displayedModeText = false;
            Localize();
        }

        private void ApplyModeText()
        {
            m_displayedModeText = true;
            m_modeTextTimer = 0.0f;
            Localize();
        }

        public void SwitchToModeText(bool interfaceChange)
        {
            if (interfaceChange)
            {
                ActionListManager.Execute(m_switchToModeTextActions, false, true);
            }
        }

        void OnLocalize(ValedoLanguage newLanguage)
        {
            if (m_language != newLanguage)
            {
                Localize();
            }
        }

        //########## LOCALIZE ##########
        private void Localize()
        {
            // Stored before the early returns so OnLocalize can skip repeated calls for the same
            // language even when nothing was drawn.
            m_language = Localization.CurrentLanguage;

            if (m_uiLabel == null)
            {
                return;
            }

            if (ExerciseManager.Instance == null)
            {
                return;
            }

            string localisingKey = m_displayedModeText == false ? m_helpKey : ExerciseManager.Instance.CurrentExerciseModeData().m_description;

            // An empty or null key clears the label instead of being looked up.
            m_uiLabel.text = string.IsNullOrEmpty(localisingKey) == false ? Localization.Localize(localisingKey) : string.Empty;
        }

        protected virtual void Update()
        {
            // With the default 10 s delay the action list runs once after 10 s of unscaled time;
            // the timer then stays at or below zero until Initialise resets it, and a delay of 0
            // never fires.
            if (m_modeTextTimer > 0.0f)
            {
                m_modeTextTimer -= RealTime.deltaTime;

                if (m_modeTextTimer <= 0.0f)
                {
                    SwitchToModeText(true);
                }
            }
        }
    }
}
