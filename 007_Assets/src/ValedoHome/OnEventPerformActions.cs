/*
 * Starts m_actionListObject when the single event chosen in m_eventType occurs: lifecycle
 * messages, NGUI press and click messages, or game event messages. Lifecycle events trigger
 * directly. Input and game events pass a real-time throttle set by m_timeBetweenEvents. The handle
 * of the last started list is kept so it can be cancelled on destroy or on an enable before Start,
 * except during application quit.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/ActionListTriggers/OnEventPerformActions")]
	public class OnEventPerformActions : MonoBehaviour
	{
		// an event reaction
		#region Public Enums/Structs
		public enum PerformEvent
		{
			OnStart,
			OnEnable,
			OnDisable,
			OnNGUIPressDown,
			OnNGUIPressUp,
			OnNGUIClick,
			OnGoalCompleted,
			OnStretchesUpdated,
			OnAchievementUnlocked,
			OnRewardUpdated,
			OnROMRequest,
			OnFirstAchievementUnlocked,
		}
		#endregion // Public Enums/Structs
		
		#region Public Variables
		public PerformEvent m_eventType;
		public GameObject m_actionListObject;
		public bool m_realTime = true;
		public float m_timeBetweenEvents = 0.5f;
		#endregion // Public Variables
		
		#region Private Variables
		/// <summary>
		/// Handle of the most recently started list; reset to 0 after cancelling.
		/// </summary>
		private ulong m_executingActions = 0;
		/// <summary>
		/// Negative means no throttled event has fired yet, so the first one is never blocked.
		/// </summary>
		private float m_lastEventTime = -1;
		/// <summary>
		/// Set when OnEnable runs before Start; Update then fires the event and clears the flag.
		/// </summary>
		private bool m_triggerEnableEvent;
		private bool m_shuttingDown = false;
		private bool m_started = false;
		#endregion // Private Variables
		
		#region MonoBehaviour Messages
		
		protected virtual void OnApplicationQuit()
		{
			m_shuttingDown = true;
		}
		
		protected virtual void OnDestroy()
		{
			if (!m_shuttingDown)
			{
				ActionListManager.Cancel(m_executingActions);
				m_executingActions = 0;
			}
		}
		
		protected virtual void Start()
		{
			m_started = true;
			
			// trigger event
			if (m_eventType == PerformEvent.OnStart)
			{
				// trigger event
				TriggerEvent(false);
			}
		}
		
		protected virtual void OnEnable()
		{
			if (m_eventType == PerformEvent.OnEnable)
			{
				// On the first activation OnEnable runs before Start, so the event is deferred to
				// Update. Later re-enables fire it immediately.
				if (m_started)
				{
					// trigger event
					m_triggerEnableEvent = false;
					TriggerEvent(false);
				}
				else
				{
					// cancel current event
					ActionListManager.Cancel(m_executingActions);
					m_executingActions = 0;
					
					// trigger event later
					m_triggerEnableEvent = true;
				}
			}
		}
		
		protected virtual void OnDisable()
		{
			if (m_eventType == PerformEvent.OnDisable) 
			{
				// trigger event
				TriggerEvent(false);	// cannot have delay if disabling since GameObject is soon useless (cannot hold updates)
			}
		}
		
		protected virtual void Update()
		{
			if (m_triggerEnableEvent)
			{
				// trigger event
				TriggerEvent(false);
				m_triggerEnableEvent = false;
			}
		}
		
		protected void OnClick()
		{
			if (m_eventType == PerformEvent.OnNGUIClick)
			{
				// trigger event
				TriggerEvent(true);
			}
		}
		
		protected void OnPress(bool pressed)
		{
			if (pressed && m_eventType == PerformEvent.OnNGUIPressDown)
			{
				// trigger event
				TriggerEvent(true);
			}
			else if (!pressed && m_eventType == PerformEvent.OnNGUIPressUp)
			{
				// trigger event
				TriggerEvent(true);
			}
		}
		#endregion // MonobehaviourMessages
		
		#region Private Methods
		
		private void TriggerEvent(bool needsDelay)
		{
			// should we wait
			if (needsDelay) 
			{
				// wait if not enough time has passed
				float time = Time.realtimeSinceStartup;
				// A zero or negative gap disables throttling. Blocked events still move
				// m_lastEventTime. Example: gap 0.5, last 10.0, now 10.3 is blocked; an event at
				// 10.7 is blocked too, because 10.7 minus 10.3 is 0.4.
				bool shouldBeBlocked = m_timeBetweenEvents > 0 && m_lastEventTime >= 0 ? time - m_lastEventTime < m_timeBetweenEvents : false;
				m_lastEventTime = time;
				if (shouldBeBlocked)
					return;
			}
			
			// perform event
			m_executingActions = ActionListManager.Execute(m_actionListObject, false, m_realTime);
		}
		#endregion // Private Methods
		
		#region Action Events
		
		private void OnGoalCompleted()
		{
			if (m_eventType == PerformEvent.OnGoalCompleted)
			{
				// trigger event
				TriggerEvent(true);
			}
		}
		
		private void OnStretchesUpdated()
		{
			if (m_eventType == PerformEvent.OnStretchesUpdated)
			{
				// trigger event
				TriggerEvent(true);
			}
		}
		
		private void OnAchievementUnlocked(int numUnlocked)
		{
			// trigger event
			if (m_eventType == PerformEvent.OnAchievementUnlocked)
			{
				TriggerEvent(true);
			}
			
			// True only when all currently unlocked achievements came in this batch. Example: 2
			// unlocked in total with numUnlocked 2 gives 0, so it fires.
			if (m_eventType == PerformEvent.OnFirstAchievementUnlocked && 
			    AchievementManager.Instance.NoofUnlockedAchievements - numUnlocked == 0)
			{
				TriggerEvent(true);
			}
		}
		
		private void OnROMRequest()
		{
			// trigger event
			if (m_eventType == PerformEvent.OnROMRequest)
			{
				TriggerEvent(true);
			}
		}
		
		private void OnRewardUpdated()
		{
			// trigger event
			if (m_eventType == PerformEvent.OnRewardUpdated)
			{
				TriggerEvent(true);
			}
		}
		#endregion Action Events
	}
}
