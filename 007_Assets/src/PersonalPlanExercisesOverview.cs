/*
 * Builds the exercise picker once in Awake. For each value of the SortedExerciseGroup enum it
 * looks up the group by name and reads its data. It then creates a button from the template under
 * the grid and sets it up with its list position and the weeks overview. Enabling the component
 * clears the weeks overview's exercise selection and adds its new-week button; disabling removes
 * that button.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PersonalPlanExercisesOverview : MonoBehaviour
{
    [SerializeField] private ValedoHome.PersonalPlan personalPlan;
    [SerializeField] private UIDraggablePanel exercisesDraggablePanel;
    [SerializeField] private UIGrid exercisesGrid;
    [SerializeField] private ValedoHome.GUIExerciseButton guiExerciseTemplate;

    [SerializeField] private ValedoHome.PersonalPlanOverview weeksOverview;	
	
	private List<ValedoHome.GUIExerciseButton> guiExercises = new List<ValedoHome.GUIExerciseButton> ();

    private void Awake()
    {
        ClearExercises();

        foreach (var e in Enum.GetValues(typeof(ValedoHome.ExerciseManager.SortedExerciseGroup)))
        {
            ValedoHome.ExerciseManager.ExerciseGroup exerciseGroup;
            // Each sorted enum value is matched to an ExerciseGroup through its ToString name.
            if (ValedoHome.ExerciseManager.Instance.GetExerciseGroupFromName(e.ToString(), out exerciseGroup))
            {
            }
            var exerciseGroupData = ValedoHome.ExerciseManager.Instance.ExerciseGroupData(exerciseGroup);

            // A button is disabled only when its group is marked always locked for guests and the
            // active profile is a trial user.
            bool isDisabled = exerciseGroupData.m_alwaysLockedAsGuest &&
                              ValedoHome.SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;

            var guiExercise = guiExerciseTemplate.NewGUIExerciseButton(exercisesGrid.transform);
            // guiExercises.Count is read before Add, so buttons get indices 0, 1, 2 in enum order.
            guiExercise.Setup(exerciseGroup, guiExercises.Count, weeksOverview, isDisabled);
            guiExercises.Add(guiExercise);
        }

        exercisesGrid.Reposition();
    }

    private void OnEnable()
    {
        weeksOverview.DeselectExercises();
        weeksOverview.CreateAddNewWeekButton();

    }

    private void OnDisable()
    {
        weeksOverview.RemoveCreateNewWeekButton();
    }

    private void ClearExercises()
    {
        Debug.Log("ClearExercises");
        foreach (var guiExercise in guiExercises)
        {
            // Destroys each button's whole GameObject before the list is emptied.
            Destroy(guiExercise.gameObject);
        }
        guiExercises.Clear();
    }
}
