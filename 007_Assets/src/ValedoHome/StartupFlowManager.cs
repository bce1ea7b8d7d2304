using UnityEngine;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component helps to control the start flow menu system. Because the flow
	/// goes Menu A > Menu B > Menu C > Main Menu, we don't need to actually ever 
	/// back UP the chain. So all you've got to do is control which menu to you want 
	/// to load.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/StartupFlowManager")]
public class StartupFlowManager : MonoBehaviour
{
	/// <summary>
	/// Indexed by (int)Global.ms_startupFlowPosition, so entries must follow the enum order.
	/// </summary>
	[AutoSizeArrayByEnumAttribute(typeof(Global.StartupFlowPosition))]
	public GameObject[] m_startupActions = new GameObject[0];
	
	// Other menus.
	public GameObject m_actionsSensorManagement = null;
	public GameObject m_actionsRangeOfMotionOpen = null;
	public GameObject m_actionsRangeOfMotionClose = null;
	public GameObject m_actionsCalibrationScreenOpenWithAttach = null;
	public GameObject m_actionsCalibrationScreenOpenNoAttach = null;
	public GameObject m_actionsCalibrationScreenClose = null;
	
	private ulong m_executingActionHandle_RangeOfMotion = 0;
	private ulong m_executingActionHandle_Calibration = 0;
	
	// ==========================================================================
	
	protected virtual void OnEnable()
	{
		// Need to allow the save game time to determine whether 
		// it's loaded anything. Maybe not ideal, but it's the
		// best we can do for now.
		if(SaveGameManager.Instance != null)
		{
			ActivateStartFlow();
		} else {
			
			// Retried only once. If the manager is still missing, the flow runs without culling.
			Invoke("ActivateStartFlow", 0.01f);
		}
	}

	private void ActivateStartFlow()
	{
		if(SaveGameManager.Instance != null)
			SaveGameManager.Instance.CullInvalidProfiles();

		// Culling first keeps the profile checks made by the startup actions current.
		ActionListManager.Execute(m_startupActions[(int)Global.ms_startupFlowPosition], false, true);
	}
	
	// ==========================================================================
	// Accessors
	
	public bool AreTwoSensorsConnected()
	{
		// False when there is no sensor manager.
		return (SensorManager.Instance != null && SensorManager.Instance.AreTwoSensorsConnected());
	}
	
	public bool IsPlayingOnUnsupportedDevice()
	{
		return DeviceManager.Instance.IsPlayedOnUnsupportedDevice();
	}
	
	public bool HasValidProfiles()
	{
		// A missing manager counts as zero valid profiles.
		int validProfileCount = (SaveGameManager.Instance == null) ? 
			0 : SaveGameManager.Instance.NoofValidProfiles();
		
		return validProfileCount > 0;
	}
	
	public bool HasComeFromFrontend()
	{
		return Global.ms_enteredFrontend;
	}
	
	// ==========================================================================
	// Continue.
	
	public void ContinueToFrontend()
	{
		// Trial users, and anyone who has seen environment preparation, go straight to Frontend.
		// The flag is set before loading, so the next pass skips it. Profile selection clears it
		// again.
		if (Global.ms_displayedEnvironmentPreparation || SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
			Global.LoadLevel("Frontend", 0.5f, 0.1f, 0.5f);
		else
		{
			// Load the "presentation and instructions" (prepare environment) scene next
			ViewedEnvironmentPreparation();

			Global.LoadLevel("PrepareEnvironment", 0.5f, 0.1f, 0.5f);		
		}
	}
	
	public void ViewedEnvironmentPreparation()
	{
		Global.ms_displayedEnvironmentPreparation = true;	
	}
	
	// ==========================================================================
	
	private void RequestSensorManagement(bool alwaysOpen)
	{
		// Check we're compatible.
		if(SensorManager.Instance == null)
			return;
		
		// Should it be open?
		if(!alwaysOpen)
		{
			// Unless alwaysOpen, trial users never get the prompt, and it opens only when two
			// sensors are not connected.
			if(SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
				return;
			
			// No need to open if nothing is wrong.
			if(SensorManager.Instance.AreTwoSensorsConnected())
				return;
		}
		
		ActionListManager.Execute(m_actionsSensorManagement, false, true);
	}
	
	private void RequestRangeOfMotion(bool requestOpen, bool immediate)
	{
		// Cancel any active openings.
		ActionListManager.Cancel(m_executingActionHandle_RangeOfMotion);
		
		m_executingActionHandle_RangeOfMotion = ActionListManager.Execute(
			requestOpen ? m_actionsRangeOfMotionOpen : m_actionsRangeOfMotionClose, immediate, true);
	}
	
	private void RequestROMCalibration(bool requestOpen, bool hasAttachSensors, bool immediate, bool failed)
	{
		// Cancel any active openings.
		ActionListManager.Cancel(m_executingActionHandle_Calibration);

		// Closing ignores hasAttachSensors; it only chooses between the two open lists.
		m_executingActionHandle_Calibration = ActionListManager.Execute(
			!requestOpen ? m_actionsCalibrationScreenClose : 
				(!hasAttachSensors ? m_actionsCalibrationScreenOpenNoAttach : m_actionsCalibrationScreenOpenWithAttach),
			immediate, true);		
	}
}
}
