using UnityEngine;

namespace ValedoHome
{
public class PersonalPlanPlanCompletedPopup : MonoBehaviour
{
    [SerializeField]
    private PersonalPlan personalPlan;

    // The animation script to close the menu
    [SerializeField]
    GameObject closeActionList;

    [SerializeField]
    Animation congratulationsAnimation;

    /// <summary>
    /// This runs each time the popup is shown, so the congratulations animation replays on every
    /// appearance.
    /// </summary>
    private void OnEnable()
    {
        congratulationsAnimation.Play("Congrats Appear");
        Debug.Log("Is Playing: " + congratulationsAnimation.isPlaying);
    }
    // Restart the same plan again
    public void RestartPlan()
    {
        // The plan is changed before Refresh so the view reads the new state, and the save is
        // committed last.
        PersonalPlanManager.Instance.DuplicateExercisePlan( );
        CloseMenu( );
        personalPlan.Refresh();
        PersonalPlanManager.Instance.CommitSave();
    }

    // Start a new plan
    public void NewPlan()
    {
        PersonalPlanManager.Instance.AddExercisePlan();
        CloseMenu( );
        personalPlan.Refresh();
        PersonalPlanManager.Instance.CommitSave();
    }

    public void CloseMenu()
    {       
        // Let the ActionListManager know that the button has been clicked
        ActionListManager.Execute( closeActionList, false, false );        
    }
}
}
