/*
 * Picks a new random_idle animator value each time layer 0 enters the Base.Breathe state, found by
 * comparing against last frame's state.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/PressStart/RandomPressStartHomeeIdle")]
	[RequireComponent(typeof(Animator))]
	public class RandomPressStartHomeeIdle : MonoBehaviour
	{
		public int m_noofIdles;

		private Animator m_animator;
		private bool m_inBreathe;

		protected virtual void Start()
		{
			m_animator = GetComponent<Animator>();
		}

		protected virtual void Update()
		{
			var inBreatheState = m_animator.GetCurrentAnimatorStateInfo(0).IsName("Base.Breathe");

			if (inBreatheState && !m_inBreathe && m_noofIdles > 0)
			{
				// The integer Range excludes its upper bound, so with m_noofIdles = 3 the value is
				// 0, 1 or 2, which is then stored as a float.
				float random = Random.Range(0, m_noofIdles);
				m_animator.SetFloat("random_idle", random);
			}

			m_inBreathe = inBreatheState;
		}
	}
}
