/*
 * Steps a sibling particle system by hand while the game is paused. The component turns itself on
 * only when Global reports a pause, and each frame it advances the particles by
 * RealTime.deltaTime.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ValedoHome
{
	[RequireComponent (typeof(ParticleSystem))]
	[AddComponentMenu ("ValedoHome/Effects/3DEffects/RealTimeParticleSystem")]
	public class RealTimeParticleSystem : MonoBehaviour
	{
		ParticleSystem m_particleSystem;

		protected virtual void Awake ()
		{
			m_particleSystem = GetComponent<ParticleSystem> ();
			Global.m_onPauseChangeCallbacks += OnPauseChanged;
		}

		protected virtual void OnEnable ()
		{
			OnPauseChanged (Global.IsPaused ());
		}

		protected virtual void OnDisable ()
		{
		}

		protected virtual void OnDestroy ()
		{
			Global.m_onPauseChangeCallbacks -= OnPauseChanged;
		}

		void OnPauseChanged (bool paused)
		{
			// The component is enabled exactly while paused, so Update runs only then; OnEnable
			// calls this again so the state matches the current pause.
			enabled = paused;
		}
	
		// Update is called once per frame
		protected virtual void Update ()
		{
			m_particleSystem.Simulate (RealTime.deltaTime, false, false);
		
			m_particleSystem.Play ();
		}
	}
}
