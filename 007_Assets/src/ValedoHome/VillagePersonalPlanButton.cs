/*
 * Shows the plan-progress group only while a personal plan has started, filling the ribbon with
 * completed over current-week exercises and the week label with a one-based week number. Setup
 * runs on Start and on each OnEnable.
 */
using UnityEngine;

namespace ValedoHome
{
	public class VillagePersonalPlanButton : MonoBehaviour
	{
		[SerializeField]
		private GameObject planIsStartedRoot;
		[SerializeField]
		private UILabel ribbonLabel;
		[SerializeField]
		private UILabel weekLabel;
		
		void OnEnable()
		{
			Setup();
		}

		void Start()
		{
			Setup();
		}

		private void Setup()
		{
			if(PersonalPlanManager.Instance == null)
			{
				planIsStartedRoot.gameObject.SetActive(false);
				return;
			}
			
			if(PersonalPlanManager.Instance.HasPlanStarted())
			{
				planIsStartedRoot.gameObject.SetActive(true);	
				ribbonLabel.text = PersonalPlanManager.Instance.GetNumberOfCompletedExercises(true).ToString() + "/" + PersonalPlanManager.Instance.GetCurrentWeekExercises().ToString();
				// Week IDs start at zero, so week 0 displays as 1.
				weekLabel.text = (PersonalPlanManager.Instance.GetCurrentWeekID()+1).ToString();
			}
			else
			{
				planIsStartedRoot.gameObject.SetActive(false);
			}
		}
	}
}
