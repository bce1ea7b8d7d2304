/*
 * A scene singleton that copies the active save profile's music and SFX volumes into the
 * AudioController's "Music" and "SFX" categories. It also exposes the setters that the volume
 * sliders call.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioManager")]
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// The last instance to run Awake is the one returned; nothing clears it on destroy.
        /// </summary>
        public static AudioManager ms_instance;
        public static AudioManager Instance { get { return ms_instance; } }

        protected virtual void Awake()
        {
            // Assigned first, so Instance is usable even when no active profile exists for the
            // sync below.
            ms_instance = this;

            // Sync volume to last active profile.
            if ( SaveGameManager.Instance.ActiveSaveProfile != null )
            {
                // OnProfileChanged does not read its argument; it always copies both volumes.
                OnProfileChanged( true );
            }

            // This forces the audio controller to trigger the first music when the level loads.
            if ( AudioController.DoesInstanceExist() )
            {
                AudioController.Instance.PlayWithZeroVolume = true;
            }
        }

        private void OnProfileChanged( bool activeProfileSwitched )
        {
            SetMusicVolume( SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol );
            SetSFXVolume( SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_sfxVol );
        }

        protected virtual void OnEnable()
        {
        }

        public void SetMusicVolume( float vol )
        {
            // The category name has to match one configured in the AudioController.
            AudioController.SetCategoryVolume( "Music", vol );
        }

        public void SetSFXVolume( float vol )
        {
            AudioController.SetCategoryVolume( "SFX", vol );
        }
    }
}
