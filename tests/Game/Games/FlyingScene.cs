using System;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	// The player model's Mecanim controller as the stand-in Animator can't run one: the model flies, a cutscene's bool enters
	// its state, which plays for its length and holds a little before the model flies again.
	sealed class FlyingModelController : MonoBehaviour
	{
		void Awake() { GetComponent<Animator>().Play("base.fly"); }

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			foreach (string cutscene in new[] { FlyingScene.Intro, FlyingScene.Outro })
				if (animator.GetBool(cutscene) && !animator.GetCurrentAnimatorStateInfo(0).IsName(cutscene)) animator.Play("base." + cutscene);
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			if (!state.IsName("fly") && state.normalizedTime >= 1.5f) animator.Play("base.fly");
		}
	}

	// The flying game: the "In-Game" scene (gameplay, zone and landscape managers, the player with its HUD, power-ups and
	// guide robot) and its landscape region scene (straight path chunks, gems, finish line, cameras), built as the scenes hold
	// them and loaded the way the game loads them.
	sealed class FlyingScene
	{
		public const string SceneName = "In-Game", RegionName = "Region_Meadow", Intro = "intro_generic", Outro = "outro_generic";
		public const float SecondsPerFrame = 0.04f;

		public GameplayManager m_gameplay;
		public Player m_player;
		public UILabel m_score, m_scoreCountUp, m_combo, m_pickups, m_timeLeft, m_pointsLabel, m_introDone, m_gameDone, m_powerUpName;
		public UISprite m_fuelFill, m_powerUpIcon, m_barBackground, m_bar;
		public ExerciseCameraGroup m_cameras;

		static T With<T>(string name, Transform parent = null) where T : Component { return MiniGameScene.With<T>(name, parent); }

		static T[] Fill<T>(int count, T value) { T[] array = new T[count]; for (int i = 0; i < count; i++) array[i] = value; return array; }

		// An action list that sets a label's text
		static GameObject SetsLabel(string name, Transform parent, UILabel label, string text)
		{
			NGUILabelSetText action = Object(name, parent).AddComponent<NGUILabelSetText>();
			action.m_label = label;
			action.m_text = text;
			return action.gameObject;
		}

		/// <summary>The player's profile (a named one, or the guest) wears two calibrated sensors and picks a one-minute
		/// lateral flexion game (or the given exercise); the group's camera and sensor axes are the project's, its region the test's.</summary>
		public static void Prepare(bool guest, ExerciseManager.ExerciseMode mode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1)
		{
			Frames(60, 0.05f);	// the title screen has faded in
			if (guest) SaveGameManager.Instance.SetTrialUserProfileActive();
			else SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			Assert.Equal(guest, SaveGameManager.Instance.ActiveSaveProfileIsTrialUser);

			ExerciseManager exercises = ExerciseManager.Instance;
			exercises.CurrentExerciseMode = mode;
			exercises.CurrentExerciseLengthMinutes = 1;
			ExerciseManager.ExerciseGroupTableEntry group = exercises.CurrentExerciseGroupData();
			group.m_sceneName = SceneName;
			group.m_regionName = RegionName;
			group.m_directControls = true;

			// Put on the two desktop sensors, calibrate them standing straight and save the range of motion
			SensorManager sensors = SensorManager.Instance;
			SensorManager.SensorInfo[] found = sensors.GetAllSensorInfo();
			sensors.ConnectSensor(found[0].m_bluetoothUUID);
			sensors.ConnectSensor(found[1].m_bluetoothUUID);
			MiniGameScene.FramesUntil(sensors.AreTwoSensorsConnected, "two connected sensors");
			sensors.OpenCalibrateScreen(false, false);
			sensors.PerformSensorCalibration(3);
			MiniGameScene.FramesUntil(() => sensors.AreSensorsActiveAndCalibrated(false), "calibration");
			var rom = new RangeOfMotion { m_minAngles = new SerializableVector3(-50f, -50f, -50f), m_maxAngles = new SerializableVector3(50f, 50f, 50f) };
			sensors.SaveROM(rom, rom);
			SaveGameManager.Instance.StartNewSessionGame();
		}

		public FlyingScene()
		{
			EngineHost.RegisterScene(SceneName, BuildGame);
			EngineHost.RegisterScene(RegionName, BuildRegion);
		}

		/// <summary>Loads the game as the exercise screens do, and steps frames until its intro has played.</summary>
		public void LoadAndPlayIntro()
		{
			Global.LoadLevel(ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f);
			MiniGameScene.FramesUntil(() => m_player != null && m_player.IsGameplayActive(), "the intro", SecondsPerFrame);
		}

		/// <summary>The desktop sensor input that the group's X axis reads (a trunk side bend for lateral flexion).</summary>
		public static string AxisX { get { ExerciseManager.SensorInputAxis axis = ExerciseManager.Instance.CurrentExerciseGroupData().m_sensorInputX; return "Sensor" + axis.m_sensorType + axis.m_sensorAxis; } }

		/// <summary>Moves on the group's X axis (bends the trunk sideways for lateral flexion) so that the game reads this input (-1..1).</summary>
		public static void Lean(float input)
		{
			Input.SetAxis(AxisX, 0.5f);
			float gain = InputManager.Instance.GetX(ExerciseManager.Instance.CurrentExerciseGroupData().m_sensorInputX) / 0.5f;
			Input.SetAxis(AxisX, Mathf.Clamp(input / gain, -1f, 1f));
		}

		/// <summary>The player's sideways offset from the middle of its path.</summary>
		public float Offset { get { return Vector3.Dot(m_player.transform.position - m_player.m_path.GetPoint(m_player.m_pathT), m_player.m_path.transform.right); } }

		/// <summary>Leans to follow the recorded line of the path the player is on.</summary>
		public void FollowLine()
		{
			Lean(m_player.m_path.Get2DPoint(m_player.m_path.GetClosestPoint(m_player.transform.position) + 0.01f).x / m_gameplay.m_pathXsize);
		}

		void BuildGame()
		{
			GameObject root = Object(SceneName, null, false);
			GameObject prefabs = Object("Prefabs", root.transform, false);
			With<ZoneManager>("ZoneManager", root.transform);

			m_gameplay = With<GameplayManager>("GameplayManager", root.transform);
			m_gameplay.m_pickupManager = With<PickupManager>("Pickups", root.transform);
			m_gameplay.m_pickupManager.m_pickupScale = Fill(5, 1f);
			m_gameplay.m_obstacleManager = With<PickupManager>("Obstacles", root.transform);
			m_gameplay.m_obstacleManager.m_pickupScale = Fill(5, 1f);
			m_gameplay.m_section = With<Section>("Section", root.transform);
			m_gameplay.m_pickupsPerSection = Fill(6, 5);
			m_gameplay.m_pathWidth = Fill(6, 3f);
			m_gameplay.m_pathWidthColisionX = Fill(6, 3f);
			m_gameplay.m_pathWidthColisionY = Fill(6, 3f);
			m_gameplay.m_addedYOffset = 0f;
			m_gameplay.m_completeLabel = m_timeLeft = With<UILabel>("TimeLeft", root.transform);

			With<InfiniteLandscapeManager>("InfiniteLandscapeManager", root.transform);

			// The player: its model (rig with the cutscene camera bone), HUD, power-ups and the guide robot flying ahead
			GameObject model = Object("PlayerModel", prefabs.transform);
			model.AddComponent<Animator>();
			model.AddComponent<FlyingModelController>();
			With<SkinnedMeshRenderer>("Body", model.transform).material = new Material(Shader.Find("Player"));
			Object("Player_Rig:camera", Object("Player_Rig:root", model.transform).transform).transform.localPosition = new Vector3(0f, 3f, -8f);

			m_player = Object("Player", root.transform).AddComponent<Player>();
			Set(m_player, "m_modelPrefab", model);
			Set(m_player, "m_victoryParticles", Object("VictoryParticles", root.transform, false));
			m_player.m_speed = 10f;
			m_player.m_fuelPerSecondOnPathGameplay = 10f;
			m_player.m_fuelPerSecondOffPathGampaly = -10f;
			m_player.m_pathFollower = Object("PathFollower", root.transform);
			m_player.m_scoreLabel = m_score = With<UILabel>("Score", root.transform);
			m_player.m_scoreCountUpLabel = m_scoreCountUp = With<UILabel>("ScoreCountUp", root.transform);
			m_player.m_scoreLastScoreLabel = With<UILabel>("ScoreLast", root.transform);
			m_player.m_scoreTickLabel = With<UILabel>("ScoreTick", root.transform);
			m_player.m_scoreTickLabelPos = With<UILabel>("ScoreTickPos", root.transform);
			m_player.m_scoreOneOff = With<UILabel>("ScoreOneOff", root.transform);
			m_player.m_pickupLabel = m_pickups = With<UILabel>("Pickups", root.transform);
			m_player.m_comboLabel = m_combo = With<UILabel>("Combo", root.transform);
			m_player.m_fuelFillSprite = m_fuelFill = With<UISprite>("FuelFill", root.transform);
			m_player.m_lastFuelFillSprite = With<UISprite>("LastFuelFill", root.transform);
			m_player.m_fuelComboSprite = With<UISprite>("FuelCombo", root.transform);
			m_player.m_comboColor = new[] { Color.green, Color.yellow, Color.red };
			m_player.m_movementXBackGround = m_barBackground = With<UISprite>("MovementBar", root.transform);
			m_player.m_movementXDisplay = m_bar = With<UISprite>("MovementMarker", root.transform);
			m_player.m_powerUpTimer = With<UILabel>("PowerUpTimer", root.transform);
			m_powerUpName = With<UILabel>("PowerUpName", root.transform);
			m_player.m_powerNameLabel = m_powerUpName.gameObject.AddComponent<UILocalize>();
			m_player.m_introCutsceneFinishedActions = SetsLabel("IntroFinished", root.transform, m_introDone = With<UILabel>("Go", root.transform), "GO");
			m_player.m_gameCompleteActionListObject = SetsLabel("GameComplete", root.transform, m_gameDone = With<UILabel>("Done", root.transform), "DONE");

			// Power-ups: each runs as an action list once picked, the icon roulette starts the sequence
			GameObject powerUps = Object("PowerUps", root.transform);
			foreach (Type type in new[] { typeof(PowerUpShield), typeof(PowerUpExplodeBombs), typeof(PowerUpPoints) })
			{
				GameObject go = Object(type.Name, powerUps.transform);
				PowerUpBase powerUp = (PowerUpBase)go.AddComponent(type);
				powerUp.m_name = "POWERUP_" + type.Name.Substring(7).ToUpperInvariant();
				powerUp.m_image = "icon_" + type.Name;
				go.AddComponent<TriggerPowerUp>();
			}
			powerUps.GetComponentInChildren<PowerUpPoints>(true).m_label = m_pointsLabel = With<UILabel>("PointsLabel", root.transform);
			m_player.m_powerUpSetDefault = m_player.m_powerUpSetSpecial = powerUps;
			ShowRandomPowerUpIcon roulette = Object("StartPowerUpSequence", root.transform).AddComponent<ShowRandomPowerUpIcon>();
			roulette.m_image = m_powerUpIcon = With<UISprite>("PowerUpIcon", root.transform);
			Set(m_player, "m_startPowerUpSequence", roulette.gameObject);

			BranchMarkerManager branches = With<BranchMarkerManager>("BranchMarkers", root.transform);
			foreach (string marker in new[] { "m_regularBranchmarker", "m_twistBranchMarker" })
			{
				BranchMarker branchMarker = With<BranchMarker>(marker, branches.transform);
				foreach (string side in new[] { "m_leftMarker", "m_rightMarker" })
					Set(branchMarker, side, Object(side, branchMarker.transform));
				foreach (string side in new[] { "m_leftMarkerDifficulty", "m_rightMarkerDifficulty" })
					Set(branchMarker, side, new[] { Object("1", branchMarker.transform), Object("2", branchMarker.transform), Object("3", branchMarker.transform), Object("4", branchMarker.transform) });
				Set(branches, marker, branchMarker);
			}
			m_player.m_branchMarkerManager = branches;
			GuideRobot robot = With<GuideRobot>("GuideRobot", root.transform);
			robot.m_distAhead = 20f;
			m_player.m_animatedSnitch = robot;
			root.SetActive(true);
		}

		void BuildRegion()
		{
			GameObject root = Object(RegionName, null, false);
			GameObject prefabs = Object("Prefabs", root.transform, false);
			InfiniteLandscapeRegion region = root.AddComponent<InfiniteLandscapeRegion>();

			// A straight chunk: its path from the entrance to the exit, where the next chunk attaches
			GameObject chunk = Object("Chunk_Straight", root.transform, false);
			InfiniteLandscapeChunk chunkScript = chunk.AddComponent<InfiniteLandscapeChunk>();
			Set(chunkScript, "m_allowGameplay", true);
			GameObject end = Object("End", chunk.transform);
			end.transform.localPosition = new Vector3(0f, 0f, ValedoHome.Path.DefaultPathLength);
			Object("Path", chunk.transform).AddComponent<PathEndNode>().m_endNode = end;
			InfiniteLandscapeChunkBranch exit = With<InfiniteLandscapeChunkBranch>("Exit", chunk.transform);
			exit.transform.localPosition = end.transform.localPosition;
			chunkScript.m_branches = new[] { exit, null };

			InfiniteLandscapeZone zone = With<InfiniteLandscapeZone>("Zone", root.transform);
			zone.m_chunkData.Add(new InfiniteLandscapeZone.ZoneRow { m_specificChunk = chunkScript });
			Set(region, "m_firstZone", zone);

			var gem = new PickupManager.PickupInfo { m_pickup = Object("Gem", prefabs.transform).transform };
			Set(region, "m_pickupInfo", Fill(6, gem));
			Set(region, "m_twistPickupInfo", Fill(6, gem));
			Set(region, "m_twistFuelHoopInfo", Fill(6, gem));
			Set(region, "m_powerupPickupInfo", new PickupManager.PickupInfo { m_pickup = Object("PowerGem", prefabs.transform).transform, m_isPowerup = true });
			Set(region, "m_obstacleInfo", new PickupManager.PickupInfo { m_pickup = Object("Bomb", prefabs.transform).transform });
			Set(region, "m_finishLineObject", Object("FinishLine", prefabs.transform).transform);

			m_cameras = With<ExerciseCameraGroup>("Cameras", root.transform);
			Camera[] cameras = new Camera[3];
			for (int i = 0; i < cameras.Length; i++)
			{
				cameras[i] = With<Camera>(((ExerciseManager.CameraModeType)i).ToString(), m_cameras.transform);
				cameras[i].gameObject.tag = "MainCamera";
			}
			Set(m_cameras, "m_cameras", cameras);
			Set(region, "m_regionCameraGroup", m_cameras);
			root.SetActive(true);
		}
	}
}
