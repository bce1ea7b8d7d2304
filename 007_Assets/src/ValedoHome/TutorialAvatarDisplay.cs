/*
 * Drives the tutorial avatar between a normal and a large size. ShowLargeDemo, CancelLargeDemo and
 * ToggleLargeDemo set a countdown, and Update moves the scale and y offset toward the target at a
 * fixed rate while the countdown runs, showing "-" or "+" on the label. HUD show and hide messages
 * run action lists, using the start list until the component has been alive for over 10 seconds.
 * Start hides the whole object for three special exercise modes.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/TutorialAvatarDisplay")]
	public class TutorialAvatarDisplay : MonoBehaviour
	{
		public GameObject m_avatarScaler;
		public GameObject m_avatarOffsetter;
		public float m_normalScale = 1f;
		public float m_largeScale = 3.5f;
		public float m_largeYOffset = 0f;
		public float m_scaleDuration = 0.5f;
		public float m_startXOffset = -200f;
		public UILabel m_openCloseLabel;
		public GameObject m_showHUDActionList;
		public GameObject m_hideHUDActionList;
		public GameObject m_startHUDActionList;

		private bool m_started = false;
		private float m_yOffset = 0f;
		private float m_largeTimeRemaining = 0f;
		private float m_scale = 1f;
		private float m_timeAlive = 0f;

		protected virtual void Start()
		{
			m_scale = m_normalScale;
			m_yOffset = 0f;
			if (m_avatarScaler != null)
				m_avatarScaler.transform.localScale = new Vector3(m_scale, m_scale, m_scale);
			if (m_avatarOffsetter != null)
			{
				Vector3 pos = m_avatarOffsetter.transform.localPosition;
				pos.y = m_yOffset;
				m_avatarOffsetter.transform.localPosition = pos;
			}
			if (m_openCloseLabel != null && m_openCloseLabel.text != "+")
				m_openCloseLabel.text = "+";
			if (ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMatchGame1 ||
				ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatLong1 ||
				ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatStable1)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnDisplayInGameHUD(bool display, bool immediate)
		{
			GameObject actions = m_showHUDActionList;
			// Until m_started is set, showing the HUD runs the start list; hiding always uses
			// m_hideHUDActionList.
			if (display && !m_started)
				actions = m_startHUDActionList;
			ActionListManager.Execute(display ? actions : m_hideHUDActionList, immediate, true);
		}

		public void ShowLargeDemo(float timeSeconds)
		{
			// Taking the larger value means a shorter request never cuts a running demo: with 4 s
			// left, ShowLargeDemo(2) keeps 4 s.
			m_largeTimeRemaining = Mathf.Max(timeSeconds, m_largeTimeRemaining);
		}

		public void CancelLargeDemo()
		{
			m_largeTimeRemaining = 0f;
		}

		public void ToggleLargeDemo(float timeSeconds)
		{
			if (m_largeTimeRemaining > 0f)
			{
				CancelLargeDemo();
			}
			else
			{
				ShowLargeDemo(timeSeconds);
			}
		}

		protected virtual void Update()
		{
			// Returning while paused freezes both m_timeAlive and the large-demo countdown.
			if (m_avatarScaler == null || Global.IsPaused())
				return;

			m_timeAlive += Time.deltaTime;

			if (m_timeAlive > 10f)
				m_started = true;

			float dt = Time.deltaTime;

			if (m_largeTimeRemaining > 0f)
			{
				m_largeTimeRemaining = Mathf.Max(m_largeTimeRemaining - dt, 0f);
			}

			float tgt = m_largeTimeRemaining > 0f ? m_largeScale : m_normalScale;
			if (m_scale != tgt)
			{
				if (m_scaleDuration > 0f)
				{
					// The rate covers the full scale range per m_scaleDuration: with defaults,
					// |3.5 - 1| / 0.5 = 5 units per second, about 0.083 per frame at 60 fps, and
					// the clamps stop the scale at either end.
					float ds = Mathf.Abs(m_largeScale - m_normalScale) / m_scaleDuration;
					float delta = ds * Time.deltaTime;
					if (tgt < m_scale)
						m_scale = Mathf.Max(m_normalScale, m_scale - delta);
					else
						m_scale = Mathf.Min(m_largeScale, m_scale + delta);
					// The y offset follows the scale's position in its range, so halfway to large
					// gives half of m_largeYOffset.
					m_yOffset = Mathf.Lerp(0f, m_largeYOffset, Mathf.InverseLerp(m_normalScale, m_largeScale, m_scale));
				}
				else
				{
					m_scale = tgt;
					m_yOffset = m_largeTimeRemaining > 0f ? m_largeYOffset : 0f;
				}
				if (m_avatarScaler != null)
					m_avatarScaler.transform.localScale = new Vector3(m_scale, m_scale, m_scale);
				if (m_avatarOffsetter != null)
				{
					Vector3 pos = m_avatarOffsetter.transform.localPosition;
					pos.y = m_yOffset;
					m_avatarOffsetter.transform.localPosition = pos;
				}
			}

			if (m_openCloseLabel != null)
			{
				string text = m_largeTimeRemaining > 0f ? "-" : "+";
				if (m_openCloseLabel.text != text)
					m_openCloseLabel.text = text;
			}
		}
	}
}
