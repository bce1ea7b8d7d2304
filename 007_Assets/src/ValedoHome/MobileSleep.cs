using UnityEngine;

namespace ValedoHome
{
// Lets the device's screen sleep, or keeps it awake (during gameplay).
public static class MobileSleep
{
	public static void SetAllowSleep(bool allow)
	{
		// SystemSetting hands control back to the device's own timeout; NeverSleep keeps the
		// screen on.
		Screen.sleepTimeout = allow ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
	}
}
}
