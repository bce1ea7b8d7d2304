/*
 * Fades a singleton NGUI panel's alpha toward a target over real time, after an optional delay,
 * and calls back when the fade finishes or is replaced. StartFade sets the fade up, Update
 * advances it each frame, and the component disables itself when idle. While the panel has any
 * alpha, the component reports true to NGUI's event-handling disablers.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/ScreenFade")]
	[RequireComponent(typeof(UIPanel))]
	public class ScreenFade : MonoBehaviour
	{
		public delegate void OnFadeComplete(float alpha, bool aborted);

		private static ScreenFade ms_instance;

		private UIPanel m_panel;

		private ScreenFade.OnFadeComplete m_completeCallback;

		private float m_startAlpha;

		private float m_destinationAlpha;

		private float m_fadePercent = 1f;

		private float m_fadeStartTime;

		private float m_prevRealTime;

		private float m_fadeDuration;

		/// <summary>
		/// Set to 2 when the fade reaches its target. Update counts it down so the callback fires
		/// two frames later.
		/// </summary>
		private int m_frameDelaysTillCompletion;

		private float m_pauseTimeSeconds = -1f;

		protected virtual void Awake()
		{
			if (ScreenFade.ms_instance != null)
			{
				DebugHelpers.LogError("ScreenFade class is a singleton, and only one can exist in a scene", new object[0]);
				return;
			}
			ScreenFade.ms_instance = this;
			this.m_panel = base.GetComponent<UIPanel>();
			UICamera.eventHandlingDisablers += new UICamera.EventHandlingDisabler(this.NGUIInputEventDisabler);
			base.enabled = false;
		}

		protected virtual void OnDestroy()
		{
			if (ScreenFade.ms_instance == this)
			{
				UICamera.eventHandlingDisablers -= new UICamera.EventHandlingDisabler(this.NGUIInputEventDisabler);
			}
		}

		protected virtual void OnEnable()
		{
		}

		/// <summary>
		/// Pushing the start time forward by the paused duration keeps a pending delay from
		/// expiring during the pause.
		/// </summary>
		protected virtual void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				this.m_pauseTimeSeconds = Time.realtimeSinceStartup;
			}
			else if (this.m_pauseTimeSeconds >= 0f)
			{
				float pausedSeconds = Time.realtimeSinceStartup - this.m_pauseTimeSeconds;
				this.m_pauseTimeSeconds = -1f;
				if (base.enabled)
				{
					this.m_fadeStartTime += pausedSeconds;
				}
			}
		}

		private bool NGUIInputEventDisabler()
		{
			return !(ScreenFade.ms_instance == null) && !(this.m_panel == null) && this.m_panel.alpha > 0f;
		}

		private void UpdateFade()
		{
			float now = Time.realtimeSinceStartup;
			if (now < this.m_fadeStartTime)
			{
				return;
			}
			float deltaTime = now - this.m_prevRealTime;
			// Capping each step at 0.1 s stops a long frame from jumping the fade. For example, a
			// 0.5 s fade with 0.05 s frames advances 10% per frame, and a duration of 0 or less
			// finishes at once.
			deltaTime = Mathf.Min(deltaTime, 0.1f);
			this.m_prevRealTime = now;
			this.m_fadePercent = ((!(this.m_fadeDuration > 0f)) ? 1f : Mathf.Clamp(this.m_fadePercent + deltaTime / this.m_fadeDuration, 0f, 1f));
			float alpha = Mathf.Lerp(this.m_startAlpha, this.m_destinationAlpha, this.m_fadePercent);
			this.m_panel.alpha = alpha;
			if (this.m_fadePercent >= 1f)
			{
				this.m_frameDelaysTillCompletion = 2;
			}
		}

		protected virtual void Update()
		{
			if (this.m_frameDelaysTillCompletion > 0)
			{
				this.m_frameDelaysTillCompletion--;
				if (this.m_frameDelaysTillCompletion == 0)
				{
					// Cleared before invoking, so a fade started from inside the callback does not
					// report this callback as aborted.
					ScreenFade.OnFadeComplete completeCallback = this.m_completeCallback;
					this.m_completeCallback = null;
					if (completeCallback != null)
					{
						completeCallback(this.m_panel.alpha, false);
					}
					base.enabled = false;
				}
			}
			if (this.m_fadePercent < 1f)
			{
				this.UpdateFade();
			}
		}

		/// <summary>
		/// A running fade's callback is called with aborted set to true and the current alpha. The
		/// new fade starts from the panel's present alpha, and m_prevRealTime starts at the delayed
		/// start time so the first step is measured from then. With no instance, the callback gets
		/// alpha 0 at once.
		/// </summary>
		public static void StartFade(float alpha, float delay, float time, ScreenFade.OnFadeComplete completeCallback)
		{
			if (ScreenFade.ms_instance == null)
			{
				DebugHelpers.LogError("ScreenFade singleton does not exist in scene. No fade can be performed", new object[0]);
				if (completeCallback != null)
				{
					completeCallback(0f, false);
				}
				return;
			}
			if (ScreenFade.ms_instance.m_completeCallback != null)
			{
				ScreenFade.ms_instance.m_completeCallback(ScreenFade.ms_instance.m_panel.alpha, true);
			}
			ScreenFade.ms_instance.m_startAlpha = ScreenFade.ms_instance.m_panel.alpha;
			ScreenFade.ms_instance.m_destinationAlpha = alpha;
			ScreenFade.ms_instance.m_prevRealTime = (ScreenFade.ms_instance.m_fadeStartTime = Time.realtimeSinceStartup + delay);
			ScreenFade.ms_instance.m_fadeDuration = time;
			ScreenFade.ms_instance.m_fadePercent = 0f;
			ScreenFade.ms_instance.m_completeCallback = completeCallback;
			ScreenFade.ms_instance.m_frameDelaysTillCompletion = 0;
			ScreenFade.ms_instance.enabled = true;
			ScreenFade.ms_instance.UpdateFade();
		}
	}
}
