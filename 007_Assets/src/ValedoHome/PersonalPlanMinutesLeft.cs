using UnityEngine;

namespace ValedoHome
{
public class PersonalPlanMinutesLeft : PersonalPlanTimeLeft
{
	// Progress inidcator (optional)
	[SerializeField]
	private UISprite m_progressBar;

	protected override void UpdateLabel()
	{
		int minLeft = PersonalPlanManager.Instance.GetMinutesLeftInCurrentWeek();
		int totalMin = PersonalPlanManager.Instance.GetTotalMinutesInCurrentWeek();

		// Set the progress bar if it exists
		if(m_progressBar != null)
		{
			// Casts avoid integer division; with 30 of 120 minutes left, the bar fills to 0.75.
			float progress = 1 - ((float)minLeft / (float)totalMin);
			m_progressBar.fillAmount = progress;
		}

		// Print the minutes
		if(uiLabel != null)
			uiLabel.text = minLeft.ToString();
	}
}
}
