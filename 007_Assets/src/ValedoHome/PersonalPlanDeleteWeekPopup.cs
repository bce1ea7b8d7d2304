/*
 * The delete-week popup: DeleteWeek asks the assigned overview to delete its week, then closes the
 * popup by running the close action list.
 */
using UnityEngine;

namespace ValedoHome
{
    public class PersonalPlanDeleteWeekPopup : MonoBehaviour
    {
        [SerializeField]
        private PersonalPlanOverview personalPlanOverview;

        [SerializeField]
        private GameObject closeActionList;

        public void CloseMenu()
        {
            ActionListManager.Execute(closeActionList);
        }

        public void DeleteWeek()
        {
            personalPlanOverview.DeleteWeek();

            CloseMenu();
        }
    }
}
