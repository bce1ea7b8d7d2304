/*
 * Controls the personal plan screen and switches it between normal and edit modes through the
 * State setter. That setter drives the header buttons, footers, exercise panels, title and week
 * strip. From Start to OnDestroy it listens to PersonalPlanManager.PlanChanged. On each change
 * OnPlanChanged picks between the start-date and continue buttons. It then runs the plan-completed
 * popup, the unfinished-exercises popup, or otherwise refreshes the explanation panel and stop
 * button. OnEnable hides the village object, resets to normal mode and runs OnPlanChanged
 * directly; OnDisable shows the village object again. Popups are started by passing action-list
 * objects to ActionListManager.Execute.
 */
using UnityEngine;
using Belletro.IMUSensorAPI;

namespace ValedoHome
{
	public class PersonalPlan : MonoBehaviour
	{
		[SerializeField]
		private UILabel Title;
		
		[SerializeField]
		private UILabel SubTitle;
		
		[SerializeField]
		private UISprite editModeBackground;
		
		[SerializeField]
		private GameObject headerEditModeButton;
		
		[SerializeField]
		private GameObject headerNormalModeButton;
		
		[SerializeField]
		private GameObject headerReportButton;
		
		[SerializeField]
		private GameObject headerStopPlanButton;
		
		[SerializeField]
		private UIInteractable addExerciseButton;
		
		[SerializeField]
		private GameObject setStartDateButton;
		
		[SerializeField]
		private GameObject continueButton;
		
		[SerializeField]
		private GameObject footerEditMode;
		
		[SerializeField]
		private GameObject footerNormalMode;
		
		[SerializeField]
		private PersonalPlanExerciseInformation exerciseInformationPanel;
		
		[SerializeField]
		private PersonalPlanOverview overviewPanel;
		
		[SerializeField]
		private PersonalPlanExercisesOverview exercisesOverviewPanel;
        
		[SerializeField]
        private PersonalPlanSetStartDatePopup setStartDatePopupPanel;

		[SerializeField]
		private GameObject explenationPanel;

		[SerializeField]
		private PersonalPlanExerciseInformationPopup exerciseInformationPopup;

        [SerializeField]
        private GameObject unfinishedExercisesPopupActionList;

        [SerializeField]
        private GameObject planCompletedPopupActionList;

        // plan in progress, and user wants to edit the plan
        [SerializeField]
        private GameObject stopPlanPopupActionList;

        // when the user wants to delete a week
        [SerializeField]
        private GameObject deleteWeekActionList;

        [SerializeField]
        private GameObject weekScrollView;

        [SerializeField]
        private GameObject villageObject;

        /// <summary>
        /// Written only by SaveVillageGroup and read back by RestoreVillageGroup, so restoring
        /// without saving first writes the default value.
        /// </summary>
        private ExerciseManager.VillageExerciseGroup lastVillageGroup;

        private ExerciseManager.ExerciseGroup popupExerciseInformationExerciseGroup;

        private PersonalPlanState state;

	    /// <summary>
	    /// Every assignment re-runs SetEditMode, even with the same value. A value other than the
	    /// two handled states is only stored.
	    /// </summary>
	    public PersonalPlanState State
	    {
            get { return state; }
            set
            {
                state = value;

                switch (state)
                {
                    case PersonalPlanState.Normal:
                        {
                            SetEditMode(false);
                            break;
                        }
                    case PersonalPlanState.EditMode:
                        {
                            SetEditMode(true);
                            break;
                        }
                }
            }
	    }

        private void Start()
        {
            StartListening();
        }
		
		private void OnDestroy()
		{
		    StopListening();
		}
		
		/// <summary>
		/// The report button is shown in both modes. The stop button's visibility is worked out by
		/// UpdateStopPlanButton.
		/// </summary>
		private void SetEditMode(bool EditModeEnabled)
		{
			headerEditModeButton.SetActive(!EditModeEnabled);
			headerNormalModeButton.SetActive(EditModeEnabled);
			headerReportButton.SetActive(true);

		    UpdateStopPlanButton();
            
			footerEditMode.SetActive(EditModeEnabled);
			footerNormalMode.SetActive(!EditModeEnabled);
			
			exercisesOverviewPanel.gameObject.SetActive(EditModeEnabled);
			
			overviewPanel.EnableEditMode(EditModeEnabled);

			// In edit mode the add-exercise button works only while the exercise information panel
			// is open. AddExercise and ShowExerciseInformation switch it off and on.
			if (EditModeEnabled)
            {
                addExerciseButton.enabled = exerciseInformationPanel.gameObject.activeSelf;
            }
			
			editModeBackground.gameObject.SetActive(EditModeEnabled);

            if (EditModeEnabled)
            {
                // The localized title takes the active save profile's player name as its format
                // argument.
                Title.text = string.Format(Localization.Localize("PERSONALPLAN_TITLEEDITMODE").ToString(), SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_playerName.ToString());
            }
            else
            {
                Title.text = string.Format(Localization.Localize("PERSONALPLAN_TITLE").ToString(), SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_playerName.ToString());
            }

            if (EditModeEnabled)
            {
                weekScrollView.SetActive(true);
            }
            else
            {
                // Leaving edit mode hides the week strip only when the plan has no exercises.
                // Otherwise the strip keeps whatever state it had.
                if (PersonalPlanManager.Instance.GetTotalExercises () == 0 )
                {
                    weekScrollView.SetActive(false);
                }

            }
        }

        public void SaveVillageGroup()
        {
            lastVillageGroup = ExerciseManager.Instance.CurrentVillageGroup;
        }

