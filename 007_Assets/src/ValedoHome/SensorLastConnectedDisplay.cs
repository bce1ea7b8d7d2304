/*
 * Shows the first two last-connected sensors from saved data, one per label. Each label shows the
 * formatted sensor name, with the Bluetooth ID in parentheses when one is stored, or the localized
 * m_noSensorKey text for an empty slot. The text is rebuilt on enable, whenever SensorManager
 * raises its registered-sensors-changed event, and when the language changes.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Sensors/SensorLastConnectedDisplay")]
	
	
	
	public class SensorLastConnectedDisplay : MonoBehaviour
	{
		[LocalizationKeyAttribute]
		public string m_noSensorKey = string.Empty;
		
		public UILabel m_label1;
		
		public UILabel m_label2;

		private SensorManager sensorManager;

		private ValedoLanguage m_language = ValedoLanguage.English;
		
		private void Awake ()
		{
			this.sensorManager = SensorManager.Instance;
			// Unsubscribing first means the handler is attached at most once.
			this.sensorManager.RegisteredSensorsChangedEvent -= new SensorManager.OnRegisteredSensorsChanged(SensorsChanged);
			this.sensorManager.RegisteredSensorsChangedEvent += new SensorManager.OnRegisteredSensorsChanged(SensorsChanged);
		}
		
		private void OnDestroy ()
		{
			// Detaching stops the manager from calling into this destroyed component.
			if (this.sensorManager != null)
			{
				this.sensorManager.RegisteredSensorsChangedEvent -= new SensorManager.OnRegisteredSensorsChanged(SensorsChanged);
			}
		}
		
		protected virtual void OnEnable ()
		{
			Apply();
		}
		
		private void OnLocalize ( ValedoLanguage newLanguage )
		{
			// Rebuilds only when the language differs from the one recorded by the last Apply.
			if (m_language != newLanguage)
			{
				Apply();
			}
		}
		
		private void SensorsChanged ()
		{
			Apply();
		}
		
		private void Apply ()
		{
			m_language = Localization.CurrentLanguage;
			
			SavedSensorData.SensorData[] sensorData = SaveGameManager.Instance.SensorData.GetLastConnectedSensors();
			
			string label = string.Empty;
			if (m_label1 != null)
			{
				label = Localization.Localize(m_noSensorKey);
				// A slot counts as empty if the array is too short or its sensor ID is null or
				// empty.
				if (sensorData.Length > 0 && !string.IsNullOrEmpty(sensorData[0].m_sensorID))
				{
					label = SensorManager.FormatSensorName(sensorData[0].m_sensorID);
					if (!string.IsNullOrEmpty(sensorData[0].m_blueToothID))
					{
						label = label + " (" + sensorData[0].m_blueToothID + ")";
					}
				}
				
				m_label1.text = label;
			}
			
			if (m_label2 != null)
			{
				label = Localization.Localize(m_noSensorKey);
				if (sensorData.Length > 1 && !string.IsNullOrEmpty(sensorData[1].m_sensorID))
				{
					label = SensorManager.FormatSensorName(sensorData[1].m_sensorID);
					if (!string.IsNullOrEmpty(sensorData[1].m_blueToothID))
					{
						label = label + " (" + sensorData[1].m_blueToothID + ")";
					}
				}
				
				m_label2.text = label;
			}
		}
	}
}
