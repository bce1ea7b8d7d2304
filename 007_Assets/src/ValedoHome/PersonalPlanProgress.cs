/*
 * Shows the active plan's overall progress as a fill on a sprite and a rounded percentage on a
 * label. It refreshes at Start, on enable, and whenever PersonalPlanManager raises PlanChanged. It
 * subscribes in Start and unsubscribes in OnDestroy, both only if a manager instance exists.
 */
using UnityEngine;

namespace ValedoHome
{
public class PersonalPlanProgress : MonoBehaviour
{
	[SerializeField]
	private UILabel uiLabel;
	[SerializeField]
	private UISprite uiSprite;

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
	
	// show the overall progress of the plan on the sprite and as a percentage in the label
	public void Setup()
	{
		if(PersonalPlanManager.Instance == null)
			return;

		float progress = PersonalPlanManager.Instance.GetProgress();
		uiSprite.fillAmount = progress;
		
		progress *= 100;
		
		// For example, progress 0.456 becomes 45.6, and "#0" rounds it to "46%".
		uiLabel.text = progress.ToString("#0") + "%";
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
