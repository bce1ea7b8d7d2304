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

            int leftExercises = inst.GetNumberOfCompletedExercises(true);
            int allExercises = inst.GetCurrentWeekExercises();
            uiLabel.text = Localization.Localize( key, leftExercises, allExercises);
        }
    }
}
