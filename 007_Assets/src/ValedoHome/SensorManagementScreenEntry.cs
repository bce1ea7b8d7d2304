using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// One row of the sensor management list: the sensor's name and battery, and the controls for its state
	/// (connect, disconnect, busy), with connect and disconnect handed to the SensorManager.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/SensorManagement/SensorManagementScreenEntry")]
	public class SensorManagementScreenEntry : MonoBehaviour
	{
		public UILabel m_nameLabel;
		public UILabel m_batteryLabel;
		/// <summary>
		/// Sized by the FullSensorState enum; slot i belongs to the state with value i.
		/// </summary>
		[AutoSizeArrayByEnum(typeof(SensorManagementScreen.FullSensorState))]
		public GameObject[] m_stateDisplays = new GameObject[5];		// shown for the row's state, the others hidden

		private SensorManagementScreen.FullSensorInfo m_sensorInfo;

		public void UpdateSensorInfo(SensorManagementScreen.FullSensorInfo info, SensorManagementScreen screen)
		{
			m_sensorInfo = info;
			if (m_nameLabel != null)
			{
				// A missing or empty custom name falls back to the localized default name built
				// from the serial number.
				m_nameLabel.text = !string.IsNullOrEmpty(info.m_info.m_name) ? info.m_info.m_name : SensorManager.FormatSensorName(info.m_info.m_serialNumber);
			}
			if (m_batteryLabel != null)
			{
				m_batteryLabel.text = info.m_info.m_batteryLevel + "%";
			}
			for (int i = 0; i < m_stateDisplays.Length; ++i)
			{
				if (m_stateDisplays[i] != null)
				{
					m_stateDisplays[i].SetActive(i == (int)info.m_fullState);
				}
			}
		}

		// Button messages of the row.
		void OnConnectPressed()
		{
			// Button presses before the first UpdateSensorInfo do nothing.
			if (m_sensorInfo != null)
			{
				DebugHelpers.Log("Sensor management: connect {0}", m_sensorInfo.m_info.m_bluetoothUUID);
				SensorManager.Instance.ConnectSensor(m_sensorInfo.m_info.m_bluetoothUUID);
			}
		}

		void OnDisconnectPressed()
		{
			if (m_sensorInfo != null)
			{
				DebugHelpers.Log("Sensor management: disconnect {0}", m_sensorInfo.m_info.m_bluetoothUUID);
				SensorManager.Instance.DisconnectSensor(m_sensorInfo.m_info.m_bluetoothUUID);
			}
		}
	}
}
