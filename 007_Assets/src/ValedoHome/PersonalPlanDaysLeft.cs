/*
 * Fills the inherited label with a day count. A started, unfinished plan shows days left; a
 * scheduled, unfinished plan shows days until the start. Anything else shows the not-started text.
 * Each count picks separate keys for 0, 1 and any other value, and passes the count as the format
 * argument.
 */
using UnityEngine;

namespace ValedoHome
{
    public class PersonalPlanDaysLeft : PersonalPlanTimeLeft
    {
		[LocalizationKey]
		[SerializeField]
		private string notStartedKey;
		
		[SerializeField]
		[LocalizationKey]
		private string daysUntilKey;

		[LocalizationKey]
		[SerializeField]
		private string oneDayUntilKey;

		[SerializeField]
		[LocalizationKey]
		private string noDaysUntilKey;
		
		[SerializeField]
		[LocalizationKey]
		private string daysLeftKey;

		[LocalizationKey]
		[SerializeField]
		private string oneDayLeftKey;

		[SerializeField]
		[LocalizationKey]
		private string noDaysLeftKey;

        /// <summary>
        /// For example, GetDaysLeft returning 5 uses daysLeftKey with 5. A negative count also
        /// falls through to the default key.
        /// </summary>
        protected override void UpdateLabel()
        {
            if (PersonalPlanManager.Instance.HasPlanStarted() && !PersonalPlanManager.Instance.IsPlanDone())
            {
            	int daysLeft = PersonalPlanManager.Instance.GetDaysLeft();
                switch(daysLeft)
                {
	                case 0:
	                    uiLabel.text = Localization.Localize(noDaysLeftKey,new object[]{daysLeft});
	                    break;
	                case 1:
	                    uiLabel.text = Localization.Localize(oneDayLeftKey,new object[]{daysLeft});
	                    break;
					default:
						uiLabel.text = Localization.Localize(daysLeftKey,new object[]{daysLeft});
						break;
                }
            }
            else if (PersonalPlanManager.Instance.HasPlanBeenScheduled() && !PersonalPlanManager.Instance.IsPlanDone())
            {
            	int daysUntil = PersonalPlanManager.Instance.GetDaysUntilStart();
                switch(daysUntil)
                {
	                case 0:
	                    uiLabel.text = Localization.Localize(noDaysUntilKey,new object[]{daysUntil});
	                    break;
	                case 1:
	                    uiLabel.text = Localization.Localize(oneDayUntilKey,new object[]{daysUntil});
	                    break;
					default:
						uiLabel.text = Localization.Localize(daysUntilKey,new object[]{daysUntil});
						break;
                }
            }
            else
            {
                // A finished plan also ends up here and shows the not-started text.
                uiLabel.text = Localization.Localize(notStartedKey);
            }
        }
    }
}
