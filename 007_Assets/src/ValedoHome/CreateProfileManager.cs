/*
 * Collects name, birthday, gender and terms acceptance for a new profile. Each page's continue
 * button is enabled only while that page is valid, and the speech bubble text follows the page and
 * the terms state. OnEnable clears the form and reruns both checks, so the buttons match the
 * cleared state. CreateNewProfile checks the inputs and birthday again, passes a
 * SaveProfileBasicInfo to SaveGameManager, resets exercise defaults and clears several global
 * flags.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/StartupChoices/CreateProfileManager")]
    public class CreateProfileManager : MonoBehaviour
    {
        public UIInput m_nameInput;
        public NGUIScrollListPopup m_dayPopup;
        public NGUIScrollListPopup m_monthPopup;
        public NGUIScrollListPopup m_yearPopup;
        public UIToggle m_maleToggle;
        public UIToggle m_femaleToggle;
        public UIInteractable m_continueInteractableDetails;
        public UIToggle m_readTermsToggle;
        public UIInteractable m_continueInteractableTerms;
        public SpeechBubble m_speechBubble;

        /// <summary>
        /// Page 0 shows the first speech text; any other page shows text chosen by whether the
        /// terms were accepted.
        /// </summary>
        private int m_pageIndex;
        private bool m_detailsValid;
        private bool m_termsValid;

        private string m_associatedFacebookID = string.Empty;

        protected virtual void OnEnable()
        {
            m_nameInput.value = string.Empty;
            m_dayPopup.selectedIndex = 0;
            m_monthPopup.selectedIndex = 0;
            m_yearPopup.selectedIndex = 0;

            m_maleToggle.Set(false);
            m_femaleToggle.Set(false);
            m_readTermsToggle.Set(false);

            CheckValidity_Details();
            CheckValidity_Terms();
        }

        /// <summary>
        /// Page 0 always gets the first text; other pages get the second text until the terms
        /// toggle is on, then the third.
        /// </summary>
        private void UpdateSpeechBubbleText()
        {
            if (m_speechBubble == null)
            {
                return;
            }

            if (m_pageIndex == 0)
            {
                m_speechBubble.SetText("HOMEESPEAK_CREATEPROFILE1", false);
            }
            else if (!m_termsValid)
            {
                m_speechBubble.SetText("HOMEESPEAK_CREATEPROFILE2", false);
            }
            else
            {
                m_speechBubble.SetText("HOMEESPEAK_CREATEPROFILE3", false);
            }
        }

        /// <summary>
        /// The name must be non-empty and not the literal "NAME". The birthday must parse as a real
        /// calendar date that is not at or after the current moment. Either gender toggle must be
        /// on.
        /// </summary>
        public void CheckValidity_Details()
        {
            bool nameValid = false;
            bool birthayValid = false;
            bool genderSelected = false;

            if (m_nameInput != null)
            {
                nameValid = !string.IsNullOrEmpty(m_nameInput.value) && 
                    m_nameInput.value != "NAME";
            }

            if (m_dayPopup != null && m_monthPopup != null && m_yearPopup != null)
            {
                var dayText = m_dayPopup.text;
                // Pads a one-digit day to two digits, as the "dd" part of the format requires.
                if (dayText.Length == 1)
                {
                    dayText = "0" + dayText;
                }

                // The month number is the popup's selected index, so index 3 becomes "03"; index 0
                // gives "00", which fails to parse.
                var monthText = m_monthPopup.selectedIndex.ToString();
                if (monthText.Length == 1)
                {
                    monthText = "0" + monthText;
                }

                // With day "7", month index 3 and year "1985", this builds "1985/03/07", matching
                // "yyyy/MM/dd"; an impossible date such as "2001/02/30" fails to parse.
                var fullDate = string.Format("{2}/{1}/{0}", dayText, monthText, m_yearPopup.text);

                DateTime birthday;
                birthayValid = DateTime.TryParseExact(fullDate, "yyyy/MM/dd", 
                    System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, 
                    System.Globalization.DateTimeStyles.None, out birthday);

                if (birthayValid && (birthday >= DateTime.Now))
                {
                    birthayValid = false;
                }
            }

            if (m_maleToggle != null && m_femaleToggle != null)
            {
                genderSelected = m_maleToggle.value || m_femaleToggle.value;
            }

            m_detailsValid = nameValid && birthayValid && genderSelected;

            if (m_continueInteractableDetails != null)
            {
                m_continueInteractableDetails.SetActive(m_detailsValid);
            }

            UpdateSpeechBubbleText();
        }

        /// <summary>
        /// Terms are valid exactly while the read-terms toggle is on.
        /// </summary>
        public void CheckValidity_Terms()
        {
            m_termsValid = m_readTermsToggle.value;

            if (m_continueInteractableTerms != null)
            {
                m_continueInteractableTerms.SetActive(m_termsValid);
            }

            UpdateSpeechBubbleText();
        }

        public void SetCurrentProfilePage(int pageIndex)
        {
            m_pageIndex = pageIndex;
            UpdateSpeechBubbleText();
        }

        /// <summary>
        /// Returns without effect when any reference or popup text is missing, or when the birthday
        /// fails the same parse and future checks as CheckValidity_Details.
        /// </summary>
        public virtual void CreateNewProfile()
        {
            if (m_nameInput == null)
            {
                return;
            }

            if (m_dayPopup == null || m_monthPopup == null || m_yearPopup == null)
            {
                return;
            }

            if (m_maleToggle == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(m_dayPopup.text))
            {
                return;
            }
            if (string.IsNullOrEmpty(m_monthPopup.text))
            {
                return;
            }
            if (string.IsNullOrEmpty(m_yearPopup.text))
            {
                return;
            }

            var dayText = m_dayPopup.text;
            if (dayText.Length == 1)
            {
                dayText = "0" + dayText;
            }

            var monthText = m_monthPopup.selectedIndex.ToString();
            if (monthText.Length == 1)
            {
                monthText = "0" + monthText;
            }

            var fullDate = string.Format("{2}/{1}/{0}", dayText, monthText, m_yearPopup.text);

            DateTime birthday;
            var success = DateTime.TryParseExact(fullDate, "yyyy/MM/dd",
                System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat,
                System.Globalization.DateTimeStyles.None, out birthday);

            if (success && (birthday >= DateTime.Now))
            {
                success = false;
            }

            if (!success) 
            {
                return;
            }

            // If we have provided all necessary input, we can create the profile.
            SaveProfileBasicInfo profileInfo = new SaveProfileBasicInfo();
            profileInfo.m_playerName = m_nameInput.label.text;
            // With the male toggle off, Female is stored.
            profileInfo.m_gender = m_maleToggle.value ? 
                                        SaveProfileBasicInfo.Gender.Male : SaveProfileBasicInfo.Gender.Female;
            profileInfo.m_dateOfBirth = birthday;
            SaveGameManager.Instance.AddNewProfile(profileInfo, m_associatedFacebookID);
            ExerciseManager.Instance.SetDefaultValues();

            // Reset stretch reminder data.
            Global.ms_lastValidStretchRemindTypes.Clear();

            Global.ms_displayedEnvironmentPreparation = false;
            Global.m_playingFromPersonalPlanner = false;
            Global.ms_showPersonalPlannerResultsScreen = false;
        }
    }
}
