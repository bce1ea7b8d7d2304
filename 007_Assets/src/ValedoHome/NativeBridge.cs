using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// The Native Bridge singleton reaches the game's Android plugin for what Unity doesn't tell: the device's API level
	/// and the request to switch Bluetooth on.
	/// </summary>
	public class NativeBridge
	{
		/// <summary>
		/// Must match the Java class name in the game's Android plugin, because both calls below
		/// look the class up by this string.
		/// </summary>
		private const string JavaClassName = "com.belletro.valedohome.NativeBridge";

		public static NativeBridge Instance
		{
			get
			{
				if(ms_instance == null)
					ms_instance = new NativeBridge();
				return ms_instance;
			}
		}

		private static NativeBridge ms_instance;

		/// <summary>
		/// The Android API level (android.os.Build.VERSION.SDK_INT).
		/// </summary>
		public int GetVersionID()
		{
			// A new AndroidJavaClass is made for each call and disposed by the using block, so no
			// Java class reference is held between calls.
			using(AndroidJavaClass bridge = new AndroidJavaClass(JavaClassName))
			{
				return bridge.CallStatic<int>("getVersionID");
			}
		}

		/// <summary>
		/// Asks the player to switch Bluetooth on if it is off; false if the device has no Bluetooth.
		/// </summary>
		public bool RequestBluetooth()
		{
			using(AndroidJavaClass bridge = new AndroidJavaClass(JavaClassName))
			{
				return bridge.CallStatic<bool>("requestBluetooth");
			}
		}
	}
}
