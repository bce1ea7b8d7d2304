/*
 * Asks the DeviceManager singleton to show the unsupported-device continue-trial message;
 * returning zero marks the action as finished at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/DisplayUnsupportedDeviceContinueTrialMessage")]
	public class DisplayUnsupportedDeviceContinueTrialMessage : BaseAction
	{
        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            DeviceManager.Instance.ShowUnsupportedDeviceContinueTrial();
			return 0f;
		}
	}
}
