/*
 * Shakes a Transform's position with iTween.ShakePosition, using the inspector's amount, duration,
 * shake type, frequency, looping, delay and space. RecacheValues fills a reusable argument set.
 * PerformAction stops existing "Move"-type tweens and then starts the shake, returning its
 * expected running time, and CancelAction stops "Move" tweens again. Because stopping works by
 * type, both starting and cancelling a shake also end other move tweens on the same object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/Tween/ShakeBy")]
	public class ShakeBy : BaseAction
	{
		public Vector3 m_vector = new Vector3( 0f, 0f, 0f );
		public float m_duration;
		public iTween.ShakeType m_shakeType;
		public bool m_localSpace = true;
		public float m_shakeFrequency = 1f;
		public iTween.LoopType m_loopType = iTween.LoopType.none;
		/// <summary>
		/// A negative count means endless looping, unless the loop type is none.
		/// </summary>
		public int m_loopCount = -1;
		public float m_iTweenDelay = 0f;
        public Transform m_transform;
        
        private iTween.ArgumentData m_iTweenArgs = null;

		protected override void RecacheValues()
		{
            if(m_iTweenArgs == null)
                m_iTweenArgs = new iTween.ArgumentData( new object[0] );

            m_iTweenArgs.Set( "amount", m_vector );
            m_iTweenArgs.Set( "duration", m_duration );
            m_iTweenArgs.Set( "shaketype", m_shakeType );
            m_iTweenArgs.Set( "frequency", m_shakeFrequency );
            m_iTweenArgs.Set( "looptype", m_loopType );
            m_iTweenArgs.Set( "loopcount", m_loopCount );
            m_iTweenArgs.Set( "delay", m_iTweenDelay );
            m_iTweenArgs.Set( "islocal", m_localSpace );
		}

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            // Check if we have a gameobject assigned to tween.
            if(m_transform == null)
            {
                DebugHelpers.LogWarningContext( "ShakeBy action on \"{0}\" has no Transform specified", this, base.gameObject.GetNameWithPath() );
                return 0f;
            }

            // Stop any other position tweens
            iTween.StopByType( m_transform.gameObject, "Move" , false , true);

            // Do not tween if the animation length is 0 or immediate
            if(m_duration <= 0.0f || immediate || !m_transform.gameObject.activeInHierarchy)
            {
                // The move tweens have already been stopped above. So an immediate, zero-length or
                // inactive-object run only halts motion and starts no shake.
                return 0f;
            }

            // Set timescale.
            m_iTweenArgs.Set( "ignoretimescale", realTime );

            // ignoretimescale is set just before this on every run to match the caller's realTime
            // flag. If iTween refuses to start, zero is returned.
            if ( !iTween.ShakePosition( m_transform.gameObject, m_iTweenArgs ) )
            {
                return 0f;
            }

            // Example: a delay of 0.2, a duration of 0.5 and a looping count of 3 give 0.7*4 = 2.8
            // seconds, and a negative looping count gives infinity.
            int loops = (m_loopType == iTween.LoopType.none) ? 0 : m_loopCount;
            if(loops < 0)
                return float.PositiveInfinity;
            else
                return (m_iTweenDelay + m_duration) * (loops + 1);
        }

		protected override void CancelAction( bool actionStillRunning, bool actionHasActiveDependants, bool actionListFinished )
		{
			// Stop ShakePosition tween.
			if(actionStillRunning && m_transform != null)
            {
                // This stops every "Move" tween on the object, not only the shake this action
                // started.
                iTween.StopByType( m_transform.gameObject, "Move", false, false );
			}
		}
	}
}
