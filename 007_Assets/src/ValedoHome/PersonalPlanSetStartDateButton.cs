/*
 * Keeps the start-date button in step with the plan. The button is disabled and the label dimmed
 * to half opacity when there is no next exercise. The label text uses the "change" key once the
 * plan is scheduled and the "set" key before that. It refreshes on enable and on PlanChanged,
 * subscribing in Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

namespace ValedoHome
{
public class PersonalPlanSetStartDateButton : MonoBehaviour
{
	[SerializeField]
	// this button is dynamic and can update the localized text from start date
	private UILabel m_Label;
	[SerializeField]
	private UIImageButton m_Button;
	// the localization keys
	[SerializeField]
	[LocalizationKeyAttribute]
	private string m_SetStartDate;
	[SerializeField]
	[LocalizationKeyAttribute]
	private string m_ChangeStartDate;


	private void Start()
	{
		StartListening();
	}
	
	public void OnDestroy()
	{
		StopListening();
	}
	
	private void OnEnable()
	{
		Setup();
	}
	
	private void OnPlanChanged()
	{
		Setup();
	}
	
	private void Setup()
	{
		// Does nothing if either serialized reference is unassigned.
		if(m_Button == null || m_Label == null)
			return;

		if(PersonalPlanManager.Instance.GetNextExercise() == null)
		{
			m_Button.enabled = false;
			// Color is a value type, so alpha is changed on a copy and assigned back, keeping the
			// label's RGB.
			Color color = m_Label.color;
			color.a = 0.5f;
			m_Label.color = color;
		}
		else
		{
			m_Button.enabled = true;
			Color color = m_Label.color;
			color.a = 1;
			m_Label.color = color;
		}

		if(PersonalPlanManager.Instance.HasPlanBeenScheduled())
			Localization.LocalizeAndSetOnLabel(m_Label, m_ChangeStartDate);
		else
			Localization.LocalizeAndSetOnLabel(m_Label, m_SetStartDate);
	}
	
	private void StartListening()
	{
		if(PersonalPlanManager.Instance != null)
			PersonalPlanManager.Instance.PlanChanged += OnPlanChanged;
	}
	
	private void StopListening()
	{
		if(PersonalPlanManager.Instance != null)
			PersonalPlanManager.Instance.PlanChanged -= OnPlanChanged;
	}
}
}
