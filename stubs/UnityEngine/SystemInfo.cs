// Part of the stand-in for the Unity engine: UnityEngine.SystemInfo, describing the machine the host runs on.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>
		/// Unlike Unity, where these are read-only, each property here can be assigned, and the
		/// memory sizes are fixed numbers rather than measured.
		/// </summary>
		public static string deviceModel { get; set; } = "PC";
		public static string deviceName { get; set; } = Environment.MachineName;
		public static string deviceUniqueIdentifier { get; set; } = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToString("N");
		public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
		/// <summary>
		/// Unity reads the machine's real memory, while this stub always starts at 4096 unless a
		/// value is assigned.
		/// </summary>
		public static int systemMemorySize { get; set; } = 4096;
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static string graphicsDeviceName { get; set; } = "Null Device";
		public static string graphicsDeviceVersion { get; set; } = "NULL 1.0 [1.0]";
		public static int graphicsMemorySize { get; set; } = 512;
		public static bool supportsRenderTextures { get; set; } = true;
		public static bool supportsImageEffects { get; set; } = true;
	}
}
