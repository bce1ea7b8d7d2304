using System;
using UnityEngine;

namespace ValedoHome
{
	/*
	 * Main exercise in timelime for the personal plan
	 */
	public class GUIExercise : MonoBehaviour
	{
		private const string DISTRICT_UNAVAILABLE_KEY = "PERSONALPLAN_LOCKEDEXERCISE";
		
		[SerializeField]
		protected UISprite icon; /* The exercise icon */
		[SerializeField]
		protected UILabel title; /* The exercise group, e.g. Standing */
		[SerializeField]
		protected UILabel subTitle; /* The extra description, e.g. Knees */
		[SerializeField]
		private UISprite background; /* The exercise background */
		[SerializeField]
		private UISprite selected; /* The exercise seleced (the outline) */
		[SerializeField]
		private UISprite isDoneIcon; /* Done icon */
		[SerializeField]
		private UISprite isSkippedIcon; /* Exercise skipped icon */
		[SerializeField]
		protected UISprite exerciseSkippedIcon; /* Skipped exercise icon */
		[SerializeField]
		private GameObject deleteButton; /* The red delete button */
		/// <summary>
		/// Assigned only in Setup. DeleteButton, OnPress and ShowExerciseInformationPopup need
		/// Setup to have run first.
		/// </summary>
		protected PersonalPlanOverview weeksOverview; /* The refefrence to the timeline */
		
		[SerializeField]
		private BoxCollider normalCollider;
		[SerializeField]
		private BoxCollider editmodeCollider;
		
		[SerializeField]
		protected Color normalColor; 	// When not in edit mode
		/// <summary>
		/// Not serialised. Setup copies it from the icon colour, so done or skipped exercises get
		/// greyedOutColor here.
		/// </summary>
		protected Color activeColor;	// When this exercise is currently active

		[SerializeField]
		protected Color editModeColor; 	// When in edit mode

	    [SerializeField]
	    protected Color normalTextColor;		// The normal text colour
		[SerializeField]
	    protected Color activeTextColor;		// The active text colour
		[SerializeField]
		protected Color editModeTextColor;		// The text in editmode colour

	    [SerializeField]
	    protected Color greyedOutColor;			// The colour for the icon when the exercise is greyed out
		
		[SerializeField]
		private UICenterOnChild uiCenterOnChild;
		
		private bool isSelected; /* Used for setting if this exersise has been pressed */
		
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set {
				isSelected = value; 
				// The outline sprite's object is shown exactly while selected.
				selected.gameObject.SetActive(isSelected);
			}
		}

		/// <summary>
		/// Both the key passed back to weeksOverview and the local y position set in Setup.
		/// </summary>
		private int index; /* Index is store in this class. Allows for ease of communication between lists */
		
		public int Index
		{
			get {return index;}
			set {index = value;}
		}
		
		protected ExerciseManager.ExerciseGroup group; /* The actual exercise group */
		
		public ExerciseManager.ExerciseGroup Group
		{
			get { return group; }
			set { group = value; }
		}
		
		protected Vector3 pressedPosition; /* The press position of the exercise icon */
		
		/// <summary>
		/// Sets the background to active if exercise is active
		/// </summary>
		/// <param name="active">If set to <c>true</c> this exercise is active.</param>
		private void SetExerciseActive(bool active)
		{
			// The active look applies only once the plan has started. Before that, the active
			// exercise looks like the others.
			if(active && PersonalPlanManager.Instance.HasPlanStarted())
			{
				background.color = activeColor;
				selected.color = activeColor;

				title.color = activeTextColor;
				subTitle.color = activeTextColor;
			}
			else
			{
				title.color = normalTextColor;
				background.color = normalColor;
				selected.color = normalColor;
				subTitle.color = normalTextColor;
			}
		}

		private UIDynamicGridItem dynamicGridItem;

		/// <summary>
		/// Setup the optional dynamic grid item script on the exercise.
		/// </summary>
		/// <param name="parentGrid">The parent dynamic grid.</param>
		public void SetupDynamicGridItem(UIDynamicGrid parentGrid )
		{
			dynamicGridItem = GetComponent<UIDynamicGridItem>();
			// The grid item is optional. Without it, this does nothing.
			if( dynamicGridItem != null )
			{
				dynamicGridItem.UiDynamicGrid = parentGrid;
				dynamicGridItem.UiDragPanelContents = GetComponent<UIDragPanelContents>();
			}
		}
		
		private PlannerExerciseData exerciseData; /* The data for the exercise */

		private bool isTheActiveExercise;		  /* If the exercsie is the one currently in focus */
		
		protected void InitializeSubtitle(ExerciseManager.ExerciseGroup group)
		{
			// The subtitle label is optional on some prefabs.
			if( subTitle == null )
			{
				return;
			}

			subTitle.text = ExerciseManager.Instance.GetExerciseDistrict(group);
		}
		
