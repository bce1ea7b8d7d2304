using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// The calibration page: its buttons hand the player's steps to the SensorManager, it counts down while the player
	/// stands still, and it reports back once the SensorManager closes it. As the in-game page it also opens and closes itself.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/Calibrate/CalibrateScreen")]
	public class CalibrateScreen : MonoBehaviour
	{
		public int m_countdownSeconds = 3;
		public UILabel m_countdownLabel;

		// In-game page only (the range-of-motion page is opened and closed by the StartupFlowManager).
		public GameObject m_actionsInGameOpen;
		public GameObject m_actionsInGameClose;

		private float m_countdownEndTime;
		private ulong m_executingActionHandle;

		protected virtual void Update()
		{
			ShowCountdown();
		}

		private void ShowCountdown()
		{
			if (m_countdownLabel != null)
			{
				// Rounded up and floored at zero: 2.4 s left shows "3", and once the end time has
				// passed the label stays at "0" rather than going negative.
				m_countdownLabel.text = Mathf.CeilToInt(Mathf.Max(0f, m_countdownEndTime - RealTime.time)).ToString();
			}
		}

		// Button messages of the page.
		public void AttachedSensors()
		{
			SensorManager.Instance.AttachedSensors();
		}

		public void Retry()
		{
			SensorManager.Instance.CalibrationScreenRetry();
		}

		public void StartCalibration()
		{
			DebugHelpers.Log("Calibration: start with a countdown of {0} s", m_countdownSeconds);
			SensorManager.Instance.PrepareForCalibration();
			SensorManager.Instance.PerformSensorCalibration(m_countdownSeconds);
			// The end time is set only here. Before the first StartCalibration it is zero, so the
			// label shows "0".
			m_countdownEndTime = RealTime.time + m_countdownSeconds;
			ShowCountdown();
		}

		public void Cancel()
		{
			// Reaches the SensorManager by method name, so this string must match a method on that
			// object.
			SensorManager.Instance.SendMessage("CalibrateScreenCancelled");
		}

		// The SensorManager closes the page after a success or a failure: the page reports back.
		private void RequestROMCalibration(bool requestOpen, bool hasAttachSensors, bool immediate, bool failed)
		{
			if (!requestOpen)
			{
				SensorManager.Instance.SendMessage("CalibrateScreenFinished");
			}
		}

		private void RequestInGameCalibration(bool requestOpen, bool immediate, bool failed)
		{
			// Stops the list started by the previous call, so an open list and a close list never
			// run at the same time.
			ActionListManager.Cancel(m_executingActionHandle);
			m_executingActionHandle = ActionListManager.Execute(requestOpen ? m_actionsInGameOpen : m_actionsInGameClose, immediate, true);
			if (!requestOpen)
			{
				SensorManager.Instance.SendMessage("CalibrateScreenFinished");
			}
		}
	}
}
