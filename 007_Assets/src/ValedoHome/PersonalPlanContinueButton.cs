/*
 * Drives the start/continue training button. Setup disables the button and halves the label's
 * alpha when there is no next exercise, or hides the whole object when no button is assigned. It
 * labels the button with the start key until at least one exercise is completed, then with the
 * continue key. Setup runs at the end of the frame after each enable and on every PlanChanged
 * event.
 */
using UnityEngine;
using System.Collections;

namespace ValedoHome
{
    public class PersonalPlanContinueButton : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_Label;
	
       	[SerializeField]
        private UIImageButton m_Button;
       
       	[LocalizationKey]
		[SerializeField]
		private string m_StartTrainingKey;
		
		[SerializeField]
		[LocalizationKey]
		private string m_ContinueTrainingKey;

        private void Start()
        {
            StartListening();
        }

        public void OnDestroy()
        {
            StopListening();
        }

        void OnEnable()
        {
            StartCoroutine(SetupRoutine());
        }

        void OnPlanChanged()
        {
            Setup();
        }

        /// <summary>
        /// Setup is deferred to the end of the frame in which the object was enabled.
        /// </summary>
        IEnumerator SetupRoutine()
        {
            yield return new WaitForEndOfFrame();
            Setup();
        }

        private void Setup()
        {
            // Without a label nothing is updated, including the button's enabled state.
            if (m_Label == null)
            {
                return;
            }
            //Make button not clickable
            if (PersonalPlanManager.Instance.GetNextExercise() == null)
            {
                if (m_Button != null)
                {
                    m_Button.enabled = false;
                    Color c = m_Label.color;
                    c.a = 0.5f;
                    m_Label.color = c;
                }
                else
                {
                    // Hiding the object doesn't drop the PlanChanged subscription made in Start,
                    // so a later plan change can reactivate it.
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if (m_Button != null)
                {
                    m_Button.enabled = true;
                    Color c = m_Label.color;
                    c.a = 1;
                    m_Label.color = c;
                }
                else
                {
                    gameObject.SetActive(true);
                }
            }
            
            // With no completed exercises the start key is used; with one or more, the continue
            // key.
            int numberOfCompletedExercises = PersonalPlanManager.Instance.GetTotalNumberOfCompletedExercises(false); 
            if (numberOfCompletedExercises == 0)
            {
                Localization.LocalizeAndSetOnLabel(m_Label, m_StartTrainingKey);
            }
            else
            {
                Localization.LocalizeAndSetOnLabel(m_Label, m_ContinueTrainingKey);
            }
        }

        private void StartNextExercise()
        {
            PersonalPlanManager.Instance.StartNextExercise();
        }

        #region Events

        private void StartListening()
        {
            if (PersonalPlanManager.Instance != null) PersonalPlanManager.Instance.PlanChanged += OnPlanChanged;
        }

        private void StopListening()
        {
            if (PersonalPlanManager.Instance != null) PersonalPlanManager.Instance.PlanChanged -= OnPlanChanged;
        }

        #endregion
    }
}
