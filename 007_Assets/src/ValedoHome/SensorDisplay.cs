/*
 * Drives the connection indicators for the pelvis and torso sensors. Update reads both sensors
 * from SensorManager each frame and classifies each one as Invalid, LowBattery or Connected. When
 * a sensor's state changes, SetState cancels the action list running for that sensor and starts
 * the one configured for the new state. Each sensor's CurrentSensorState also remembers the last
 * battery level, so the battery fill is rewritten only when the level changes.
 */
using System;

using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Generic/Sensors/SensorDisplay")]
	
	
	public class SensorDisplay : MonoBehaviour
	{
		public GameObject m_badEnvironmentDisplay;
		
		public GameObject m_unsupportedDeviceDisplay;
		
		public SensorDisplay.PerSensorInfo m_pelvisInfo = new SensorDisplay.PerSensorInfo();
		
		public SensorDisplay.PerSensorInfo m_torsoInfo = new SensorDisplay.PerSensorInfo();
		
		/// <summary>
		/// Battery percentage at or below which a sensor counts as low: with 20, a level of 20
		/// shows LowBattery and 21 shows Connected.
		/// </summary>
		[RangeAttribute(0, 100)]
		public int m_lowBatteryLevel = 20;
		
		private SensorDisplay.CurrentSensorState m_lastPelvisState = new SensorDisplay.CurrentSensorState();
		
		private SensorDisplay.CurrentSensorState m_lastTorsoState = new SensorDisplay.CurrentSensorState();
		
		private UISprite signalStrengthSprite;
		
		/// <summary>
		/// Indexed directly by the sensor's m_signalStrengthFrame, so the usable frames are 0 to 4.
		/// </summary>
		public static readonly string[] SensorStrengthImages = new string[]
		{
			"t_ui_iconSignal_01@2x",
			"t_ui_iconSignal_02@2x",
			"t_ui_iconSignal_03@2x",
			"t_ui_iconSignal_04@2x",
			"t_ui_iconSignal_05@2x"
		};
		
		/// <summary>
		/// Serializable so the inspector can set the three state action lists and the two sprites
		/// for each sensor.
		/// </summary>
		[Serializable]
		
		public class PerSensorInfo
		{
			public GameObject m_actionListInvalid;
			
			public GameObject m_actionListLowBattery;
			
			public GameObject m_actionListConnected;
			
			public UISprite m_batteryLevelSprite;
			
			public UISprite m_signalStrengthSprite;
		}

		private enum SensorState
		{
			Invalid,
			LowBattery,
			Connected
		}
		
		private class CurrentSensorState
		{
			/// <summary>
			/// Handle of the action list now playing for this sensor, cancelled before the next one
			/// starts.
			/// </summary>
			public ulong m_runningActionListHandle;
			
			public SensorDisplay.SensorState m_currentState;
			
			/// <summary>
			/// Starts at -1, so the first update with any non-negative level writes the battery
			/// fill.
			/// </summary>
			public int m_lastBatteryLevel = -1;
		}
		
		protected virtual void Start ()
		{
			// A new CurrentSensorState already reads Invalid by default, so force is needed to
			// actually start the Invalid action lists.
			SetState(ref m_lastPelvisState, m_pelvisInfo, SensorState.Invalid, true);
			SetState(ref m_lastTorsoState, m_torsoInfo, SensorState.Invalid, true);
			
			m_unsupportedDeviceDisplay.SetActive(DeviceManager.Instance.IsPlayedOnUnsupportedDevice());
		}
		
		protected virtual void OnDisable ()
		{
			// Without force, lists are replaced only for sensors that weren't already Invalid.
			SetState(ref m_lastPelvisState, m_pelvisInfo, SensorState.Invalid, false);
			SetState(ref m_lastTorsoState, m_torsoInfo, SensorState.Invalid, false);
		}
		
		protected virtual void Update ()
		{
			SensorManager.SensorInfo pelvisInfo = SensorManager.Instance != null ? SensorManager.Instance.GetSensorInfo(ExerciseManager.SensorType.Pelvis) : null;
			SensorManager.SensorInfo torsoInfo = SensorManager.Instance != null ? SensorManager.Instance.GetSensorInfo(ExerciseManager.SensorType.Torso) : null;
			
			if (pelvisInfo != null)
			{
				UpdateSensorState(ref m_lastPelvisState, m_pelvisInfo, pelvisInfo);
			}
			else
			{
				SetState(ref m_lastPelvisState, m_pelvisInfo, SensorState.Invalid, false);
			}
			
			if (torsoInfo != null)
			{
				UpdateSensorState(ref m_lastTorsoState, m_torsoInfo, torsoInfo);
			}
			else
			{
				SetState(ref m_lastTorsoState, m_torsoInfo, SensorState.Invalid, false);
			}
			
			// Hidden every frame; nothing in this class ever shows it.
			if (m_badEnvironmentDisplay != null)
			{
				m_badEnvironmentDisplay.SetActive(false);
			}
		}
		
		private void SetState (ref SensorDisplay.CurrentSensorState runningState, SensorDisplay.PerSensorInfo perSensorData, SensorDisplay.SensorState newState, bool force)
		{
			// Returning on an unchanged state keeps the current action list running instead of
			// restarting it every frame.
			if (!force && newState == runningState.m_currentState)
			{
				return;
			}
			
			ActionListManager.Cancel(runningState.m_runningActionListHandle);
			
			GameObject actionList = null;
			
			switch (newState)
			{
			case SensorState.Invalid:
				actionList = perSensorData.m_actionListInvalid;
				break;
				
			case SensorState.LowBattery:
				actionList = perSensorData.m_actionListLowBattery;
				break;
				
			case SensorState.Connected:
				actionList = perSensorData.m_actionListConnected;
				break;
			}
			
			// The handle is kept so the next state change can cancel this list.
			runningState.m_runningActionListHandle = ActionListManager.Execute(actionList, false, true);
			runningState.m_currentState = newState;
		}
		
		private void UpdateSensorState (ref SensorDisplay.CurrentSensorState runningState, SensorDisplay.PerSensorInfo perSensorData, SensorManager.SensorInfo sensorInfo)
		{
			SensorState sensorState = SensorState.Invalid;
			int batteryLevel = 0;
			
			if (sensorInfo != null)
			{
				batteryLevel = sensorInfo.m_batteryLevel;
				sensorState = batteryLevel <= m_lowBatteryLevel ? SensorState.LowBattery : SensorState.Connected;
			}
			
			SetState(ref runningState, perSensorData, sensorState, false);
			
			if (batteryLevel != runningState.m_lastBatteryLevel)
			{
				// Update battery sprite
				if (perSensorData.m_batteryLevelSprite != null)
				{
					// fillAmount runs from 0 to 1, so a level of 45 gives 0.45.
					perSensorData.m_batteryLevelSprite.fillAmount = batteryLevel * 0.01f;
				}
				runningState.m_lastBatteryLevel = batteryLevel;
			}
			
			// Update signal strength
			if (perSensorData.m_signalStrengthSprite != null)
			{
				int signalStrength = sensorInfo == null ? 0 : sensorInfo.m_signalStrengthFrame;
				perSensorData.m_signalStrengthSprite.spriteName = SensorStrengthImages[signalStrength];
			}
		}
	}
}
