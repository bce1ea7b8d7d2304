/*
 * Turns a gameplay parameter into a target volume through an animation curve and smoothly eases an
 * AudioEmitter on the same object toward it. SetVolumeParameter clamps the curve result to 0..1
 * and stores it as the target. Update lerps the current volume and adds it to the emitter each
 * frame, and the emitter sums and applies it in its LateUpdate. Pausing through Global stops both
 * the easing and the additions, and subclasses reuse the protected volume fields.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioCurveBasedVolume")]
    public class AudioCurveBasedVolume : MonoBehaviour
    {
        [SerializeField] private AnimationCurve m_volumeCurve = null;
        [SerializeField] private float m_interpolateSpeed = 1f;

        /// <summary>
        /// This is protected so subclasses such as AudioCrossFader can seed it and read it.
        /// </summary>
        protected float m_volume;
        protected float m_targetVolume;
        private AudioEmitter m_audioEmitter = null;
        private bool m_enabled;

        protected virtual void Awake()
        {
            m_audioEmitter = GetComponent<AudioEmitter>();
            if (m_audioEmitter == null)
            {
                // Without an emitter, the component disables itself so its Update does not run.
                enabled = false;
                return;
            }
        }

        protected virtual void OnEnable()
        {
            Global.m_onPauseChangeCallbacks += OnPauseChanged;
            OnPauseChanged( Global.IsPaused() );
        }
        protected virtual void OnDisable()
        {
            Global.m_onPauseChangeCallbacks -= OnPauseChanged;
        }
        private void OnPauseChanged( bool paused )
        {
            m_enabled = !paused;
        }

        protected virtual void Update()
        {
            if ( !m_enabled ) return;
            if (m_audioEmitter != null)
            {
                m_volume = Mathf.Lerp( m_volume, m_targetVolume, Time.deltaTime * m_interpolateSpeed );
                // AddVolume lets several components on the same emitter sum their contributions
                // within one frame.
                m_audioEmitter.AddVolume( m_volume );
            }
        }

        public void SetVolumeParameter( float param )
        {
            // Example: a curve value of 1.3 becomes a target of 1, and -0.2 becomes 0.
            m_targetVolume = Mathf.Clamp01(m_volumeCurve.Evaluate( param ));
        }

        public void SetSound( string sound )
        {
            if (m_audioEmitter != null)
            {
                m_audioEmitter.SetSound( sound );
            }
        }
    }
}
