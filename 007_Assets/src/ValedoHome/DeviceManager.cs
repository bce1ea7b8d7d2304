/*
 * Singleton component that judges whether the app runs on an unsupported device and runs the
 * configured action lists for the unsupported-device screens. Instance is set by every Awake, so
 * the last one to wake wins.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// The Device Manager singleton gives a generic interface for dealing with device capabilities
	/// and requirements.
	/// </summary>
	[AddComponentMenu("ValedoHome/Singletons/DeviceManager")]
	public class DeviceManager : MonoBehaviour
	{
		public static DeviceManager Instance { get { return ms_instance; } }

		[SerializeField]
		private List<iPhoneGeneration> m_unsupportedIPhoneGenerations = new List<iPhoneGeneration>();

		[SerializeField]
		private GameObject m_showUnsupportedDeviceWarningActionList;

		[SerializeField]
		private GameObject m_showUnsupportedDeviceContinueTrialActionList;

		private static DeviceManager ms_instance;
		
		protected virtual void Awake()
		{
			ms_instance = this;
		}

		/// <summary>
		/// Only Android is checked: an API level below 19 counts as unsupported; otherwise
		/// Bluetooth is requested through NativeBridge and the result is only logged, so every
		/// other path returns false.
		/// </summary>
		public virtual bool IsPlayedOnUnsupportedDevice()
		{
			if(Application.platform == RuntimePlatform.Android)
			{
					int apiLevel = NativeBridge.Instance.GetVersionID();
					Debug.Log("Our Android API level is: " + apiLevel);
					if(apiLevel < 19){
						return true;
					}
					
					bool hasBluetooth = NativeBridge.Instance.RequestBluetooth();

				if(!hasBluetooth){
					Debug.Log("This device doesn't support bluetooth!");
				}else{
					Debug.Log("Asked persmission to open bluetooth");
				}
                return false;
			}
			else
			{
				return false;
			}
		}

		private List<iPhoneGeneration> GetUnsupportedIPhoneGenerations()
		{
			return m_unsupportedIPhoneGenerations;
		}

		/// <summary>
		/// Both Show methods pass their serialized action list straight to
		/// ActionListManager.Execute.
		/// </summary>
		public virtual void ShowUnsupportedDeviceContinueTrial()
		{
			ActionListManager.Execute(m_showUnsupportedDeviceContinueTrialActionList, true, true);
		}

		public virtual void ShowUnsupportedDeviceWarning()
		{
			ActionListManager.Execute(m_showUnsupportedDeviceWarningActionList, true, true);
		}
	}
}
