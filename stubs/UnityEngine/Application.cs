// Part of the stand-in for the Unity engine: UnityEngine.Application, with the platform and paths set by the host.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_logCallback;
		static string s_persistentDataPath;
		internal static bool s_quitPending;

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		/// <summary>
		/// Settable here, while Unity's platform is read-only; the default maps the host OS to a
		/// desktop player only.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = DesktopPlatform();
		public static bool isEditor { get; set; }
		/// <summary>
		/// Fixed at true here even when isEditor is set, whereas Unity gives false in the editor
		/// outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
		public static string temporaryCachePath { get; set; } = Path.GetTempPath().TrimEnd('/', '\\');
		public static string persistentDataPath
		{
			get
			{
				// The same LocalApplicationData-based path is built on every OS and the folder is
				// created on every read, whereas Unity picks the folder per platform.
				if (s_persistentDataPath == null) s_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", companyName, productName);
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}
		/// <summary>
		/// Settable here; in Unity companyName, productName and version are read-only.
		/// </summary>
		public static string companyName { get; set; } = "Hocoma";
		public static string productName { get; set; } = "Valedo Home";
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; } = "";
		public static bool isLoadingLevel { get; private set; }

		static RuntimePlatform DesktopPlatform()
		{
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.Win32NT: return RuntimePlatform.WindowsPlayer;
				case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
				default: return RuntimePlatform.LinuxPlayer;
			}
		}

		public static void LoadLevel(string name) { EngineHost.QueueLoad(name, false); }
		public static void LoadLevel(int index) { LoadLevel(LevelName(index)); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.QueueLoad(levelName, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(LevelName(index)); }
		public static void LoadLevelAdditive(string name) { EngineHost.QueueLoad(name, true); }
		public static void LoadLevelAdditive(int index) { LoadLevelAdditive(LevelName(index)); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return EngineHost.QueueLoad(levelName, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return LoadLevelAdditiveAsync(LevelName(index)); }
		static string LevelName(int index)
		{
			string name = EngineHost.SceneName(index);
			if (name == null) throw new ArgumentException("Level " + index + " is not registered with EngineHost.RegisterScene.");
			return name;
		}
		internal static void SetLoadedLevel(int index, string name) { loadedLevel = index; loadedLevelName = name; }

		/// <summary>
		/// Only logs the address, whereas Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			s_quitPending = true;
			if (!EngineHost.InFrame) EngineHost.ApplicationQuit();
		}

		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_logCallback = handler; }

		internal static void NotifyLog(string condition, string stackTrace, LogType type)
		{
			var cb = s_logCallback;
			if (cb != null) cb(condition, stackTrace, type);
			var ev = logMessageReceived;
			if (ev != null) ev(condition, stackTrace, type);
			ev = logMessageReceivedThreaded;
			if (ev != null) ev(condition, stackTrace, type);
		}

		internal static void ResetState()
		{
			s_quitPending = false;
			s_logCallback = null;
			logMessageReceived = null;
			logMessageReceivedThreaded = null;
			loadedLevel = 0;
			loadedLevelName = "";
			targetFrameRate = -1;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, MetroPlayerX86 = 18,
		WSAPlayerX86 = 18, MetroPlayerX64 = 19, WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20, TizenPlayer = 23, PSP2 = 24, PS4 = 25, XboxOne = 27
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10,
		Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18, Icelandic = 19,
		Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
		Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
		Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}
}
