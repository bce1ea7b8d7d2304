using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
/// <summary>
/// Mirrors the active plan as week tabs and the exercises of the selected week. Indices are week
/// and exercise positions in the manager's data.
/// </summary>
public class PersonalPlanOverview : MonoBehaviour
{
	// The component that handles planner state
	[SerializeField]
	private PersonalPlan personalPlan;
	// Handle the general behavior of the Personally planned exercises
	private PersonalPlanManager personalPlanManager;
	
	// The panel that contains and scrolls the weeks
	[SerializeField]
	private UIDraggablePanel weeksDraggablePanel;
	// The list that contains the weeks button
	[SerializeField]
	private UIGrid weeksGrid;

	// The prefab of one week entry
	[SerializeField]
	private GUIWeek guiWeekTemplate;
	[SerializeField]
	private GUIWeek guiWeekButtonTemplate;

	// The panel that contains and scrolls exercises
	[SerializeField]
	private UIDraggablePanel exercisesDraggablePanel;
	// The list that contains the exercises
	[SerializeField]
	private UIGrid exercisesGrid;
	// The bar that indicator how many exercises you can see in a week
	[SerializeField]
	private UIScrollBar exercisesScrollBar;


	// The prefab of one exercise entry
	[SerializeField]
	private GUIExercise guiExerciseTemplate;

	[SerializeField]
	private PersonalPlanExerciseInformation exerciseInformationPanel;

	// To store the selectedIndex even after we have destroyed the week
	private int selectedWeekIndex;
	private int activeWeekIndex;
	// Whenever we are deleting a week store the index in this variable, needed for callback
	private int deleteWeekIndex;
	// The same for exercises
	private int selectedExerciseIndex;

	// The list of all weeks
	private List<GUIWeek> guiWeeks = new List<GUIWeek>();
	// The list of all exercises in the selected weeks
	private List<GUIExercise> guiExercises = new List<GUIExercise>();

	// Properties
	#region
	public int SelectedWeek
	{
		get { return selectedWeekIndex; }
	}
	#endregion

	public void OnEnable()
	{
		// Looked up lazily because the manager registers itself in Start, which can run after this
		// OnEnable.
		if(personalPlanManager == null)
			personalPlanManager = PersonalPlanManager.Instance;

		CreateWeeks();
	}

	public void ContinuePlanButton()
	{
		personalPlanManager.StartNextExercise();
	}
	public void ShowExerciseInformationPopup()
	{
		personalPlan.ShowExerciseInformationPopup();
	}

	private void CreateWeek( )
	{
		GUIWeek guiWeek = guiWeekTemplate.NewGUIWeek(weeksGrid.transform);
		// The index is the count before adding, so GUI weeks line up with data weeks only if they
		// are created in order.
		guiWeek.Setup(guiWeeks.Count, this);

		guiWeeks.Add( guiWeek );
		SelectWeek(guiWeeks.Count-1, false);
	}

	public void ShowDeleteWeekPopup( int weekIndex )
	{
		// Kept for the popup's confirm callback, DeleteWeek, which takes no argument.
		deleteWeekIndex = weekIndex;
		personalPlan.ShowDeleteWeekPopup();
	}


	public void DeleteWeek()
	{
		personalPlanManager.RemoveExerciseWeek(deleteWeekIndex);
		CreateWeeks();
	}

	public void CreateAddNewWeekButton( )
	{
		weeksGrid.Reposition();
	}

	public void RemoveCreateNewWeekButton( )
	{
		for(int i=guiWeeks.Count-1; i>=0; i--)
		{
			if(guiWeeks[i].WeekType == GUIWeekType.button)
			{
				// Destroy is deferred to the end of the frame, so unparenting first keeps the grid
				// from laying the object out meanwhile.
				guiWeeks[i].transform.parent = null;
				Destroy(guiWeeks[i].gameObject);
				guiWeeks.RemoveAt(i);
			}
		}

		// if plan hasn't started
		if( personalPlan.State == PersonalPlanState.EditMode )
			SelectExercise(personalPlanManager.GetNextExerciseID(selectedWeekIndex));


	}

	public void SelectWeek(int index, bool focus )
	{
		// Clears selection before the exercise list is rebuilt for the new week.
		DeselectExercises( );

		for(int i=0; i<guiWeeks.Count; i++)
		{
			guiWeeks[i].Select( i == index );
		}
		selectedWeekIndex = index;
		CreateExercises( );


		// if plan hasn't started
		if( personalPlan.State == PersonalPlanState.EditMode )
			SelectExercise(personalPlanManager.GetNextExerciseID(selectedWeekIndex));

		exercisesDraggablePanel.ResetPosition();
	}

