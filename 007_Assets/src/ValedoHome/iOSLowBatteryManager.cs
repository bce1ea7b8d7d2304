using UnityEngine;

namespace ValedoHome
{
    /// Gives messages to the user when the battery is low.
    [AddComponentMenu("ValedoHome/Misc/iOSLowBatteryManager")]
    public class iOSLowBatteryManager : MonoBehaviour
    {
        /// The value at which the battery will be considered low.
        public float m_threshold = 0.15f;

        /// Requires a low battery check, @c true when there is a valid user.
        public bool RequiresLowBatteryCheck()
        {
            // Same valid-user test as SensorDependantGameObject: manager, active profile, and not
            // a trial user.
            return SaveGameManager.Instance != null
            && SaveGameManager.Instance.ActiveSaveProfile != null
            && !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;
        }

        /// Is the battery low?
        public bool HasLowBattery()
        {
            iOSBattery.BatteryState batteryState = iOSBattery.GetState();
            // Low only while unplugged and below the threshold; at 0.15 that means under 15%
            // charge, and a charging device never counts as low.
            if (batteryState == iOSBattery.BatteryState.BatteryStateUnplugged &&
                iOSBattery.GetLevel() < m_threshold)
            {
                return true;
            }

            return false;
        }
    }
}
