/*
 * Tweens an EffectBase's intensity with iTween and hands each interpolated value to the effect's
 * SetEffectIntensityRecursive. RecacheValues fills a reusable argument set. PerformAction either
 * snaps straight to the target or starts the tween and returns its expected running time, and
 * CancelAction stops a still-running tween. The shared "effect_intensity" tag ties these together,
 * so snapping and cancelling stop only tweens carrying that tag on the effect's object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/Tween/SetEffectIntensity")]
    public class SetEffectIntensity : BaseAction
    {
        public float m_intensity = 1f;
        public float m_duration = 1f;
        public iTween.EaseType m_easeType = iTween.EaseType.linear;
        public iTween.LoopType m_loopType = iTween.LoopType.none;
        /// <summary>
        /// A negative count means looping forever, but only when a loop type other than none is
        /// set.
        /// </summary>
        public int m_loopCount = -1;
        public float m_iTweenDelay = 0f;
        public EffectBase m_effect;
        
        private iTween.ArgumentData m_iTweenArgs = null;

        protected override void RecacheValues()
        {
            if(m_iTweenArgs == null)
                m_iTweenArgs = new iTween.ArgumentData( new object[0] );

            // The start value is read here, when values are recached, not when the action
            // performs.
            m_iTweenArgs.Set( "from", m_effect.GetEffectIntensity() );
            m_iTweenArgs.Set( "to", m_intensity );
            m_iTweenArgs.Set( "duration", m_duration );
            m_iTweenArgs.Set( "easetype", m_easeType );
            m_iTweenArgs.Set( "looptype", m_loopType );
            m_iTweenArgs.Set( "loopcount", m_loopCount );
            m_iTweenArgs.Set( "delay", m_iTweenDelay );
            m_iTweenArgs.Set( "tags", new List<string>() { "effect_intensity" } );
            // On each tween step, the interpolated value is pushed to the effect.
            m_iTweenArgs.Set( "onupdate", (System.Action<float>)((timer) => {
                m_effect.SetEffectIntensityRecursive( timer );
            }));
        }

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            // Check if we have a gameobject assigned to tween.
            if(m_effect == null)
            {
                DebugHelpers.LogWarningContext( "SetEffectIntensity action on \"{0}\" has no EffectBase specified", this, base.gameObject.GetNameWithPath() );
                return 0f;
            }

            // Set immediately if the animation length is 0 or immediate
            if(m_duration <= 0.0f || immediate || !m_effect.gameObject.activeInHierarchy)
            {
                // Any tween still running under this tag is stopped first, so it cannot overwrite
                // the snapped value on a later frame.
                iTween.StopByTag( m_effect.gameObject, "effect_intensity", false, false );
                m_effect.SetEffectIntensityRecursive(m_intensity);
                return 0f;
            }

            // Set timescale.
            m_iTweenArgs.Set( "ignoretimescale", realTime );

            // Tween
            if ( !iTween.ValueTo( m_effect.gameObject, m_iTweenArgs ) )
            {
                // If iTween does not start the tween, zero is reported so nothing waits on it.
                return 0f;
            }

            // Example: a delay of 0.5, a duration of 1 and a looping count of 2 give (0.5+1)*3 =
            // 4.5 seconds. Loop type none always counts as a single pass, and a negative looping
            // count yields infinity.
            int loops = (m_loopType == iTween.LoopType.none) ? 0 : m_loopCount;
            if(loops < 0)
                return float.PositiveInfinity;
            else
                return (m_iTweenDelay + m_duration) * (loops + 1);
        }

        protected override void CancelAction( bool actionStillRunning, bool actionHasActiveDependants, bool actionListFinished )
        {
            // Stop tween.
            if(actionStillRunning && m_effect != null)
            {
                // StopByTag stops every tween with this tag on the effect's object, including one
                // started by another SetEffectIntensity on the same effect.
                iTween.StopByTag( m_effect.gameObject, "effect_intensity", false, false );
            }
        }
    }
}
