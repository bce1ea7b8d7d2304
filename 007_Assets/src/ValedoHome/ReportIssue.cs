/*
 * Builds and sends an issue-report email through EmailManager. Device, graphics, memory,
 * game-version and sensor-API strings are captured once in Awake, and EmailIssue adds up to two
 * last-connected sensors and passes everything to a localized body template. CanEmailIssue lets
 * callers check whether sending is possible first.
 */
using UnityEngine;
using Email;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Misc/ReportIssue")]
	[RequireComponent(typeof(UIInteractable))]
	public class ReportIssue : MonoBehaviour 
	{
		string m_sensorAPIVersion;
		string m_gameVersion;
		string m_platformInfo;
		string m_graphicsInfo;
		string m_memoryInfo;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected virtual void Awake()
		{
			m_sensorAPIVersion = SensorManager.Instance.VersionDictionaryAsString;
			m_gameVersion = Global.ReplaceCommandStrings( Localization.Localize("VERSION_NUMBER") );
			m_platformInfo = SystemInfo.deviceModel + " (" + SystemInfo.operatingSystem + ")";
			m_graphicsInfo = SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceVersion + ")";
			// Both values are in megabytes, as SystemInfo reports them.
			m_memoryInfo = SystemInfo.systemMemorySize + "MB / " + SystemInfo.graphicsMemorySize + "MB";
		}

		/// <summary>
		/// Determines whether this instance can email issue.
		/// </summary>
		/// <returns><c>true</c> if this instance can email issue; otherwise, <c>false</c>.</returns>
		public bool CanEmailIssue()
		{
			return EmailManager.Instance.CanSendEmail();
		}

		/// <summary>
		/// Emails the issue.
		/// </summary>
		public void EmailIssue()
		{


			SavedSensorData.SensorData[] lastConnectedSensors = SaveGameManager.Instance.SensorData.GetLastConnectedSensors();

			// A dash stands for a missing sensor, so the template always gets seven arguments.
			string connectedSensor1Info = "-";
			string connectedSensor2Info = "-";

			// The length check covers arrays shorter than two, and a slot with an empty sensor ID
			// counts as missing. The Bluetooth ID is appended in parentheses only when present.
			if( lastConnectedSensors.Length > 0 && string.IsNullOrEmpty( lastConnectedSensors[0].m_sensorID ) == false )
			{
				connectedSensor1Info = SensorManager.FormatSensorName( lastConnectedSensors[0].m_sensorID );
				if( string.IsNullOrEmpty( lastConnectedSensors[0].m_blueToothID ) == false )
				{
					connectedSensor1Info = connectedSensor1Info + " (" + lastConnectedSensors[0].m_blueToothID + ")";
				}
			}

			if( lastConnectedSensors.Length > 1 && string.IsNullOrEmpty( lastConnectedSensors[1].m_sensorID ) == false )
			{
				connectedSensor2Info = SensorManager.FormatSensorName( lastConnectedSensors[1].m_sensorID );
				if( string.IsNullOrEmpty( lastConnectedSensors[1].m_blueToothID ) == false )
				{
					connectedSensor2Info = connectedSensor2Info + " (" + lastConnectedSensors[1].m_blueToothID + ")";
				}
			}

			// Arguments are passed in this order: platform, graphics, memory, game version, sensor
			// API, then the two sensors, so the template's placeholders must follow it.
			string strBody =  Localization.Localize( "REPORTISSUE_BODY", m_platformInfo, m_graphicsInfo, m_memoryInfo, m_gameVersion, m_sensorAPIVersion, connectedSensor1Info, connectedSensor2Info );

			string recipient = Localization.Localize( "REPORTISSUE_RECIPIENT" );
			string subject = Localization.Localize( "REPORTISSUE_SUBJECT" );

			EmailManager.Instance.SendNoData( recipient, subject, strBody );
		}
	}
}
