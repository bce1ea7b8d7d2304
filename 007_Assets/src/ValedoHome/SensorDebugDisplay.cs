/*
 * Rebuilds a multi-line sensor diagnostic text every frame and writes it to the attached label. It
 * shows the connection status, the number of discovered sensors, the Bluetooth UUID and serial
 * number of the pelvis and torso sensors, and the raw and range-of-motion angles on three axes for
 * each. SetDisplayState lets a toggle show or hide the whole display.
 */
using System.Text;

using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Sensors/SensorDebugDisplay")]
	
	
	[RequireComponent(typeof(UILabel))]
	
	public class SensorDebugDisplay : MonoBehaviour
	{
		private UILabel m_label;
		
		protected virtual void Start ()
		{
			// Cached once here; Update returns early while it is null.
			m_label = base.GetComponent<UILabel>();
		}
		
		protected virtual void Update ()
		{
			// With no SensorManager the label keeps whatever text it last had.
			if (m_label == null || SensorManager.Instance == null)
			{
				return; 
			}
			
			SensorManager.SensorInfo info;
			float angle, angleRaw;
			
			StringBuilder builder = new StringBuilder();
			
			builder.Append("Status: ");
			builder.AppendLine(SensorManager.Instance.GetTrueStatus().ToString());
			
			builder.Append("Number of Sensors Discovered: ");
			builder.AppendLine(SensorManager.Instance.GetNumAvailableSensors().ToString());
			
			builder.Append("Pelvis Sensor: ");
			info = SensorManager.Instance.GetSensorInfo(ExerciseManager.SensorType.Pelvis);
			// A sensor that isn't assigned shows a dash instead of its identifiers.
			builder.AppendLine(info != null ? info.m_bluetoothUUID+" / "+info.m_serialNumber : "-");
			
			builder.Append("Torso Sensor: ");
			info = SensorManager.Instance.GetSensorInfo(ExerciseManager.SensorType.Torso);
			builder.AppendLine(info != null ? info.m_bluetoothUUID+" / "+info.m_serialNumber : "-");
		
			// Angles are read through the manager's configured axis fields, so which physical axis
			// appears under X, Y or Z is set by m_pelvisXAxis and its siblings, not by this class.
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_pelvisXAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisXAxis);
			builder.Append("Pelvis (Raw, RoM):  X[");
			// Format "00.0" pads to at least two integer digits with one decimal: 7.5 prints as
			// 07.5 and 123.4 stays 123.4.
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			builder.Append("], ");
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_pelvisYAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisYAxis);
			builder.Append("Y[");
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			builder.Append("], ");
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_pelvisZAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisZAxis);
			builder.Append("Z[");
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			builder.AppendLine("]");
			
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_torsoXAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoXAxis);
			builder.Append("Torso (Raw, RoM): X[");
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			builder.Append("], ");
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_torsoYAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoYAxis);
			builder.Append("Y[");
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			builder.Append("], ");
			angle = SensorManager.Instance.GetROMAngle(SensorManager.Instance.m_torsoZAxis);
			angleRaw = SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoZAxis);
			builder.Append("Z[");
			builder.Append(angleRaw.ToString("00.0"));
			builder.Append(",");
			builder.Append(angle.ToString("00.0"));
			// The last line has no trailing newline, so the label doesn't end with a blank line.
			builder.Append("]");
			
			m_label.text = builder.ToString();
		}
		
		public void SetDisplayState ()
		{
			// When called from a UIToggle's change event, the toggle's value sets visibility; any
			// other caller simply flips the current active state.
			bool state = UIToggle.current != null ? UIToggle.current.value : !gameObject.activeSelf;
			gameObject.SetActive(state);
		}
	}
}
