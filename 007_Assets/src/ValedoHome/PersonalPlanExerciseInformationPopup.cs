/*
 * Each time the popup is enabled, it reads the group stored in
 * PersonalPlanManager.exerciseInformationPopupExerciseGroup and fills the title, description, icon
 * and avatar from it. That field must therefore be set before the popup is activated.
 */
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Displays the name, description, icon and movement avatar
    /// of the exercise group selected in the personal plan.
    /// </summary>
    public class PersonalPlanExerciseInformationPopup : MonoBehaviour {

        [SerializeField] private UILabel titleLabel;    //exerciseGroupDisplayname
        [SerializeField] private UILabel scrollingDescriptionLabel;
        [SerializeField] private OffscreenHumanAvatar avatar;
        [SerializeField] private UISprite icon;
        [SerializeField] public GameObject activateSelfActionlist;

        void OnEnable()
        {
            var exerciseGroupData = ExerciseManager.Instance.ExerciseGroupData(PersonalPlanManager.Instance.exerciseInformationPopupExerciseGroup);

            titleLabel.text = ExerciseManager.Instance.GetExerciseName(PersonalPlanManager.Instance.exerciseInformationPopupExerciseGroup);
            scrollingDescriptionLabel.text = ExerciseManager.Instance.GetExerciseDescription(PersonalPlanManager.Instance.exerciseInformationPopupExerciseGroup);
            // The icon atlas and sprite name both come from the group's data record, as does the
            // avatar setup.
            icon.atlas = exerciseGroupData.m_iconAtlas;
            icon.spriteName = exerciseGroupData.m_iconSprite;
            avatar.SetExerciseGroupData(exerciseGroupData);
        }
    }
}
