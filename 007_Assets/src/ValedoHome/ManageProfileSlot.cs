using UnityEngine;
using System;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls a profile slot on a manage_profiles popup. 
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/ManageProfileSlot")]
public class ManageProfileSlot : MonoBehaviour
{
	public ManageProfileManager m_manager = null;
	public int m_profileSlot = 0;

	// Information.
	public UILabel m_lastActiveDate = null;
	public UILabel m_name = null;
	public UISprite m_avatarBackground = null;
	public UIAtlas m_avatarAtlas = null;
	public Color m_avatarColourSelected = new Color(0.9058824f, 0.4784314f, 0.1254902f);
	public Color m_avatarColourCreated = new Color(0.6745098f, 0.6705883f, 0.6392157f);
	public Color m_avatarColourEmpty = new Color(0.9176471f, 0.9137255f, 0.8941177f);
	
	// Buttons. 
	public UIInteractable m_editInterface = null;
	public GameObject m_actionListEdit = null;
	
	// Create.
	public GameObject m_createDisplay = null;
	
	// ==========================================================================
	
	protected virtual void OnEnable()
	{
		// Make sure this is synced.
		SaveGameManager.Instance.CullInvalidProfiles();
		
		// CullInvalidProfiles runs first so the counts used for display are current.
		UpdateProfileDisplay();	
	}

	protected void OnProfileChanged(bool activeProfileSwitched)
	{
		UpdateProfileDisplay();
	}
	
	/// <summary>
	/// Call this if we've been created in a scroll list, to say we're profile number x.
	/// </summary>
	public void SetProfileSlot(int profileSlot)
	{
		m_profileSlot = profileSlot;
		UpdateProfileDisplay();
	}

	// ==========================================================================
	// Display.
	
	public void UpdateProfileDisplay()
	{
		// A slot is highlighted only when its save index (slot + 1) is the active profile.
		bool isSelectedProfile = SaveGameManager.Instance.ActiveProfileIndex == (m_profileSlot + 1);
		
		// NOTE: m_profileSlot + 1 due to the fact that index 0 is the trial profile.
		SaveProfileBasicInfo profileData = (SaveGameManager.Instance.NoofProfiles > (m_profileSlot + 1)) ? 
			SaveGameManager.Instance.GetProfileBasicInfo(m_profileSlot + 1) : null;
		// No profile for this slot: it shows as empty with the create prompt.
		if(profileData != null)
		{
			if(m_editInterface != null)
				m_editInterface.SetActive(true);
			
			// Player name.
			if(m_name != null)
				m_name.text = profileData.m_playerName;
			
			// Last active date.
			if(m_lastActiveDate != null)
			{
				string lastActiveString = string.Empty;
				// MinValue marks a profile that was never used.
				if(profileData.m_lastUsed.Equals(DateTime.MinValue))
				{
					lastActiveString = Localization.Localize("PROFILE_LASTPLAYED_NEVER");
				} else {
					TimeSpan diff = DateTime.Now.Subtract(profileData.m_lastUsed);
					// Days is whole days. Two days or more show the full date in the current
					// culture. From 24 to 48 hours shows "yesterday".
					if(diff.Days >= 2)
					{
						lastActiveString = profileData.m_lastUsed.ToString(Localization.CurrentCulture);
					} else {
						if(diff.TotalDays >= 1)
						{
							lastActiveString = Localization.Localize("PROFILE_LASTPLAYED_YESTERDAY");
						} else {
							// Hours is the 0-23 part, so 5h40m shows 5 and anything under an hour
							// shows 0.
							lastActiveString = Localization.Localize("PROFILE_LASTPLAYED_HOURS", diff.Hours);
						}
					}
				}

				// Print into the box.
				Localization.LocalizeAndSetOnLabel(m_lastActiveDate, "PROFILE_LASTPLAYED", lastActiveString);
			}
			
			// Avatar.
			if(m_avatarBackground != null)
			{
				if(isSelectedProfile)
					m_avatarBackground.color = m_avatarColourSelected;
				else
					m_avatarBackground.color = m_avatarColourCreated;
			}

			// Create.
			if(m_createDisplay != null)
				m_createDisplay.SetActive(false);
			
		} else {

			// Edit.
			if(m_editInterface != null)
				m_editInterface.SetActive(false);
			
			// Avatar.
			if(m_avatarBackground != null)
				m_avatarBackground.color = m_avatarColourEmpty;
			
			// Create.
			if(m_createDisplay != null)
				m_createDisplay.SetActive(true);
			
			// Set blanks (otherwise the last value gets left there).
			Localization.LocalizeAndSetOnLabel(m_name, string.Empty);
			Localization.LocalizeAndSetOnLabel(m_lastActiveDate, "CLICK_TO_CREATE_PROFILE");
		}
	}
	
	// ==========================================================================
	// Clicks.
	
	public void EditProfile()
	{
		// NOTE: m_profileSlot + 1 due to the fact that index 0 is the trial profile.
		SaveProfileBasicInfo fileData = (SaveGameManager.Instance.NoofProfiles > (m_profileSlot + 1)) ? 
			SaveGameManager.Instance.GetProfileBasicInfo(m_profileSlot + 1) : null;
		if(fileData == null)
			return;
		
		// Set the active profile.
		SaveGameManager.Instance.SetActiveProfileIndex(m_profileSlot + 1);
		
		// Open the edit popup.
		ActionListManager.Execute(m_actionListEdit, false, true);
	}
	
	/// <summary>
	/// Click THIS.
	/// </summary>
	public void OnClick()
	{
		// NOTE: m_profileSlot + 1 due to the fact that index 0 is the trial profile.
		SaveProfileBasicInfo fileData = (SaveGameManager.Instance.NoofProfiles > (m_profileSlot + 1)) ? 
			SaveGameManager.Instance.GetProfileBasicInfo(m_profileSlot + 1) : null;
		if(fileData != null)
		{
			// Select this profile.
			m_manager.ShowSelectProfileConfirmation(m_profileSlot + 1);
		} else {
			// An empty slot starts profile creation instead of selection.
			m_manager.CreateProfile();
		}
	}
	
	// ==========================================================================
	
	public void ConfirmSelectProfile()
	{
		// Set the active profile.
		SaveGameManager.Instance.SetActiveProfileIndex(m_profileSlot + 1);
		
		// This should always be called after profile changes.
		ExerciseManager.Instance.SetDefaultValues();
		Global.ms_lastValidStretchRemindTypes.Clear();
		
		// Reset PrepareEnvironment flag (show it again for new or possibly impaired user).
		Global.ms_displayedEnvironmentPreparation = false;
		
		// Reset personal planner flags so that the player can't get the personal planner results
		// when he doesn't have a personal planner.
		Global.m_playingFromPersonalPlanner = false;
		Global.ms_showPersonalPlannerResultsScreen = false;
	}
}
}
