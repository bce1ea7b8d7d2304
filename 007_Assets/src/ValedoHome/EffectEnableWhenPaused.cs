/*
 * While enabled, this component is subscribed to the global pause callback and fades the listed
 * effects. On pause, each effect is enabled, set to zero intensity, and tweened from 0 to 1. On
 * resume, each effect is tweened from 1 to 0 and then disabled. The tweens ignore time scale so
 * they run while the game is paused. Each tween is tagged so that a new pause change first stops a
 * fade still running on that object.
 */
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// This MonoBehaviour will enable changing intensities of fade-in / fade-out effects when the game is paused or resumed..
    /// </summary>
    [AddComponentMenu("ValedoHome/Effects/EffectEnableWhenPaused")]
    public class EffectEnableWhenPaused : MonoBehaviour
    {
        [Tooltip("The effects to modify intensity of when pause is enabled.")]
        public EffectBase[] m_effects;

        [Tooltip("The time to fade in / out when pause is changed.")]
        public float        m_changeDuration = 0.3f;

        [Tooltip("The ease type to use when fading in / out.")]
        public iTween.EaseType m_changeEaseType = iTween.EaseType.easeInOutQuad;

        protected virtual void OnEnable()
        {
            // Subscribing and then checking the current state catches a pause that began while
            // this component was disabled.
            Global.m_onPauseChangeCallbacks += OnPauseChanged;
            if( Global.IsPaused() )
            {
                OnPauseChanged( true );
            }
        }

        protected virtual void OnDisable()
        {
            // Fades that are already running are not stopped here and still finish.
            Global.m_onPauseChangeCallbacks -= OnPauseChanged;
        }

        private void OnPauseChanged( bool paused )
        {
            if( paused )
            {
                // Enable all the effects and set their intensity to zero, then fade them in
                foreach( EffectBase e in m_effects )
                {
                    // A local copy gives each lambda its own effect, whatever the compiler's rule
                    // for capturing foreach variables.
                    EffectBase effect = e;
                    effect.EnableEffect( true );
                    // Recursive, so every nested effect starts from zero rather than showing one
                    // frame at its old intensity.
                    effect.SetEffectIntensityRecursive(0.0f);
                    // Stops a fade-out still in progress; otherwise it would keep lowering
                    // intensity and then disable the effect that was just enabled.
                    iTween.StopByTag( effect.gameObject, "effect_intensity", false, false );

                    iTween.ValueTo(effect.gameObject, new iTween.ArgumentData(
                        "from",     0.0f,
                        "to",       1.0f,
                        "duration", m_changeDuration,
                        "easetype", m_changeEaseType,
                        "ignoretimescale",  true,
                        "tags",     new System.Collections.Generic.List<string>{ "effect_intensity" },
                        "onupdate", (System.Action<float>)(
                        (float newVal) =>
                        {
                            // Applied recursively, so nested effects such as
                            // MainSceneDisableEffect scale their blur and vignette with the tween
                            // value.
                            effect.SetEffectIntensityRecursive(newVal);
                        }
                    )));
                }
            }
            else
            {
                // Completely fade-out each of the effects again, then deactivate them
                foreach( EffectBase e in m_effects )
                {
                    EffectBase effect = e;
                    // The new fade always starts from 1, so a fade-in that had not finished jumps
                    // to full intensity before fading out.
                    iTween.StopByTag( effect.gameObject, "effect_intensity", false, false );

                    iTween.ValueTo(effect.gameObject, new iTween.ArgumentData(
                        "from",     1.0f,
                        "to",       0.0f,
                        "duration", m_changeDuration,
                        "easetype", m_changeEaseType,
                        "ignoretimescale",  true,
                        "tags",     new System.Collections.Generic.List<string>{ "effect_intensity" },
                        "onupdate", (System.Action<float>)(
                        (float newVal) =>
                        {
                            effect.SetEffectIntensityRecursive(newVal);
                        }
                    ),
                        "oncomplete",   (System.Action)(
                        ( ) =>
                        {
                            // EffectBase ignores false, so this only has an effect through
                            // overrides such as MainSceneDisableEffect, which disables the
                            // component.
                            effect.EnableEffect( false );
                        }
                    )));
                }
            }
        }
    }
}
