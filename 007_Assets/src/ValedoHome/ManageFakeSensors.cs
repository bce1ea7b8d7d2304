/*
 * Start deactivates the GameObject whenever m_toggle is null; OnChangeToggle writes the firing
 * UIToggle's value to SensorManager.FakeSensorMode, and OnDisable removes that handler from
 * m_toggle's onChange.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/PressStart/ManageFakeSensors")]
	[RequireComponent(typeof(UIToggle))]
	public class ManageFakeSensors : MonoBehaviour
	{
		UIToggle m_toggle = null;

		protected virtual void OnDisable()
		{
			if (m_toggle != null)
			{
				EventDelegate.Remove(m_toggle.onChange, OnChangeToggle);
			}
		}

		protected virtual void Start()
		{
			if (m_toggle == null)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnChangeToggle()
		{
			SensorManager.Instance.FakeSensorMode = UIToggle.current.value;
		}
	}
}