	public void ActivateWeek( int index)
	{
		for(int i=0; i<guiWeeks.Count; i++)
		{
			guiWeeks[i].Activate( i == index );
		}
		activeWeekIndex = index;
	}



	public void AddWeek()
	{
		// Remove the button from the week grid before we add a new week
		RemoveCreateNewWeekButton();
		// Data week first, then CreateWeek, which reads its exercises through the manager by
		// index.
		personalPlanManager.AddExerciseWeek();
		CreateWeek();
		personalPlanManager.CommitSave();

		// Add the button to the week grid
		CreateAddNewWeekButton();
	}

	private void CreateWeeks()
	{
		ClearWeeks();

		// Create all the weeks that are planned
		for(int i = 0; i < personalPlanManager.GetNumberOfWeeks(); i++ )
		{
			CreateWeek();
		}

		weeksDraggablePanel.ResetPosition();
		weeksGrid.Reposition();

		// select current or first week.
		if(!personalPlanManager.HasPlanStarted())
		{
			ActivateWeek(0);
			SelectWeek(0, true);
		}
		else
		{
			// The current week ID is used both as the highlighted week and as the selected one.
			ActivateWeek(personalPlanManager.GetCurrentWeekID());
			SelectWeek(personalPlanManager.GetCurrentWeekID(), true);
		}
	}

	private void ClearWeeks( )
	{
		foreach(GUIWeek week in guiWeeks)
		{
			week.transform.parent = null;
			Destroy(week.gameObject);
		}
		guiWeeks.Clear( );

		weeksDraggablePanel.ResetPosition();
	}

	public void AddExercise(ExerciseManager.ExerciseGroup group )
	{
		personalPlanManager.AddExercise(selectedWeekIndex, group);
		personalPlanManager.CommitSave();
		CreateExercises( );

		// Focus on the last added exercise
		if(guiExercises.Count > 3)
		{
			guiExercises[guiExercises.Count-1].Focus();
		}
	}

	public void SelectExercise(int exerciseIndex)
	{
		// An index with no entry, such as -1, deselects everything and shows no information.
		for(int i=0; i<guiExercises.Count; i++)
		{
			guiExercises[i].IsSelected = (i == exerciseIndex);
			
			if(i == exerciseIndex)
				personalPlan.ShowExerciseInformation(selectedWeekIndex, personalPlanManager.GetExercise(selectedWeekIndex, i));
		}
		selectedExerciseIndex = exerciseIndex;
			
	}

	public void DeselectExercises( )
	{
		for(int i=0; i<guiExercises.Count; i++)
			guiExercises[i].IsSelected = false;

		exerciseInformationPanel.gameObject.SetActive(false);
	}

	private void CreateExercises( )
	{
		// First remove all the exercises if there were any
		ClearExercises();

		// Create exercise objects based on the personal plan data of the selected week.
		foreach(PlannerExerciseData exerciseData in personalPlanManager.GetExercises(selectedWeekIndex) )
		{
			GUIExercise guiExercise = guiExerciseTemplate.NewGUIExercise(exercisesGrid.transform);
			guiExercise.Setup(exerciseData, guiExercises.Count, this);

			guiExercise.SetupDynamicGridItem(exercisesGrid as UIDynamicGrid);
			guiExercises.Add( guiExercise );
		}

		// Update the position
		exercisesGrid.Reposition();

		// Enable edit mode if required
		EnableEditMode( personalPlan.State == PersonalPlanState.EditMode );
	}

	public void DeleteExercise( int index )
	{
		Debug.Log("DeleteExercise");
		personalPlanManager.RemoveExercise(selectedWeekIndex, index);
		// The list is rebuilt, so indices after the removed one shift down by one.
		CreateExercises( );
		
		personalPlan.AddExercise();
	}

	public void EnableEditMode( bool enabled )
	{
		foreach(GUIExercise exercise in guiExercises)
		{
			exercise.EnableEditMode( enabled );
		}

		foreach(GUIWeek week in guiWeeks)
		{
			week.EnableEditMode( enabled );
		}
	}

	private void ClearExercises( )
	{
		foreach(GUIExercise exercise in guiExercises)
		{
			// Unparented before the deferred Destroy for the same grid-layout reason as the week
			// buttons.
			exercise.transform.parent = null;
			Destroy(exercise.gameObject);
		}
		guiExercises.Clear( );
	}

	public void Refresh()
	{
		if(personalPlanManager == null)
			personalPlanManager = PersonalPlanManager.Instance;

		CreateWeeks();
	}

}
}