        public void RestoreVillageGroup()
        {
            Debug.Log(lastVillageGroup);
            ExerciseManager.Instance.CurrentVillageGroup = lastVillageGroup;
        }
		
		/// <summary>
		/// State is set before OnPlanChanged so that the explanation panel and stop button see
		/// normal mode. On the first enable this runs before Start subscribes, which is why
		/// OnPlanChanged is called directly.
		/// </summary>
		private void OnEnable()
		{
            if (villageObject != null)
            {
               villageObject.SetActive(false);
            }

			State = PersonalPlanState.Normal;

            OnPlanChanged();
        }

        private void OnDisable()
        {
            if (villageObject != null)
            {
                villageObject.SetActive(true);
            }
        }

        /// <summary>
        /// IsPlanDone is read before switching modes. If the plan was already done, the overview
        /// panel is refreshed after edit mode is on.
        /// </summary>
        public void EnableEditMode()
        {
            bool loadStartBeforeActive = PersonalPlanManager.Instance.IsPlanDone();

			State = PersonalPlanState.EditMode;
			UpdateExplenationPanel();

            if (loadStartBeforeActive)
            {
                Refresh();
            }
        }
		
  		public void DisableEditMode()
        {
            State = PersonalPlanState.Normal;
    		UpdateExplenationPanel();
		}
		
		/// <summary>
		/// After the overview adds the week, the exercise list opens so the new week can be filled.
		/// </summary>
		public void AddWeek()
		{
			overviewPanel.AddWeek();
			AddExercise();
		}
		
		public void AddExercise()
		{
		    exerciseInformationPanel.gameObject.SetActive(false);
			exercisesOverviewPanel.gameObject.SetActive(true);
			addExerciseButton.enabled = false;
		}
		
		public void ShowExerciseInformation(int weekID, PlannerExerciseData exerciseData)
		{
			exercisesOverviewPanel.gameObject.SetActive(false);
		    exerciseInformationPanel.ShowExerciseInformation(weekID, exerciseData);
	        addExerciseButton.enabled = true;
		}

		public void ShowExerciseInformationPopup()
		{
			ActionListManager.Execute(exerciseInformationPopup.activateSelfActionlist, true, true);
		}

	    /// <summary>
	    /// A plan with no exercises can't be scheduled, so the popup stays closed.
	    /// </summary>
	    public void ShowSetStartDatePopup()
	    {
	        if ( PersonalPlanManager.Instance.GetTotalExercises () == 0)
	        {

	            return;
	        }
            setStartDatePopupPanel.gameObject.SetActive(true);
        }

        public void ShowStopPlanPopup()
        {
            ActionListManager.Execute(stopPlanPopupActionList);
        }

        public void ShowDeleteWeekPopup()
        {
            ActionListManager.Execute(deleteWeekActionList);
        }
			
		public void ContinuePlan()
		{
			PersonalPlanManager.Instance.StartNextExercise();
		}

        public void HideStopButton()
        {
            headerStopPlanButton.SetActive(false);
        }

        /// <summary>
        /// SetPlanDoneIfRequired runs first so that the IsPlanDone checks below see the updated
        /// status. Only a started plan that isn't done shows Continue instead of the start-date
        /// button. A completed-plan popup takes priority over the unfinished-exercises popup. The
        /// explanation panel and stop button are refreshed only when neither popup runs.
        /// </summary>
        private void OnPlanChanged()
        {
            PersonalPlanManager.Instance.SetPlanDoneIfRequired();
            
            if (PersonalPlanManager.Instance.HasPlanStarted() && !PersonalPlanManager.Instance.IsPlanDone())
            {
                setStartDateButton.SetActive(false);
                continueButton.SetActive(true);
            }
            else
            {
                setStartDateButton.SetActive(true);
                continueButton.SetActive(false);
            }
			
			if (PersonalPlanManager.Instance.IsPlanDone())
			{
                ActionListManager.Execute(planCompletedPopupActionList);
			}
			else if (PersonalPlanManager.Instance.PreviousWeekUnfinishedExercises() > 0)
			{
			    ActionListManager.Execute(unfinishedExercisesPopupActionList);
            }
            else
            {
                UpdateExplenationPanel();
                UpdateStopPlanButton();
            }
		}
        
		private void UpdateExplenationPanel()
		{
			// The explanation shows only for an empty, unstarted plan outside edit mode.
			if (!PersonalPlanManager.Instance.HasPlanStarted() && State != PersonalPlanState.EditMode && PersonalPlanManager.Instance.GetTotalExercises() == 0)
			{
				explenationPanel.SetActive(true);
			}
			else
			{
				explenationPanel.SetActive(false);
			}
		}

        /// <summary>
        /// The button is hidden first and shown again only for a started plan outside edit mode.
        /// </summary>
        private void UpdateStopPlanButton()
        {
            bool isEditMode = State == PersonalPlanState.EditMode;

            headerStopPlanButton.SetActive(false);
            if (PersonalPlanManager.Instance.HasPlanStarted())
            {
                headerStopPlanButton.SetActive(!isEditMode);
            }
        }
		
		#region Events

        /// <summary>
        /// If the manager instance doesn't exist at Start, this screen never subscribes and only
        /// updates on enable.
        /// </summary>
        private void StartListening()
		{
            if (PersonalPlanManager.Instance != null) PersonalPlanManager.Instance.PlanChanged += OnPlanChanged;
		}
		
		private void StopListening()
		{
            if (PersonalPlanManager.Instance != null) PersonalPlanManager.Instance.PlanChanged -= OnPlanChanged;
		}

		#endregion

        public void Refresh()
        {
            overviewPanel.Refresh();
        }
	}
}
