/*
 * Each frame, asks the sensor manager's interface for the connected sensors and writes their
 * identifiers into the serialized labels in order, blanking every label past the last sensor.
 */
using UnityEngine;

namespace ValedoHome
{
public class ConnectedSensorsDebug : MonoBehaviour
{
	[SerializeField]
	private UILabel[] m_labels;
	
	private SensorManager m_sensorManager;
	private SensorManagerInterfaceNew m_interface;
	private Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor[] m_connectedSensors;
	
	
	private void Start()
	{
		m_sensorManager = SensorManager.Instance;
		m_interface = (m_sensorManager.GetInterface() as SensorManagerInterfaceNew);
	}

	
	private void Update()
	{	
		UpdateLabels();
	}
	
	
	private void UpdateLabels()
	{
		m_connectedSensors = m_interface.RefreshConnectedSensors();
		
		// With three labels and one sensor, label 0 gets that sensor's identifier and labels 1 and
		// 2 are set empty.
		for (int i=0; i<m_labels.Length; ++i)
		{
			// Fill empty labels with empty string.
			if (i >= m_connectedSensors.Length)
			{
				m_labels[i].text = string.Empty;
				continue;
			}
			// Just set text to connected sensors.
			m_labels[i].text = m_connectedSensors[i].Identifier;
		}
	}
	
}
}
