/*
 * Splits loudness between this object's emitter and a second cross-fade emitter. The first gets
 * the inherited curve-driven volume and the second gets one minus it, with a start of 0.5 giving
 * each half.
 */
using UnityEngine;
using ValedoHome;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioCrossFader")]
    public class AudioCrossFader : AudioCurveBasedVolume
    {
        [SerializeField] private AudioEmitter m_crossFadeEmitter = null;

        protected override void Awake()
        {
            m_volume = m_targetVolume = 0.5f;
            base.Awake();
        }

        protected override void Update()
        {
            if (m_crossFadeEmitter != null)
            {
                // For example, an own volume of 0.8 adds 0.2 to the partner. This runs before the
                // base class's pause check, so it continues while paused.
                m_crossFadeEmitter.AddVolume(1f - m_volume);
            }

            base.Update();
        }

        public void SetCrossFadeSound( string sound )
        {
            if (m_crossFadeEmitter != null)
            {
                m_crossFadeEmitter.SetSound(sound);
            }
        }
    }
}
