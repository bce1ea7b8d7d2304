// The start: what Unity does at launch. Sets the platform and the data folder, loads the first scene of the build
// ("Global Initialisation", which holds the game's global singletons), steps frames and prints the Debug log.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ValedoHome.Host
{
	using Path = System.IO.Path;

	public static class Program
	{
		/// <summary>The singletons the "Global Initialisation" scene holds, each on its own object; those not in the build are skipped.</summary>
		public static readonly string[] GlobalSingletons =
		{
			"ValedoHome.SaveGameManager", "ValedoHome.ExerciseManager", "ValedoHome.SensorManager", "ValedoHome.InputManager",
			"ValedoHome.DeviceManager", "ValedoHome.AnalyticsManager", "ValedoHome.AndroidBackButton", "AudioController", "ValedoHome.AudioManager",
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
			Action<string, string, LogType> print = (text, stack, type) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? "\n" + stack : ""));
			Debug.LogMessage += print;
			Application.persistentDataPath = Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "ValedoHome"));
			if (platform == "Android")
			{
				Application.platform = RuntimePlatform.Android;
				com.com.belletro.AndroidSensorApi.Register();
				com.belletro.valedohome.NativeBridge.Register();
				com.belletro.valedohome.EmailPlugin.Register();
				com.belletro.valedohome.SharePlugin.Register();
				com.com.belletro.SimulatedSensors.Add("00:07:80:00:00:01", 30, 90);
				com.com.belletro.SimulatedSensors.Add("00:07:80:00:00:02", 25, 85);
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
			Debug.LogMessage -= print;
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
				else if (type.Name == "InputManager")
				{
					Component input = go.AddComponent(type);
					type.GetField("m_sensorsInterface").SetValue(input, Add(go, "ValedoHome.SensorsInputInterface"));
					type.GetField("m_tiltInterface").SetValue(input, Add(go, "ValedoHome.TiltInputInterface"));
				}
				else if (type == typeof(ExerciseManager)) FillExerciseTables(go.AddComponent<ExerciseManager>());
				else if (type == typeof(AchievementManager)) FillAchievements(go.AddComponent<AchievementManager>());
				else if (type == typeof(ChallengeManager)) FillChallenges(go.AddComponent<ChallengeManager>(), root.GetComponentInChildren<ExerciseManager>(true));
				else if (type == typeof(RewardsManager)) go.AddComponent<RewardsManager>().m_rewardCategory.Add(new RewardsManager.RewardCategory { m_rewards =
				{
					new RewardsManager.Reward { m_saveID = "reward1", m_RequiredUnlocks = 1, m_description = "REWARD_1", m_unlockDescription = "REWARD_1_UNLOCKED" },
					new RewardsManager.Reward { m_saveID = "reward2", m_RequiredUnlocks = 3, m_description = "REWARD_2", m_unlockDescription = "REWARD_2_UNLOCKED" },
				} });
				else go.AddComponent(type);
			}
			root.SetActive(true);
			new GameObject("GlobalInitialisationManager").AddComponent<GlobalInitialisationManager>();
		}

		/// <summary>The ExerciseManager's tables as the scene holds them: every entry present, each mode in the group its name
		/// starts with, each group in the village its name starts with; the placeholder modes and groups disabled; the sensor
		/// movement names those of MovementRestrictionRules.xml (village, group, mode); the special games' scenes and types, the
		/// other groups (path and jumping) in "In-Game"; the path groups' sensor axes and cameras; the text keys, modes' by kind.</summary>
		static void FillExerciseTables(ExerciseManager manager)
		{
			FillSerialized(manager);
			foreach (ExerciseManager.ExerciseMode mode in Enum.GetValues(typeof(ExerciseManager.ExerciseMode)))
			{
				var entry = manager.m_exerciseModeTable[(int)mode];
				entry.exerciseMode = mode;
				foreach (ExerciseManager.ExerciseGroup group in Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)))
					if (mode.ToString().StartsWith(group.ToString()) && group.ToString().Length > (mode.ToString().StartsWith(entry.m_exerciseGroup.ToString()) ? entry.m_exerciseGroup.ToString().Length : 0))
						entry.m_exerciseGroup = group;
				entry.m_enabled = !mode.ToString().StartsWith("Future");
				entry.m_sensorMovementMode = mode.ToString();
				string name = mode.ToString(), kind = name.StartsWith("Special") ? name.Substring(7).ToUpperInvariant() : name.EndsWith("Relax1") ? "RELAX" : (name.Contains("Precision") ? "PRE" : "STA") + name[name.Length - 1];
				if (entry.m_enabled) { entry.m_title = "EXERCISEMODENAME_" + kind; entry.m_description = "EXERCISEMODEDESCRIPTION_" + kind; entry.m_tutorialInGame = "EXERCISEMODETUTORIAL_" + kind; }
				if (entry.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialSnitchGame) entry.m_gameType = ExerciseManager.GameType.Snitch;
				if (entry.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch) entry.m_gameType = ExerciseManager.GameType.Match;
				if (entry.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialTadasana) entry.m_gameType = ExerciseManager.GameType.Tadasana;
				if (entry.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat) entry.m_gameType = ExerciseManager.GameType.Jumping;
			}
			foreach (ExerciseManager.ExerciseGroup group in Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)))
			{
				var entry = manager.m_exerciseGroupTable[(int)group];
				foreach (ExerciseManager.VillageExerciseGroup village in Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)))
					if (group.ToString().StartsWith(village.ToString())) entry.m_villageGroup = village;
				entry.m_disabled = group.ToString().StartsWith("Future");
				entry.m_sensorSubMovementName = group.ToString();
				if (!entry.m_disabled) { entry.m_title = "EXERCISEGROUPNAME_" + group.ToString().ToUpperInvariant(); entry.m_tutorialDescription = "EXERCISEGROUPTUTORIAL_" + group.ToString().ToUpperInvariant(); }
				if (entry.m_villageGroup != ExerciseManager.VillageExerciseGroup.Special && !entry.m_disabled)
				{
					bool combined = group.ToString().EndsWith("Combined");
					ExerciseManager.SensorInputAxis axis = Axis(combined ? group - 2 : group);
					if (axis.m_sensorAxis != ExerciseManager.SensorAxisType.Sagittal) entry.m_sensorInputX = axis;
					else { entry.m_sensorInputY = axis; entry.m_cameraMode = ExerciseManager.CameraModeType.Side; }
					if (combined) { entry.m_sensorInputY = Axis(group - 1); entry.m_cameraMode = ExerciseManager.CameraModeType.Combined; entry.m_tutorialXGroup = group - 2; entry.m_tutorialYGroup = group - 1; }
				}
				switch (group)
				{
					case ExerciseManager.ExerciseGroup.SpecialMatch: entry.m_sceneName = "In-Game-Match"; break;
					case ExerciseManager.ExerciseGroup.SpecialSnitchGame: entry.m_sceneName = "In-Game-Snitch"; break;
					case ExerciseManager.ExerciseGroup.SpecialTadasana: entry.m_sceneName = "In-Game-Tadasana"; break;
					case ExerciseManager.ExerciseGroup.SpecialBoat: break;
					default: if (!entry.m_disabled) entry.m_sceneName = "In-Game"; break;
				}
			}
			foreach (ExerciseManager.VillageExerciseGroup village in Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)))
			{
				var entry = manager.m_villageGroupTable[(int)village];
				entry.m_sensorMovementName = village.ToString();
				entry.m_title = "VILLAGENAME_" + village.ToString().ToUpperInvariant();
				entry.m_calibrateText = new[] { "VILLAGECALIBRATE_" + village.ToString().ToUpperInvariant(), "CALIBRATE_HOLDSTILL", "CALIBRATE_DONE" };
			}
		}

		/// <summary>The sensor axis a single-movement path group steers with: the pelvis for the Pelvis groups, else the trunk;
		/// a lateral tilt on the coronal axis, a sagittal tilt, bow or cat-cow on the sagittal axis, a twist on the transverse.</summary>
		static ExerciseManager.SensorInputAxis Axis(ExerciseManager.ExerciseGroup group)
		{
			string name = group.ToString();
			return new ExerciseManager.SensorInputAxis { m_sensorType = name.StartsWith("Pelvis") ? ExerciseManager.SensorType.Pelvis : ExerciseManager.SensorType.Torso,
				m_sensorAxis = name.Contains("Lateral") ? ExerciseManager.SensorAxisType.Coronal : name.Contains("Sagittal") || name.Contains("Bow") || name.Contains("CatCow") ? ExerciseManager.SensorAxisType.Sagittal : ExerciseManager.SensorAxisType.Transverse };
		}

		/// <summary>The achievement table as the scene holds it: two categories of three chains (three unlocks in a category make
		/// the next tier available), each chain two achievements on one statistic, found by name; keys ACHIEVEMENT_{id}[_DESCRIPTION|_HOWTO].</summary>
		static void FillAchievements(AchievementManager manager)
		{
			var table = new[]
			{
				new[] { ("GAMES", "PlayCountCompletedGames", 1f, 10f), ("EXERCISES", "NoofExerciseGroupsPlayed", 1f, 5f), ("MINUTES", "TotalPlayTimeAllGames", 600f, 3600f) },
				new[] { ("SCORE", "MaxScore", 1000f, 10000f), ("COMBO", "MaxComboAnyGame", 2f, 4f), ("GEMS", "PickupsAllGames", 10f, 100f) },
			};
			for (int c = 0; c < table.Length; c++)
			{
				var category = new AchievementManager.AchievementCategory();
				SetPrivate(category, "m_name", "ACHIEVEMENTCATEGORY_" + (c + 1));
				foreach (var (id, statistic, first, second) in table[c])
				{
					var chain = new AchievementManager.AchievementChain();
					int index = manager.Statistics.FindIndex(s => s.m_name == statistic);
					for (int tier = 1; tier <= 2; tier++)
					{
						string key = "ACHIEVEMENT_" + id + tier;
						chain.Achievements.Add(new AchievementManager.Achievement { m_name = key, m_description = key + "_DESCRIPTION", m_howToGet = key + "_HOWTO",
							m_saveID = key.ToLowerInvariant(), m_tests = { new AchievementManager.Test { m_statistic = index, m_value = tier == 1 ? first : second } } });
					}
					category.Chains.Add(chain);
				}
				manager.m_achievementCategories.Add(category);
			}
		}

		/// <summary>The challenge table as the scene holds it: four kinds, each a threshold per level 1 to 5 on a session-game field
		/// that the flying game fills as it runs (identifiers kind * 5 + level - 1, keys CHALLENGE_{kind}_DESCRIPTION). Every path
		/// exercise (an enabled flying mode of an "In-Game" group) has the line challenges for its five levels, a stable mode the steady ones,
		/// a relax mode (no precision or stability mode to choose) the score ones;
		/// every path group's replay pool of a level holds that level's score and combo challenges.</summary>
		static void FillChallenges(ChallengeManager manager, ExerciseManager exercises)
		{
			var table = new[]
			{
				("LINE", "m_timeOnLineSeconds", Challenge.ChallengeExerciseMode.Precision, new[] { 30f, 45f, 60f, 75f, 90f }),
				("STEADY", "m_maximumTimeOnLineSeconds", Challenge.ChallengeExerciseMode.Stabilization, new[] { 10f, 15f, 20f, 25f, 30f }),
				("SCORE", "m_gameScore", Challenge.ChallengeExerciseMode.None, new[] { 1000f, 2000f, 3000f, 4000f, 5000f }),
				("COMBO", "m_maximumScoreMultiplier", Challenge.ChallengeExerciseMode.None, new[] { 2f, 2f, 3f, 3f, 4f }),
			};
			var references = new ChallengeReference[table.Length * 5];
			var pools = new ExerciseManager.ExerciseReplayChallenges.ReplayChallenges[5];
			for (int i = 0; i < references.Length; i++)
			{
				var (kind, variable, mode, values) = table[i / 5];
				manager.AddNewChallenge();
				Challenge challenge = manager.GetChallengeByIndex(i);
				foreach (var (field, value) in new (string, object)[] { ("m_name", kind + (i % 5 + 1)), ("m_description", "CHALLENGE_" + kind + "_DESCRIPTION"), ("m_conditionVariable", variable),
					("m_conditionValueType", Challenge.ChallengeValueType.Fixed), ("m_conditionOperator", LogicOperators.LogicOperatorType.GreaterOrEqual), ("m_fixedValue", values[i % 5]), ("m_requiredExerciseMode", mode) })
					SetPrivate(challenge, field, value);
				SetPrivate(references[i] = new ChallengeReference(), "m_identifier", challenge.Identifier);
			}
			for (int level = 0; level < 5; level++)
				SetPrivate(pools[level] = new ExerciseManager.ExerciseReplayChallenges.ReplayChallenges(), "m_replayChallenges", new[] { references[10 + level], references[15 + level] });
			foreach (ExerciseManager.ExerciseModeTableEntry mode in exercises.m_exerciseModeTable)
			{
				ExerciseManager.ExerciseGroupTableEntry group = exercises.m_exerciseGroupTable[(int)mode.m_exerciseGroup];
				if (!mode.m_enabled || mode.m_gameType != ExerciseManager.GameType.Flying || group.m_sceneName != "In-Game") continue;
				int first = mode.exerciseMode.ToString().Contains("Stable") ? 5 : mode.exerciseMode.ToString().Contains("Relax") ? 10 : 0;
				SetPrivate(mode.m_progressionChallenges, "m_progressionChallenges", references[first..(first + 5)]);
				SetPrivate(group.m_replayChallenges, "m_difficultyReplayChallenges", pools);
			}
		}

		static void SetPrivate(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>What Unity's deserialiser does for a component: no serializable class field, array or array element is left null.</summary>
		static void FillSerialized(object target)
		{
			foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
				Type t = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
				if (field.FieldType.IsArray && field.GetValue(target) == null) field.SetValue(target, Array.CreateInstance(t, 0));
				if (!t.IsClass || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t) || !t.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(t)) continue;
				object value = field.GetValue(target);
				if (value == null) field.SetValue(target, value = Activator.CreateInstance(t, true));
				if (value is Array array)
					for (int i = 0; i < array.Length; i++) { if (array.GetValue(i) == null) array.SetValue(Activator.CreateInstance(t, true), i); FillSerialized(array.GetValue(i)); }
				else FillSerialized(value);
			}
		}

		static Component Add(GameObject go, string typeName)
		{
			Type type = typeof(GlobalLoader).Assembly.GetType(typeName);
			return type == null ? null : go.AddComponent(type);
		}
	}
}
