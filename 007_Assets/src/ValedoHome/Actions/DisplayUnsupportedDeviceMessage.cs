/*
 * Tells the DeviceManager singleton to show its unsupported-device warning and reports zero
 * duration, so the action completes in the same step.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/DisplayUnsupportedDeviceMessage")]
	public class DisplayUnsupportedDeviceMessage : BaseAction
	{
        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            DeviceManager.Instance.ShowUnsupportedDeviceWarning();
			return 0f;
		}
	}
}
