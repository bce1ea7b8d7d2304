// Stand-in for the game's Android plugin class com.belletro.valedohome.NativeBridge: answers as a device with the API level and Bluetooth set here.
using UnityEngine;

namespace com.belletro.valedohome
{
    public static class NativeBridge
    {
        public const string JavaClassName = "com.belletro.valedohome.NativeBridge";

        /// <summary>The device's android.os.Build.VERSION.SDK_INT.</summary>
        public static volatile int ApiLevel = 21;
        /// <summary>Whether the device has a Bluetooth adapter.</summary>
        public static volatile bool HasBluetooth = true;
        /// <summary>How often the enable-Bluetooth request was shown.</summary>
        public static int BluetoothRequests;

        public static void Register()
        {
            AndroidJavaObject.Register(JavaClassName, typeof(NativeBridge));
        }

        public static int getVersionID()
        {
            return ApiLevel;
        }

        public static bool requestBluetooth()
        {
            if (!HasBluetooth)
                return false;
            BluetoothRequests++;
            return true;
        }
    }
}
