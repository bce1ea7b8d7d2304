/*
 * Start deactivates the GameObject at once; OnChangeToggle copies the current UIToggle value into
 * SensorManager's m_fakeSensorViolations, and OnDisable unhooks it when m_toggle is set.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/PressStart/ManageFakeSensorViolations")]
	[RequireComponent(typeof(UIToggle))]
	public class ManageFakeSensorViolations : MonoBehaviour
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
			gameObject.SetActive(false);
		}

		void OnChangeToggle()
		{
			SensorManager.Instance.m_fakeSensorViolations = UIToggle.current.value;
		}
	}
}
