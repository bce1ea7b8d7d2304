using UnityEngine;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the text that asks the user if this is their first time using the app...
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/StartupChoiceQuestionLabel")]
	[RequireComponent(typeof(UILabel))]
public class StartupChoiceQuestionLabel : MonoBehaviour
{
	/// <summary>
	/// The replacement text to show if there's no profile yet: "Is this your first time using the app?"
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_firstProfile;
	
	/// <summary>
	/// The replacement text to show if the profile is no longer valid, and you're starting from the frontend:
	/// "Is this the first time a user is using this app?"
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_invalidProfileStart;
	
	/// <summary>
	/// The replacement text to show if the profile is no longer valid, and you're starting from the menu:
	/// "Do you want to update your information?"
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_invalidProfileFrontend;
	
	/// <summary>
	/// The replacement text if there is a profile, and it's valid, and you're coming from the start: "Is this your first time using the app?"
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_fromStart;
	
	/// <summary>
	/// The replacement text if there is a profile, and it's valid, and you're coming from the frontend: "Are you a new person using this app?"
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_fromFrontend;
	
	// ==========================================================================
	// Private data.
		
	private bool m_started = false;
	private UILabel m_uiLabel = null;
	private UIInput m_uiInput = null;
	private ValedoLanguage m_language = ValedoLanguage.English;
	
	// ==========================================================================
	// Setup/teardown.
	
	protected virtual void OnEnable()
	{
		// Before Start the label is not fetched yet, so Start does the first localize.
		if(m_started)
			Localize();
	}
	
	protected virtual void Start()
	{
		m_uiLabel = GetComponent<UILabel>();
		m_uiInput = m_uiLabel == null ? null : NGUITools.FindInParents<UIInput>(gameObject);
		
		m_started = true;
		Localize();
	}
	
	// ==========================================================================
	// Key events.
	
	private void OnLocalize(ValedoLanguage newLanguage)
	{
		// Re-localizes only when the language really changed.
		if(m_language != newLanguage)
			Localize();
	}
	
	private void Localize()
	{
		// The language is recorded before the label check, so repeated messages do not retry.
		m_language = Localization.CurrentLanguage;
		
		if(m_uiLabel == null)
			return;
		
		// Work out which string we want.
		string finalKey = null;
		// With no manager or no valid profiles, the active profile is never read and the
		// first-profile text is used.
		if(SaveGameManager.Instance == null || SaveGameManager.Instance.NoofValidProfiles() == 0)
		{
			finalKey = m_firstProfile;
			
		} else {
			
			// An unvalidated active profile gets one of the invalid-profile texts.
			// ms_enteredFrontend picks which.
			if(!SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_validated)
			{
				if(Global.ms_enteredFrontend)
				{
					finalKey = m_invalidProfileFrontend;
				} else {
					finalKey = m_invalidProfileStart;
				}
				
			} else {
				
				// Valid continue profile.
				if(Global.ms_enteredFrontend)
				{
					finalKey = m_fromFrontend;
				} else {
					finalKey = m_fromStart;
				}
			}
		}
		
		// An empty key leaves whatever text the label already had.
		if(string.IsNullOrEmpty(finalKey))
			return;
		
		// Set it.
		string localisedString = Localization.Localize(finalKey);
		// Text on an input's own label goes to defaultText, not text.
		if(m_uiInput != null && m_uiInput.label == m_uiLabel)
		{
			m_uiInput.defaultText = localisedString;
		}
		else
		{
			m_uiLabel.text = localisedString;
		}
	}
}
}
