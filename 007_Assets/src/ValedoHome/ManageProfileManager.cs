using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the manage_profiles popup. 
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/ManageProfileManager")]
public class ManageProfileManager : MonoBehaviour
{
	public UIInteractable m_createInterface = null;
	
	// Localized confirmation key.
	public UILabel m_confirmationLabel = null;
	[LocalizationKeyAttribute] public string m_confirmationKey = string.Empty;
	
	// Action lists.
	public GameObject m_actionListCreate = null;
	public GameObject m_actionListSelect = null;
	
	// Profile slots.
	public NGUIScrollList m_scrollList = null;
	private int m_selectProfileSlot = -1;
	
	// ==========================================================================
	
	protected virtual void OnEnable()
	{
		// Make sure this is synced.
		SaveGameManager.Instance.CullInvalidProfiles();
		
		// Added on enable and removed on disable, so each enable registers the listener only once.
		if(m_scrollList != null)
			EventDelegate.Add(m_scrollList.m_onCreated, OnProfileSlotsCreated);
		
		UpdateProfileDisplay();
	}
	
	protected virtual void OnDisable()
	{	
		if(m_scrollList != null)
			EventDelegate.Remove(m_scrollList.m_onCreated, OnProfileSlotsCreated);
	}
	
	protected void OnProfileChanged(bool activeProfileSwitched)
	{
		UpdateProfileDisplay();
	}
	
	// ==========================================================================
	// Setup.
			
	private void OnProfileSlotsCreated()
	{
		int currIndex = 0;
		// Slots are numbered in display order. Each slot adds one to reach its save index, because
		// index 0 is the trial profile.
		foreach(GameObject lcRef in NGUIScrollList.current.displayEntries)
		{
			ManageProfileSlot lcRefSlot = lcRef.GetComponent<ManageProfileSlot>();
			if(lcRefSlot != null) lcRefSlot.SetProfileSlot(currIndex);
			
			++currIndex;
		}
	}
	
	private void UpdateProfileDisplay()
	{
		// Get metrics.
		int validCount = SaveGameManager.Instance.NoofProfiles;
		
		// Can we create another profile?
		if(m_createInterface != null)
		{
			// NoofProfiles includes the trial profile. With a limit of 3, creating stays possible
			// up to 3 profiles in total and is hidden from 4.
			bool canCreate = Global.ms_allowUnlimitedProfiles || 
				(validCount <= Global.ms_limitedProfileCount);
			m_createInterface.SetActive(canCreate);
		}
		
		// Update the scroll list positions to match.
		if(m_scrollList != null)
		{			
			// The limited case drops the trial profile. E.g. limit 3: 2 profiles give max(1,3)=3
			// slots, 5 profiles give max(4,3)=4. Unlimited keeps the extra slot for creating.
			int limitSize = Global.ms_allowUnlimitedProfiles ? 
				Mathf.Max(validCount, Global.ms_limitedProfileCount) : 
				Mathf.Max(validCount - 1, Global.ms_limitedProfileCount);
			
			// Add the 'empty' slot if needed.
			List<string> items = new List<string>();
			// Item strings are only placeholders. Slots fill their content through SetProfileSlot.
			for(int i=0; i<limitSize; ++i)
				items.Add(i.ToString());
			
			m_scrollList.items = items;
		}
	}

	// ==========================================================================
	
	public void CreateProfile()
	{
		ActionListManager.Execute(m_actionListCreate, false, true);
	}
	
	public void ShowSelectProfileConfirmation(int profileSlot)
	{
		// profileSlot is a save index here. Out-of-range slots return and leave the pending
		// selection unchanged.
		SaveProfileBasicInfo fileData = (SaveGameManager.Instance.NoofProfiles > profileSlot) ? 
			SaveGameManager.Instance.GetProfileBasicInfo(profileSlot) : null;
		if(fileData == null)
			return;
		
		m_selectProfileSlot = profileSlot;
		
		// Update the label.
		Localization.LocalizeAndSetOnLabel(m_confirmationLabel, m_confirmationKey, fileData.m_playerName);

		// Open the confirm dialog.
		ActionListManager.Execute(m_actionListSelect, false, true);
	}
	
	public void ConfirmSelectProfile()
	{
		// -1 means nothing is pending. It is reset below, so a repeated confirm does nothing.
		if(m_selectProfileSlot < 0)
			return;
		
		// Set the active profile.
		SaveGameManager.Instance.SetActiveProfileIndex(m_selectProfileSlot);
		
		// This should always be called after profile changes.
		ExerciseManager.Instance.SetDefaultValues();
		Global.ms_lastValidStretchRemindTypes.Clear();
		
		// Reset PrepareEnvironment flag (show it again for new or possibly impaired user).
		Global.ms_displayedEnvironmentPreparation = false;
		
		// Reset personal planner flags so that the player can't get the personal planner results
		// when he doesn't have a personal planner.
		Global.m_playingFromPersonalPlanner = false;
		Global.ms_showPersonalPlannerResultsScreen = false;
		
		// Clear the select profile slot.
		m_selectProfileSlot = -1;
	}
}
}
