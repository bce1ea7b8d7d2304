/*
 * Asks DeviceManager whether the game runs on an unsupported device and starts the invalid-device
 * or valid-device action list accordingly. The started list's handle is added to the dependants.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Executes a different actionlist depending on whether the device is supported.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/ExecuteInvalidDeviceIfElseActionList")]
	public class ExecuteInvalidDeviceIfElseActionList : BaseAction
	{
		//Fields
		public GameObject m_actionListInvalidDevice = null;
		public GameObject m_actionListValidDevice = null;
		
		public bool m_forceRealTime = false;
		public bool m_immediate = false;
		public bool m_realTime = true;
		
		#region BaseAction

		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			bool invalidPlatform = DeviceManager.Instance.IsPlayedOnUnsupportedDevice();

			GameObject actionlist = invalidPlatform ? m_actionListInvalidDevice : m_actionListValidDevice;
			// Immediate when either the caller or m_immediate requests it. Real time uses
			// m_realTime only if m_forceRealTime is set, otherwise the caller's value.
			ulong handle = ActionListManager.Execute(actionlist, immediate || m_immediate, m_forceRealTime ? m_realTime : realTime);
			dependantActionHandles.Add(handle);
			
			return 0.0f;
		}
		#endregion BaseAction
	}
}
