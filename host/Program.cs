// The start: what Unity does at launch. Sets the platform and the data folder, loads the first scene of the build
// ("Global Initialisation", which holds the game's global singletons), steps frames and prints the Debug log.
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ValedoHome.Host
{
	public static class Program
	{
		/// <summary>The singletons the "Global Initialisation" scene holds, each on its own object; those not in the build are skipped.</summary>
		public static readonly string[] GlobalSingletons =
		{
			"ValedoHome.SaveGameManager", "ValedoHome.ExerciseManager", "ValedoHome.SensorManager", "ValedoHome.InputManager",
			"ValedoHome.DeviceManager", "ValedoHome.AnalyticsManager", "ValedoHome.AndroidBackButton", "ValedoHome.AudioManager",
			"ValedoHome.MusicManager", "ValedoHome.AchievementManager", "ValedoHome.RewardsManager", "ValedoHome.ChallengeManager",
			"ValedoHome.StretchManager", "ValedoHome.PushNotificationRegister", "ValedoHome.ScreenFade", "ValedoHome.ScreenLogger",
		};

		[DllImport("__Internal")] static extern void sim_addSensor(string uuid, int rssi, int battery);

		public static int Main(string[] args)
		{
			int frames = 600;
			string platform = null, data = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--frames": frames = int.Parse(args[i + 1]); break;
					case "--platform": platform = args[i + 1]; break;
					case "--data": data = args[i + 1]; break;
					default: Console.Error.WriteLine("usage: host [--frames N] [--platform Android|iPhone] [--data DIR]"); return 2;
				}
			}
			Debug.LogMessage += (text, stack, type) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.persistentDataPath = Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "ValedoHome"));
			if (platform == "Android")
			{
				Application.platform = RuntimePlatform.Android;
				com.com.belletro.AndroidSensorApi.Register();
				com.belletro.valedohome.NativeBridge.Register();
				com.belletro.valedohome.EmailPlugin.Register();
				com.com.belletro.SimulatedSensors.Add("00:07:80:00:00:01", -50, 90);
				com.com.belletro.SimulatedSensors.Add("00:07:80:00:00:02", -55, 85);
			}
			else if (platform == "iPhone")
			{
				Application.platform = RuntimePlatform.IPhonePlayer;
				sim_addSensor("iOS-SENSOR-1", -50, 90);
				sim_addSensor("iOS-SENSOR-2", -55, 85);
			}
			else if (platform != null)
			{
				Console.Error.WriteLine("unknown platform " + platform);
				return 2;
			}
			Boot();
			EngineHost.Run(frames, 1f / 60f);
			EngineHost.ApplicationQuit();
			return 0;
		}

		/// <summary>Registers the scene loaders and loads the first scene, as the player does when it starts.</summary>
		public static void Boot()
		{
			EngineHost.RegisterScene("Global Initialisation", LoadGlobalInitialisation);
			EngineHost.RegisterScene("PressStart", () => new GameObject("GlobalLoader").AddComponent<GlobalLoader>());
			Application.LoadLevel("Global Initialisation");
		}

		static void LoadGlobalInitialisation()
		{
			var root = new GameObject("Globals");
			UnityEngine.Object.DontDestroyOnLoad(root);
			root.SetActive(false);
			foreach (string name in GlobalSingletons)
			{
				Type type = typeof(GlobalLoader).Assembly.GetType(name);
				if (type == null) { Debug.LogWarning("Global Initialisation: " + name + " is not in the build"); continue; }
				var go = new GameObject(type.Name);
				go.transform.parent = root.transform;
				if (type == typeof(ScreenFade)) go.AddComponent<UIPanel>().alpha = 0f;
				if (type == typeof(AnalyticsManager)) go.AddComponent<AnalyticsManager>().m_googleAnalytics = go.AddComponent<GoogleAnalyticsV3>();
				else if (type == typeof(InputManager))
				{
					var input = go.AddComponent<InputManager>();
					input.m_sensorsInterface = go.AddComponent<SensorsInputInterface>();
					input.m_tiltInterface = go.AddComponent<TiltInputInterface>();
				}
				else go.AddComponent(type);
			}
			root.SetActive(true);
			new GameObject("GlobalInitialisationManager").AddComponent<GlobalInitialisationManager>();
		}
	}
}
