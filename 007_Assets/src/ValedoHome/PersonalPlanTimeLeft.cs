using UnityEngine;

namespace ValedoHome
{
/// <summary>
/// Subclasses only draw the label. This base redraws it on start, on enable and on every plan
/// change.
/// </summary>
public abstract class PersonalPlanTimeLeft : MonoBehaviour
{
	// The label that shows the time left
	[SerializeField]
	protected UILabel uiLabel;

	private void Start()
	{
		StartListening();

		Setup();
	}

	private void OnDestroy()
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
		if(PersonalPlanManager.Instance == null)
			return;

		UpdateLabel();
	}

	// show the time left of the plan on the label
	protected abstract void UpdateLabel();

	private void StartListening()
	{
		// If there is no manager at Start, the label never follows plan changes. The handler stays
		// attached while the object is disabled.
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
