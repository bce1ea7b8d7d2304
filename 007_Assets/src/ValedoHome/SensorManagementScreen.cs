using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// Used for the main screen scrollable list that displays all active sensors.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/SensorManagement/SensorManagementScreen")]
	public class SensorManagementScreen : MonoBehaviour
	{
		public enum ScreenState
		{
			Open,
			CloseSuccess,
			CloseCancel
		}

		private const float SENSOR_NOT_FOUND_TIME_SECONDS = 1.5f;

		public NGUIScrollList m_menu;
		public UIInteractable m_closeButton;
		public GameObject m_notConnectedMessage;
		public GameObject m_connectedMessage;

		public GameObject m_displayScanning;
		public GameObject m_displayNotScanning;

		private bool m_ensureConnection;
		private bool m_managementCancelled;
		/// <summary>
		/// Keeping track of states for buttons per-sensor is quite complex, because now there are two levels of state variations.
		/// We adapt the base sensor states for buttons, in combination with new variations based on whether we
		/// are disconnecting past 0 connected sensors, or connecting past 1 connected sensors.
		/// </summary>
		public enum FullSensorState
		{
			DisconnectedEnoughConnected,
			DisconnectedNotEnoughConnected,
			Disconnecting,
			Connecting,
			Connected,
		}
		/// <summary>
		/// Pairs the manager's sensor info with the button state this screen derives for it each
		/// frame.
		/// </summary>
		public class FullSensorInfo
		{
			public SensorManager.SensorInfo m_info;
			public FullSensorState m_fullState;
		}
		/// <summary>
		/// We keep track of all available sensors.
		/// </summary>
		private List<FullSensorInfo> m_sensorInfo = new List<FullSensorInfo>();
		private int m_sensorsAvailableLastChangeFrame = -1;

		protected virtual void OnEnable()
		{
			m_managementCancelled = false;
			Global.BroadcastMessage("OnSensorManagementScreenChangeState", SensorManagementScreen.ScreenState.Open);
		}

		protected virtual void OnDisable()
		{
			// Reports CloseCancel only if SetSensorManagementCancelled was called after the last
			// OnEnable, which clears the flag.
			Global.BroadcastMessage("OnSensorManagementScreenChangeState", !m_managementCancelled ? ScreenState.CloseSuccess : ScreenState.CloseCancel);
		}

		protected virtual void LateUpdate()
		{
			this.UpdateSensorCount();

			// First, count all connected sensors (including those in an intermediate state)
			int connectedCount = 0;
			for (int i = 0; i < this.m_sensorInfo.Count; ++i)
			{
				if (this.m_sensorInfo[i].m_info.m_state != SensorManager.SensorState.Disconnected)
				{
					++connectedCount;
				}
			}

			for (int i = 0; i < this.m_sensorInfo.Count; ++i)
			{
				var full = this.m_sensorInfo[i];
				switch (full.m_info.m_state)
				{
					// First handle the cases where a connected-like state is being shown.
					case SensorManager.SensorState.Connecting: full.m_fullState = FullSensorState.Connecting; break;
					case SensorManager.SensorState.Connected: full.m_fullState = FullSensorState.Connected; break;
					case SensorManager.SensorState.Disconnecting: full.m_fullState = FullSensorState.Disconnecting; break;
					// With disconnected sensors, check if the number of connected devices is low.
					case SensorManager.SensorState.Disconnected:
						// connectedCount includes Connecting and Disconnecting sensors. For
						// example, one Connected plus one Connecting gives 2, so disconnected rows
						// get DisconnectedEnoughConnected.
						full.m_fullState = connectedCount >= 2 ? FullSensorState.DisconnectedEnoughConnected : FullSensorState.DisconnectedNotEnoughConnected;
						break;
				}
			}

			int j = 0;
			foreach (var entry in m_menu.displayEntries)
			{
				SensorManagementScreenEntry sme = entry.GetComponent<SensorManagementScreenEntry>();
				if (sme != null)
				{
					// Entry j is paired with sensor j purely by position, which relies on
					// UpdateSensorCount having sized the menu items to m_sensorInfo.Count.
					sme.UpdateSensorInfo(this.m_sensorInfo[j], this);
				}
				++j;
			}

			// If we are installing sensors and we don't have two sensors connected, do not show the close button.
			bool show = !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser ? (!this.m_ensureConnection || SensorManager.Instance.AreTwoSensorsConnected()) : true;
			if (m_closeButton != null)
			{
				m_closeButton.SetActive(show);
			}

			if (m_connectedMessage != null)
			{
				m_connectedMessage.SetActive(show);
			}
			if (m_notConnectedMessage != null)
			{
				m_notConnectedMessage.SetActive(!show);
			}

			// Activate scanning message if scanning for sensors, otherwise show not-scan message
			bool isScanning = SensorManager.Instance.IsScanningForSensors();
			if (m_displayScanning != null)
			{
				m_displayScanning.SetActive(isScanning);
			}
			if (m_displayNotScanning != null)
			{
				m_displayNotScanning.SetActive(!isScanning);
			}
		}

		private void UpdateSensorCount()
		{
			int newSensorsAvailableLastChangeFrame = SensorManager.Instance.GetSensorsAvailableLastChangeFrame();
			// The list is rebuilt only when the manager reports a newer change frame. Starting at
			// -1 means any frame stamp of 0 or more forces a rebuild on the first LateUpdate.
			if (newSensorsAvailableLastChangeFrame <= this.m_sensorsAvailableLastChangeFrame)
			{
				return;
			}

			this.m_sensorsAvailableLastChangeFrame = newSensorsAvailableLastChangeFrame;

			// add new ordered sensor indices
			SensorManager.SensorInfo[] infos = SensorManager.Instance.GetAllSensorInfo();
			List<FullSensorInfo> newSensorInfo = new List<FullSensorInfo>();
			for (int i = 0; i < infos.Length; ++i)
			{
				var info = infos[i];
				// Sensors without a UUID are never listed, so every entry compared has a non-empty
				// UUID.
				if (string.IsNullOrEmpty(info.m_bluetoothUUID))
				{
					continue;
				}

				var full = new FullSensorInfo();
				full.m_info = info;
				switch (info.m_state)
				{
					case SensorManager.SensorState.Connecting: full.m_fullState = FullSensorState.Connecting; break;
					case SensorManager.SensorState.Connected: full.m_fullState = FullSensorState.Connected; break;
					case SensorManager.SensorState.Disconnecting: full.m_fullState = FullSensorState.Disconnecting; break;
					// This state is set initially, and will be remedied in the next update frame.
					case SensorManager.SensorState.Disconnected: full.m_fullState = FullSensorState.DisconnectedEnoughConnected; break;
				}
				newSensorInfo.Add(full);
			}

			// sort
			newSensorInfo.Sort(new SensorComparer());

			this.m_sensorInfo = newSensorInfo;

			// The item strings are just indices; only their count matters. The list is replaced
			// only when the count changes, so reordering or state changes do not reset the menu.
			if( this.m_menu.items.Count != this.m_sensorInfo.Count )
			{
				List<string> newItems = new List<string>();
				for (int i = 0; i < this.m_sensorInfo.Count; ++i)
				{
					newItems.Add(i.ToString());
				}
				this.m_menu.items = newItems;
			}
		}

		private class SensorComparer : Comparer<SensorManagementScreen.FullSensorInfo>
		{
			public override int Compare(SensorManagementScreen.FullSensorInfo a, SensorManagementScreen.FullSensorInfo b)
			{
				string strA = string.Empty;
				string strB = string.Empty;

				strA = a.m_info.m_bluetoothUUID;
				strB = b.m_info.m_bluetoothUUID;

				if (a.m_info == null || string.IsNullOrEmpty(strA))
				{
					if (b.m_info == null || string.IsNullOrEmpty(strB))
					{
						return 0;
					}
					return 1;
				}

				if (b.m_info == null || string.IsNullOrEmpty(strB))
				{
					return -1;
				}

				return string.Compare(strA, strB);
			}
		}
	
		public void SetEnsureConnection(bool ensure)
		{
			m_ensureConnection = ensure;
		}

		public void SetSensorManagementCancelled()
		{
			m_managementCancelled = true;
		}
	}
}
