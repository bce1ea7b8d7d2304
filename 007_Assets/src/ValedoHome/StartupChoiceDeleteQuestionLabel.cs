using UnityEngine;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the text on the delete profile confirmation.
	/// </summary>
	[RequireComponent(typeof(UILabel))]
	[AddComponentMenu("ValedoHome/UI/StartupChoices/StartupChoiceDeleteQuestionLabel")]
public class StartupChoiceDeleteQuestionLabel : MonoBehaviour
{
	/// <summary>
	/// The confirm delete text to show if this is the last profile.
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_lastProfile;
	
	/// <summary>
	/// The confirm delete text to show if there are multiple profiles.
	/// </summary>
	[LocalizationKeyAttribute]
	public string m_moreProfiles;
	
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
		string finalKey = (SaveGameManager.Instance != null && SaveGameManager.Instance.NoofValidProfiles() != 1) ? 
			m_moreProfiles : m_lastProfile;
				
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
