/*
 * Maps an external parameter through an animation curve to a pitch shift in semitones and eases
 * the AudioEmitter on the same object toward it. SetPitchParameter only sets the target. Update
 * moves the current pitch part of the way there and adds it to the emitter, which applies the
 * summed shift in its LateUpdate. Global pause changes freeze the easing.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioCurveBasedPitch")]
    public class AudioCurveBasedPitch : MonoBehaviour
    {
        [SerializeField] private AnimationCurve m_pitchCurve = null;
        [SerializeField] private float m_interpolateSpeed = 1f;
        
        private float m_targetPitch;
        private float m_pitch;
        private AudioEmitter m_audioEmitter = null;
        private bool m_enabled;

        protected virtual void Awake()
        {
            m_audioEmitter = GetComponent<AudioEmitter>();
        }
        protected virtual void OnEnable()
        {
            Global.m_onPauseChangeCallbacks += OnPauseChanged;
            // It is called right away so the flag reflects the current pause state, not only later
            // changes.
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
                // The easing depends on frame time: at speed 1 and 60 fps, each frame closes about
                // 1/60 of the gap. A factor above 1 snaps to the target because Lerp clamps.
                m_pitch = Mathf.Lerp( m_pitch, m_targetPitch, Time.deltaTime * m_interpolateSpeed );
                m_audioEmitter.AddPitchShiftInSemitones( m_pitch );
            }
        }

        public void SetPitchParameter( float param )
        {
            // The curve must be assigned. Its output is taken as semitones, as consumed by
            // AddPitchShiftInSemitones.
            m_targetPitch = m_pitchCurve.Evaluate( param );
        }
    }
}
