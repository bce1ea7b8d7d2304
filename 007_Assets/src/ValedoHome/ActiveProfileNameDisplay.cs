/*
 * Fills an NGUI label and sprite with the active save profile's identity: a trial profile gets a
 * localized prompt and the trial icon, any other profile gets the player's name and the sensor
 * icon. Apply does all the work and runs on Start, on each later OnEnable, and on OnLocalize when
 * the language differs from the one recorded at the last Apply.
 */
using UnityEngine;

namespace ValedoHome
{
	[UnityEngine.AddComponentMenu("ValedoHome/UI/Frontend/Misc/ActiveProfileNameDisplay")]
	public class ActiveProfileNameDisplay : MonoBehaviour 
	{
	    public UISprite		m_activeProfileIcon;
		public UILabel		m_activeProfileName;

		public UIAtlas		m_trialIconAtlas;
		public string		m_trialIconSprite	= string.Empty;

		public UIAtlas		m_sensorIconAtlas;
		public string		m_sensorIconSprite	= string.Empty;

		/// <summary>
		/// Keeps OnEnable from calling Apply before Start has run once, since Unity calls OnEnable
		/// before Start on first activation.
		/// </summary>
		private bool 		m_started 			= false;
		private ValedoLanguage	m_language				= ValedoLanguage.English;

		protected virtual void Start()
		{
			m_started = true;
			Apply();
		}

		protected virtual void OnEnable()
		{
			if( m_started == true )
			{
				Apply();
			}
		}

		void OnLocalize( ValedoLanguage newLanguage ) 
		{
			if( m_language != newLanguage ) 
			{
				Apply();
			}
		}

		private void Apply()
		{
			// Recorded first so OnLocalize can skip a refresh when the language has not changed.
			m_language = Localization.CurrentLanguage;

			//Set profile name
			if( SaveGameManager.Instance.ActiveSaveProfileIsTrialUser == true )
			{
				//We're in Trial mode
				//Name should be "Switch to Sensors"
				if( m_activeProfileName != null )
				{
					Localization.LocalizeAndSetOnLabel( m_activeProfileName, "PROFILE_SWITCHTOSENSORS" );

				}


				if( m_activeProfileIcon != null )
				{
					//Enable icon if we have atlas and sprite.
					//Disable otherwise.
					if( m_trialIconAtlas != null && string.IsNullOrEmpty( m_trialIconSprite ) == false )
					{
						m_activeProfileIcon.enabled = true;
						m_activeProfileIcon.atlas = m_trialIconAtlas;
						m_activeProfileIcon.spriteName = m_trialIconSprite;

						UISpriteData data = m_activeProfileIcon.GetAtlasSprite();

						if( data != null )
						{
							// Keeps the sprite's aspect ratio, padding included, by holding the
							// height and deriving the width: 40x20 data with no padding and a
							// height of 30 gives a width of 60.
							float fDataWidth = data.width + data.paddingLeft + data.paddingRight;
							float fDataHeight = data.height + data.paddingTop + data.paddingBottom;
							m_activeProfileIcon.width = Mathf.RoundToInt( (float)m_activeProfileIcon.height * ( fDataWidth / fDataHeight ) );
						}
					}
					else
					{
						m_activeProfileIcon.enabled = false;
					}
				}
			}
			else
			{
				//We're in Sensor mode
				//Name should be current user name.
				if( m_activeProfileName != null )
				{
					m_activeProfileName.text = SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_playerName;
				}

				if( m_activeProfileIcon != null )
				{
					//Enable icon if we have atlas and sprite.
					//Disable otherwise.
					if( m_sensorIconAtlas != null && string.IsNullOrEmpty( m_sensorIconSprite ) == false )
					{
						m_activeProfileIcon.enabled = true;
						m_activeProfileIcon.atlas = m_sensorIconAtlas;
						m_activeProfileIcon.spriteName = m_sensorIconSprite;

						UISpriteData data = m_activeProfileIcon.GetAtlasSprite();

						if( data != null )
						{
							float fDataWidth = data.width + data.paddingLeft + data.paddingRight;
							float fDataHeight = data.height + data.paddingTop + data.paddingBottom;
							m_activeProfileIcon.width = Mathf.RoundToInt( (float)m_activeProfileIcon.height * ( fDataWidth / fDataHeight ) );
						}
					}
					else
					{
						m_activeProfileIcon.enabled = false;
					}
				}
			}
		}
	}
}
