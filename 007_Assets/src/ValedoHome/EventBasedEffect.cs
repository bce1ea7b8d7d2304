using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Base of effects performed when the event of the listened-to behaviour (an IEventTrigger) fires.
	/// </summary>
	public abstract class EventBasedEffect : MonoBehaviour
	{
		[SerializeField]
		private MonoBehaviour m_listenTo;

		protected abstract void PerformEffect();

		protected virtual void Start()
		{
			// If m_listenTo is unset or not an IEventTrigger, the effect never fires.
			IEventTrigger trigger = m_listenTo as IEventTrigger;
			if (trigger != null)
			{
				trigger.AddListener(PerformEffect);
			}
		}
	}
}
