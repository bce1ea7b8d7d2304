/*
 * Shows one day bar of a weekly plan graph, with its height scaled against the week's largest
 * value and labelled with the day name and whole minutes.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
    public class ReportExercisePlanDisplayDay : MonoBehaviour
    {
        [SerializeField]
        private UILabel minutesLabel;
        [SerializeField]
        private UILabel dayLabel;
        [SerializeField]
        private UISprite boxSprite;

        /// <summary>
        /// The bar height in pixels for a day that equals maxSeconds.
        /// </summary>
        private float maxHeight = 634;

        public void Setup(DayOfWeek day, int seconds, int maxSeconds)
        {
            // The height is proportional. For example, 600 of 1200 seconds gives 317 pixels.
            boxSprite.height = (int)(maxHeight * ((float)seconds / maxSeconds));
            dayLabel.text = Localization.Localize("REPORT_"+day.ToString().ToUpper());
            // Integer division truncates before rounding, so 150 s shows as 2 minutes.
            minutesLabel.text = Mathf.RoundToInt(seconds / 60).ToString() + " " + Localization.Localize("REPORT_MINUTES");
        }
    }
}
