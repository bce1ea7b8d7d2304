// Stand-in for the game's Android plugin class com.belletro.valedohome.SharePlugin: answers with the device's shared storage, a folder holding a Download folder.
using System.IO;
using UnityEngine;

namespace com.belletro.valedohome
{
    public static class SharePlugin
    {
        public const string JavaClassName = "com.belletro.valedohome.SharePlugin";

        /// <summary>The device's external storage; by default "sdcard" under the data folder.</summary>
        public static string StorageDirectory;

        public static void Register()
        {
            AndroidJavaObject.Register(JavaClassName, typeof(SharePlugin));
        }

        public static string getStorageDirectory()
        {
            string storage = StorageDirectory ?? Path.Combine(Application.persistentDataPath, "sdcard");
            Directory.CreateDirectory(Path.Combine(storage, "Download"));
            return storage;
        }
    }
}
