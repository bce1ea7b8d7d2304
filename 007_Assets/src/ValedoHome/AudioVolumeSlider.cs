/*
 * Binds an NGUI slider to either the music or the SFX volume of the active save profile. OnEnable
 * loads the stored value into the slider. OnVolumeChanged pushes each change into AudioManager and
 * the profile and plays a short feedback sound. The music slider's OnDisable commits the save and
 * logs an analytics event if any slider changed a value, since the change flag is static and
 * shared by every instance.
 */
using UnityEngine;
using ValedoHome;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioVolumeSlider")]
    public class AudioVolumeSlider : MonoBehaviour
    {
        public bool m_isMusic = false;

        /// <summary>
        /// This is the frame of the last enable, so changes in that same frame, such as loading the
        /// stored value, play no feedback sound.
        /// </summary>
        private int m_enabledOnFrame = 0;
        /// <summary>
        /// Shared by music and SFX instances, so an SFX change is also reported when a music slider
        /// disables.
        /// </summary>
        private static bool ms_settingChanged;

        protected virtual void OnEnable()
        {
            m_enabledOnFrame = Time.frameCount;
            UISlider slider = base.gameObject.GetComponent<UISlider>();
            if (slider != null)
	        {
                if ( m_isMusic )
                    slider.value = SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol;
                else
                    slider.value = SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_sfxVol;
	        }
        }

        protected virtual void OnDisable()
        {
            // Only music instances commit and report; SFX instances do nothing on disable.
            if ( m_isMusic )
            {
                if ( SaveGameManager.Instance != null )
                {
                    SaveGameManager.Instance.CommitSaveGame();
                    if ( ms_settingChanged && AnalyticsManager.Instance != null )
                    {
                        AnalyticsManager.Instance.LogSettingsChangedEvent(
                            SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol,
                            SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_sfxVol );
                    }
                }
                // The flag is reset even when SaveGameManager is missing.
                ms_settingChanged = false;
            }
        }

        public void OnVolumeChanged()
        {
            // Reads UISlider.current, the slider raising the NGUI change callback, rather than
            // looking up this object's slider.
            float volume = UISlider.current.value;
            ms_settingChanged = true;
            if ( m_isMusic )
            {
                AudioManager.Instance.SetMusicVolume( volume );
                SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol = volume;
                // Example: when enabled on frame 120, a change on frame 120 is silent and one on
                // frame 121 plays the sound.
                if (Time.frameCount > m_enabledOnFrame)
                {
                    AudioController.Play("music_volume_change");
                }
            }
            else
            {
                AudioManager.Instance.SetSFXVolume( volume );
                SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_sfxVol = volume;
                if (Time.frameCount > m_enabledOnFrame)
                {
                    AudioController.Play("shaman_button");
                }
            }
        }
    }
}
