using UnityEngine;
using System;
using System.Globalization;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the edit_profile popup. 
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/EditProfileManager")]
public class EditProfileManager : MonoBehaviour
{
	public UIInput m_nameInput = null;
	public NGUIScrollListPopup m_dayPopup = null;
	public NGUIScrollListPopup m_monthPopup = null;
	public NGUIScrollListPopup m_yearPopup = null;
	public UIToggle m_maleToggle = null;
	public UIToggle m_femaleToggle = null;
	public UIInteractable m_continueInteractableDetails = null;
	public UIInteractable m_facebookLogoutButton = null;
	
	private string m_associatedFacebookID = string.Empty;
	
	private int m_facebookLogoutState = -1;
	
	// ==========================================================================
	
	protected virtual void OnEnable()
	{
		// Pull out the current data.
		SaveProfileBasicInfo bData = SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo;
		
		m_nameInput.value = bData.m_playerName;
		// The day and month popups are indexed by the number itself, so the month is read back
		// from selectedIndex (1-12).
		m_dayPopup.selectedIndex = bData.m_dateOfBirth.Day;
		m_monthPopup.selectedIndex = bData.m_dateOfBirth.Month;
		// IndexOf gives -1 if the stored year is not among the listed years.
		m_yearPopup.selectedIndex = m_yearPopup.items.IndexOf( bData.m_dateOfBirth.Year.ToString() );
		m_maleToggle.value = bData.m_gender == SaveProfileBasicInfo.Gender.Male;
		m_femaleToggle.value = bData.m_gender == SaveProfileBasicInfo.Gender.Female;
		
		// Set the buttons as they should be.
		CheckValidity_Details();
	}

	public void CheckValidity_Details()
	{
		// To know if we have valid details we can...
		bool isValidName = false;
		bool isValidDate = false;
		bool isValidGender = false;
		
		// Check that the name isn't empty (and that it isn't the prompt text).
		if(m_nameInput != null)
			isValidName = !string.IsNullOrEmpty(m_nameInput.value) && m_nameInput.value != "NAME";
		
		// Check we have a real date.
		if(m_dayPopup != null && m_monthPopup != null && m_yearPopup != null)
		{
			// Day and month are padded to two digits to fit yyyy/MM/dd, e.g. day "7", month 3,
			// year "1980" gives "1980/03/07".
			string day = m_dayPopup.text;
			if(day.Length == 1)
				day = "0" + day;
			
			string month = m_monthPopup.selectedIndex.ToString();
			if(month.Length == 1)
				month = "0" + month;
			
			// A non-numeric year such as the "--" placeholder fails the parse, so a year must be
			// picked.
			string strDate = string.Format("{2}/{1}/{0}", day, month, m_yearPopup.text);
				
			DateTime result;
			isValidDate = DateTime.TryParseExact
			(
				strDate, 
				"yyyy/MM/dd", 
				CultureInfo.InvariantCulture.DateTimeFormat, 
				DateTimeStyles.None, 
				out result
			);
			
			// Check that we're not in the future.
			if(isValidDate && result >= DateTime.Now)
				isValidDate = false;
		}
		
		// Check we've selected a gender (should be a toggles group with only
		// one selection, but the Male/Female toggles are used here).
		if(m_maleToggle != null && m_femaleToggle != null)
		{
			// Either toggle is enough.
			isValidGender = m_maleToggle.value || m_femaleToggle.value;
		}
		
		// So we have all valid data for the continue button.
		bool isValid = isValidName && isValidDate && isValidGender;
		if(m_continueInteractableDetails != null)
			m_continueInteractableDetails.SetActive(isValid);
	}

	/// <summary>
	/// Save the data that is on this page in the profile.
	/// Note that this will fail if no valid profile exists, which 
	/// shouldn't be the case on this page anyway.
	/// </summary>
	public void SaveProfileDetails()
	{
		// Check we have a real date.
		string day = m_dayPopup.text;
		if(day.Length == 1)
			day = "0" + day;
		
		string month = m_monthPopup.selectedIndex.ToString();
		if(month.Length == 1)
			month = "0" + month;

		string strDate = string.Format("{2}/{1}/{0}", day, month, m_yearPopup.text);

		// Do something with this.
		DateTime result;
		bool isValidDate = DateTime.TryParseExact
		(
			strDate, 
			"yyyy/MM/dd", 
			CultureInfo.InvariantCulture.DateTimeFormat, 
			DateTimeStyles.None, 
			out result
		);
		
		// Nothing is saved unless the date parses. The future-date, name and gender checks are not
		// repeated here.
		if(isValidDate)
		{
			SaveProfileBasicInfo bData = SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo;
			// The name is taken from the input's label text, not from its value.
			bData.m_playerName = m_nameInput.label.text;
			// Any state other than male saves as female.
			bData.m_gender = m_maleToggle.value ? 
				SaveProfileBasicInfo.Gender.Male : SaveProfileBasicInfo.Gender.Female;
			bData.m_dateOfBirth = result;
			
			SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_associatedFacebookID = 
				m_associatedFacebookID;
			SaveGameManager.Instance.CommitSaveGame();
		}		
	}
	
	// ==========================================================================
	// Deleting profiles.
	
	public void DeleteActiveProfile()
	{
		int currHandle = SaveGameManager.Instance.ActiveProfileIndex; 
		// Only indexes inside the profile list are deleted.
		if(currHandle >= 0 && currHandle < SaveGameManager.Instance.NoofProfiles)
		{
			// Clear the current data.
			SaveGameManager.Instance.SetTrialUserProfileActive();
			
			// Delete this.
			SaveGameManager.Instance.DeleteProfile(currHandle);
			
			// This should always be called after profile changes.
			ExerciseManager.Instance.SetDefaultValues();
			Global.ms_lastValidStretchRemindTypes.Clear();
		}
	}
}
}
