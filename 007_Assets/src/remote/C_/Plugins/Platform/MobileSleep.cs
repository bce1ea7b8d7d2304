using UnityEngine;

namespace ValedoHome
{
    /// Lets the device's screen dim and lock as usual, or keeps it awake (during play, when the player only moves).
    public static class MobileSleep
    {
        public static void SetAllowSleep(bool allow)
        {
            Screen.sleepTimeout = allow ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
        }
    }
}
