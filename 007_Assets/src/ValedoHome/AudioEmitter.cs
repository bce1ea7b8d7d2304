/*
 * Owns one pooled AudioObject for a named sound, starting it when enabled and stopping it when
 * disabled. Other components feed per-frame pitch and volume through Set/Add calls, which only
 * record pending values and flags. LateUpdate then starts the sound if needed, applies the
 * accumulated values and resets the accumulators for the next frame. All of this is skipped while
 * paused unless m_playWhenPaused is set, and SetSound stops the current instance so that a later
 * LateUpdate with pending updates, or the next OnEnable, starts the new one.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioEmitter")]
    public class AudioEmitter : MonoBehaviour
    {
        [SerializeField] private string m_soundEffect = null;
        [SerializeField] private float m_startVolume = 1f;
        [SerializeField] private bool m_playWhenPaused = false;

        /// <summary>
        /// Get() is null-checked on every use because the reference can exist without a live
        /// object.
        /// </summary>
        private PoolableReference<AudioObject> m_audioObject = null;
        /// <summary>
        /// These are per-frame accumulators, reset to zero once applied.
        /// </summary>
        private float m_nextPitchShift = 0f;
        private float m_pitchShift = 0f;
        private float m_nextVolume = 0f;
        private float m_volume = 0f;

        private bool m_applyPitchShift = false;
        private bool m_applyVolume = false;
        /// <summary>
        /// This becomes true only after a sound starts, so LateUpdate keeps retrying until the
        /// first play succeeds, for example while no AudioController exists.
        /// </summary>
        private bool m_hasPlayed = false;

        protected virtual void Awake()
        {
            // This is the volume given to the first AudioObject until a volume update arrives.
            m_volume = m_startVolume;
        }

        protected virtual void OnEnable()
        {
            PlaySound();
        }
        protected virtual void OnDisable()
        {
            StopSound();
        }
        
        protected virtual void LateUpdate() // Has to be in late update so that we can release sounds from the pool gracefully
        {
            if ( Global.IsPaused() && !m_playWhenPaused ) return;
            // Work happens only when something is pending or nothing has ever played; otherwise
            // the frame is a no-op.
            if (m_applyPitchShift || m_applyVolume || !m_hasPlayed)
            {
                // PlaySound does nothing while an instance is alive, so this only restarts a sound
                // that ended or was stopped.
                PlaySound();

                // Pitch shift
                if ( m_audioObject != null && m_audioObject.Get() != null )
                {
                    if ( m_applyPitchShift )
                    {
                        m_pitchShift = m_nextPitchShift;
                        m_audioObject.Get().pitch = AudioObject.TransformPitch( m_pitchShift );
                        // This is cleared so that next frame's calls sum from zero; a frame with
                        // no calls keeps the last applied pitch.
                        m_nextPitchShift = 0;
                        m_applyPitchShift = false;
                    }

                    // Volume
                    if ( m_applyVolume )
                    {
                        // Example: AddVolume(0.5) and AddVolume(0.3) in one frame give a
                        // volumeItem of 0.8, and SetVolume(0.5) then AddVolume(0.2) gives 0.7.
                        m_volume = m_nextVolume;
                        m_audioObject.Get().volumeItem = m_volume;
                        m_nextVolume = 0f;
                        m_applyVolume = false;
                    }
                }
            }
        }

        private void PlaySound()
        {
            if ( Global.IsPaused() && !m_playWhenPaused ) return;
            if ( AudioController.DoesInstanceExist() )
            {
                // A new instance starts only when none is alive, and an empty sound name plays
                // nothing.
                if ( m_audioObject == null || m_audioObject.Get() == null )
                {
                    if ( !string.IsNullOrEmpty( m_soundEffect ) )
                    {
                        m_audioObject = new PoolableReference<AudioObject>( AudioController.Play( m_soundEffect, transform ) );
                        if ( m_audioObject.Get() != null )
                        {
                            // A fresh instance gets the last applied volume, so a restarted sound
                            // keeps its level.
                            m_audioObject.Get().volumeItem = m_volume;
                            m_hasPlayed = true;
                        }
                    }
                }
            }
        }

        public void SetVolume( float volume )
        {
            // This overwrites anything added earlier this frame; AddVolume calls made later add on
            // top.
            m_nextVolume = volume;
            m_applyVolume = true;
        }

        public void AddVolume( float volume )
        {
            m_nextVolume += volume;
            m_applyVolume = true;
        }

        public void AddPitchShiftInSemitones( float semitones )
        {
            m_nextPitchShift += semitones;
            m_applyPitchShift = true;
        }

        public void SetSound( string sound )
        {
            m_soundEffect = sound;
            StopSound();
        }

        private void StopSound()
        {
            if ( m_audioObject != null && m_audioObject.Get() != null )
            {
                m_audioObject.Get().Stop();
                // Clearing the reference lets PlaySound start a fresh instance later.
                m_audioObject = null;
            }
        }
    }
}
