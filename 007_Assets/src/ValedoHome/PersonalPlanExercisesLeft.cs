/*
 * On each enable, fills the label from its localization key, passing the completed-exercise count
 * and the current week's exercise count as arguments.
 */
using UnityEngine;

namespace ValedoHome
{ 
    public class PersonalPlanExercisesLeft : MonoBehaviour
    {
        [SerializeField] private UILabel uiLabel;
        [LocalizationKeyAttribute, SerializeField]
        private string key;

        public void OnEnable()
        {
            var inst = PersonalPlanManager.Instance;

            int completedExercises = inst.GetNumberOfCompletedExercises(true);
            int allExercises = inst.GetCurrentWeekExercises();
            uiLabel.text = Localization.Localize( key, completedExercises, allExercises);
        }
    }
}