		/// <summary>
		/// Initialise GUIExercise for user with data (from data profile) data
		/// </summary>
		/// <param name="plannerExerciseData"> Data for the exercise.</param>
		/// <param name="index"> Index for the exercise.</param>
		/// <param name="weeksOverview"> The timeline the exercise belongs to.</param>
		public void Setup(PlannerExerciseData plannerExerciseData, int index, PersonalPlanOverview weeksOverview)
		{				
			// Setup title
			title.text = ExerciseManager.Instance.GetExerciseName(plannerExerciseData.ExerciseGroup);

			// Setup icon color
			icon.color = ExerciseManager.Instance.GetExerciseColor(plannerExerciseData.ExerciseGroup);

			// Reset the flag
			isTheActiveExercise = false;
			
			// Initialize the subtitle
			InitializeSubtitle(plannerExerciseData.ExerciseGroup);
			
			// Get the next exercise of the plan
			PlannerExerciseData nextExercise = PersonalPlanManager.Instance.GetNextExercise();
			
			// Done icon visible if the exercise is done
			// Skip icon visible if the exercise is skipped
			// Normal icon if the exercise is in normal state
			if(plannerExerciseData.IsDone)
			{
				exerciseSkippedIcon.gameObject.SetActive(false);
				isSkippedIcon.gameObject.SetActive(false);
				isDoneIcon.gameObject.SetActive(true);

				// Grey out the icon
				icon.color = greyedOutColor;
			}
			else if(plannerExerciseData.IsSkipped)
			{
				exerciseSkippedIcon.gameObject.SetActive(false);
				isSkippedIcon.gameObject.SetActive(true);
				isDoneIcon.gameObject.SetActive(false);

				// Grey out the icon
				icon.color = greyedOutColor;
			}
			else
			{
				// In the normal state exerciseSkippedIcon carries the exercise's own icon sprite.
				string strIcon = ExerciseManager.Instance.GetExerciseIcon( plannerExerciseData.ExerciseGroup );
				exerciseSkippedIcon.spriteName = strIcon;

				exerciseSkippedIcon.gameObject.SetActive(true);
				isSkippedIcon.gameObject.SetActive(false);
				isDoneIcon.gameObject.SetActive(false);
			}
			
			// Set icon for silhouette later on
			activeColor = icon.color;
			
			// Set the correct background
			background.color = normalColor;
			selected.color = normalColor;
			
			// Runs after the normal colours are set, and overrides them when active.
			SetExerciseActive(isTheActiveExercise);
			
			// Set the position of where we are 
			transform.localPosition = new Vector3(0, index, 0);
			
			// Store reference
			exerciseData = plannerExerciseData;

			// Store group
			group = plannerExerciseData.ExerciseGroup;
			
			// Reference to the calendar that the week exists in
			this.weeksOverview = weeksOverview;
			
			// Store index
			this.index = index;
			
			// Exercise is not selected at initialisation
			IsSelected = false;
		}

		/// <summary>
		/// Show/Hide the delete button for edit mode, and correctly set the background
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public void EnableEditMode(bool enabled)
		{
			// Show the appropriate icons and move them off screen
			if(enabled)
			{
				// Exactly one collider is enabled at a time, so taps reach only the one for the
				// current mode.
				normalCollider.enabled = false;
				editmodeCollider.enabled = true;
				
				if(isTheActiveExercise && PersonalPlanManager.Instance.HasPlanStarted())
				{
					background.color = activeColor;
					selected.color = activeColor;
					title.color = activeTextColor;
					subTitle.color = activeTextColor;
				}
				else
				{
					background.color = editModeColor;
					selected.color = editModeColor;
					title.color = editModeTextColor;
					subTitle.color = editModeTextColor;
				}			
				
				// Done or skipped exercises cannot be deleted, so their button stays hidden.
				if(exerciseData.IsDone || exerciseData.IsSkipped)
				{
					deleteButton.SetActive(false);
				}
				else
				{
					deleteButton.SetActive(true);
				}
			}
			else
			{
				SetExerciseActive(isTheActiveExercise);
				deleteButton.SetActive(false);
				normalCollider.enabled = true;
				editmodeCollider.enabled = false;
			}
		}

		public void Focus()
		{
			if(uiCenterOnChild != null)
			{
				uiCenterOnChild.Recenter();
			}
		}

		/// <summary>
		/// Deletes the exercise when the delete button is pressed on the exercise (red)
		/// </summary>
		public void DeleteButton()
		{
			weeksOverview.DeleteExercise(index);
		}

		public void ShowExerciseInformationPopup()
		{
			// The popup takes its group from PersonalPlanManager, so the group must be stored
			// before the popup is shown.
			PersonalPlanManager.Instance.exerciseInformationPopupExerciseGroup = group;
			weeksOverview.ShowExerciseInformationPopup();
		}

		/// <summary>
		/// Select an exercise if pressed, if the offset on the exercise fits the criteria
		/// This works by getting the press difference every time an OnPress event is raised
		/// If there is a significant distance between positions, it is ignored.
		/// If the offset on the exercise is not significant then we assume it's a click.
		/// </summary>
		/// <param name="pressed"> Pressed or not.</param>
		public virtual void OnPress(bool pressed)
		{
			if(!pressed)
			{
				// Once released
				if(Vector3.Distance(this.pressedPosition, this.transform.position) < 0.025f)
				{
					weeksOverview.SelectExercise(index);
				}
			}
			else
			{
				this.pressedPosition = this.transform.position;
			}
		}
		
		/// <summary>
		/// Add new GUIExercise to user - basically instantiate this new object
		/// </summary>
		/// <returns> GUIExercise object.</returns>
		/// <param name="parent"> Parent transform of this GUIExercise object.</param>
		public GUIExercise NewGUIExercise(Transform parent)
		{
			GUIExercise obj = Instantiate(this) as GUIExercise;
			// Copying the name drops the "(Clone)" suffix Unity appends to instantiated objects.
			obj.name 							 = this.name;
			obj.transform.parent 				 = parent;
			// Assigning parent keeps the world transform, so scale and position are reset to fit
			// the new parent's space.
			obj.transform.localScale 			 = Vector3.one;
			obj.transform.localPosition			 = Vector3.zero;
			return obj;
		}
	}
}
