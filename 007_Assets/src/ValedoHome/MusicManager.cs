/*
 * Tracks the current music name and cross-fades to new music through AudioController, ignoring
 * requests for the track already playing. A null or empty name stops the music instead.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/MusicManager")]
    public class MusicManager : MonoBehaviour
    {
        private string m_currentMusic;

        public void FadeToMusic(string newMusic, float fadeTime)
        {
            if (string.IsNullOrEmpty(newMusic))
            {
                StopMusic( fadeTime );
                return;
            }

            if (m_currentMusic != newMusic)
            {
                // The cross-fade time is a shared AudioController setting, so it is set before
                // PlayMusic.
                SingletonMonoBehaviour<AudioController>.Instance.musicCrossFadeTime = fadeTime;
                AudioController.PlayMusic( newMusic );
                m_currentMusic = newMusic;
            } 
        }

        public void StopMusic(float fadeTime)
        {
            AudioController.StopMusic( fadeTime );
            m_currentMusic = string.Empty;
        }

        private void OnDestroy()
        {
            // Music fades out over half a second when this component is destroyed.
            StopMusic( 0.5f );
        }
    }
}
