using System;
using UnityEngine;

namespace ValedoHome
{
    // Lets the user pick the day the plan starts (today or later) and starts the plan on it
    public class PersonalPlanSetStartDatePopup : MonoBehaviour
    {
        [SerializeField]
        private UILabel dateLabel;

        [SerializeField]
        private GameObject closeActionList;

        [SerializeField]
        private PersonalPlan personalPlan;

        /// <summary>
        /// Kept at midnight; OnEnable and PreviousDay keep it from going below today.
        /// </summary>
        private DateTime startDate;

        private void OnEnable()
        {
            // Begin with the scheduled day if the plan already has one, else with today
            startDate = DateTime.Today;
            if (PersonalPlanManager.Instance.HasPlanBeenScheduled() && PersonalPlanManager.Instance.GetStartDate().Date > startDate)
            {
                startDate = PersonalPlanManager.Instance.GetStartDate().Date;
            }
            UpdateLabel();
        }

        public void NextDay()
        {
            // No upper limit, so the start can be moved any number of days ahead.
            startDate = startDate.AddDays(1);
            UpdateLabel();
        }

        public void PreviousDay()
        {
            // Today is the floor. The label is refreshed either way.
            if (startDate > DateTime.Today)
            {
                startDate = startDate.AddDays(-1);
            }
            UpdateLabel();
        }

        public void SetStartDate()
        {
            PersonalPlanManager.Instance.StartPlan(startDate);
            personalPlan.Refresh();

            CloseMenu();
        }

        public void CloseMenu()
        {
            ActionListManager.Execute(closeActionList);
        }

        private void UpdateLabel()
        {
            // "d" is the short date pattern of the current culture.
            dateLabel.text = startDate.ToString("d");
        }
    }
}
