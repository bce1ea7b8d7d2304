using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Reaches the game's Android share plugin for the device's shared storage (whose Download folder receives exported files).
	/// Elsewhere the game's data folder stands for it.
	/// </summary>
	public static class AndroidSharePlugin
	{
		private const string JavaClassName = "com.belletro.valedohome.SharePlugin";

		public static string GetStorageDirectory()
		{
			// Off Android, a Download folder is created under the data folder, so callers that
			// write to "Download" find it.
			if(Application.platform != RuntimePlatform.Android)
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, "Download"));
				return Application.persistentDataPath;
			}

			// The using block releases the Java class reference after the call.
			using(AndroidJavaClass plugin = new AndroidJavaClass(JavaClassName))
			{
				return plugin.CallStatic<string>("getStorageDirectory");
			}
		}
	}
}
