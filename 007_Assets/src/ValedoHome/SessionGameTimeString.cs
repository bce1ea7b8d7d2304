/*
 * Shows the current session game's planned or played duration as mm:ss inside a localized key's
 * text. It refreshes on Start, on every later enable, and when OnLocalize reports a language
 * different from the last one used.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	/// <summary>
	/// OBSOLETE -> USE SessionGameStatisticString
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/SessionGameTimeString")]
	[RequireComponent (typeof(UILabel))]
	public class SessionGameTimeString : MonoBehaviour
	{
		[LocalizationKey]
		public string	m_key;

		/// <summary>
		/// Display the played time or the planned time?
		/// </summary>
		public bool		m_actualTime;
		
		bool 			m_started;
		
		UILabel 		m_label;
		
		/// <summary>
		/// Language recorded by the last Localize call. OnLocalize compares against it to skip
		/// redundant work.
		/// </summary>
		ValedoLanguage	m_language = ValedoLanguage.English;
		
		protected virtual void Start ()
		{
			m_label = GetComponent<UILabel>();

			m_started = true;

			Localize();
		}
		
		protected virtual void OnEnable()
		{
			if(m_started)
			{
				Localize();
			}
		}
		
		void OnLocalize(ValedoLanguage newLanguage)
		{
			Debug.LogWarning("OnLocalize SessionGameTimeString");
			if(m_language != newLanguage)
			{
				Localize();
			}
		}
		
		private void Localize()
		{
			m_language = Localization.CurrentLanguage;
			
			if(m_label == null)
				return;
			
			if(string.IsNullOrEmpty(m_key))
				return;
			
			if(SaveGameManager.Instance == null || SaveGameManager.Instance.CurrentSessionGame == null)
			{
				m_label.text = "--";
				return;
			}
			
			// m_actualTime selects the played seconds over the selected length. For example, 95
			// seconds becomes "01:35".
			TimeSpan elapsed = TimeSpan.FromSeconds( !m_actualTime ? SaveGameManager.Instance.CurrentSessionGame.m_selectedLengthSeconds : SaveGameManager.Instance.CurrentSessionGame.m_playTimeSeconds);
			string timeFormatted = String.Format("{0:D2}:{1:D2}", elapsed.Minutes, elapsed.Seconds);
			
			// The key's format text receives the mm:ss string.
			timeFormatted = Localization.Localize(m_key, timeFormatted);
			
			m_label.text = timeFormatted;
		}
	}
}
