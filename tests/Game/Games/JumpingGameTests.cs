using System;
using System.Diagnostics;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Games.MiniGameScene;

namespace Valedo.Tests.Game.Games
{
	[Collection("EngineHost")]
	public class JumpingGameTests
	{
		const string First = "D4:CA:6E:00:03:01", Second = "D4:CA:6E:00:03:02";

		[Fact]
		public void OnAPhoneASquatOfThePelvisSensorIsAJumpDownThenUpOnceTheGameIsPlaying()
		{
			AndroidSensorApi.Register();
			// Sensors left over from another test would break the check below for exactly two
			// discovered sensors.
			SimulatedSensors.Clear();
			SimulatedSensors.Add(First, 30, 80);
			SimulatedSensors.Add(Second, 25, 70);
			using (var scene = new StartScene())
			{
				try
				{
					scene.Boot(RuntimePlatform.Android);
					SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
					SensorManager sensors = SensorManager.Instance;
					Sensors.SensorScene.FramesUntil(() => sensors.GetAllSensorInfo().Length == 2, "discovery");
					sensors.ConnectSensor(First);
					sensors.ConnectSensor(Second);
					Sensors.SensorScene.FramesUntil(() => sensors.GetTrueStatus() == SensorManager.Status.NotCalibrated, "two connected sensors");
					// The manager assigns the torso and pelvis roles on connecting; the test reads
					// back which address got which.
					string torso = sensors.GetSensorInfo(ExerciseManager.SensorType.Torso).m_bluetoothUUID;
					string pelvis = sensors.GetSensorInfo(ExerciseManager.SensorType.Pelvis).m_bluetoothUUID;
					// Calibrate: stand straight a moment, then bend forward (the library gives up on a late bend; so does the player, and tries again)
					sensors.OpenCalibrateScreen(false, false);
					// At most five calibration attempts, each bend held for up to 10 s.
					for (int attempt = 0; !sensors.AreSensorsActiveAndCalibrated(true); attempt++)
					{
						Assert.True(attempt < 5, "calibration");
						SimulatedSensors.SetOrientation(torso, 1f, 0f, 0f, 0f);
						sensors.PerformSensorCalibration(0);
						Stopwatch still = Stopwatch.StartNew();
						// The stand-still time is measured on the wall clock with a Stopwatch, not
						// in engine steps; the short sleep lets real time pass between steps.
						while (still.ElapsedMilliseconds < 300) { EngineHost.Step(0.02f); System.Threading.Thread.Sleep(5); }
						// Cos and sin of π/6 (about 0.866 and 0.5) keep the orientation at unit
						// length.
						SimulatedSensors.SetOrientation(torso, Mathf.Cos(Mathf.PI / 6f), 0f, Mathf.Sin(Mathf.PI / 6f), 0f);
						Stopwatch bent = Stopwatch.StartNew();
						while (!sensors.AreSensorsActiveAndCalibrated(true) && bent.Elapsed < TimeSpan.FromSeconds(10)) { EngineHost.Step(0.02f); System.Threading.Thread.Sleep(5); }
					}
					// Back upright, so later frames do not read as a bend.
					SimulatedSensors.SetOrientation(torso, 1f, 0f, 0f, 0f);

					// Sinking before the game plays is no jump
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, -1.5f);
					Frames(30);
					Assert.False(InputManager.Instance.GetJumpDetected(false));
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 0f);

					// The mini-squat game starts and plays: going down, then coming up, each reads as a jump once
					// (the exercise tables name the movement as the sensor library's rules do)
					ExerciseManager exercises = ExerciseManager.Instance;
					exercises.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialMiniSquatStable1;
					exercises.CurrentVillageGroupData().m_sensorMovementName = "Special";
					exercises.CurrentExerciseGroupData().m_sensorSubMovementName = "SpecialMiniSquat";
					exercises.CurrentExerciseModeData().m_sensorMovementMode = "SpecialMiniSquatStable1";
					sensors.StartGame(exercises.CurrentExerciseMode, 1);
					// Only once gameplay is active is sinking judged, as the check before the game
					// started shows.
					sensors.SetGameGameplayActive(true);
					Frames(10);
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, -1.5f);
					Sensors.SensorScene.FramesUntil(() => InputManager.Instance.GetJumpDetected(false), "the squat down");
					// The argument selects the direction: false asks for the down movement, true
					// for the up one, so a down movement must not read as up.
					Assert.False(InputManager.Instance.GetJumpDetected(true));
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 0f);
					// The down detection must clear first, so the up movement counts as a new,
					// separate jump.
					Sensors.SensorScene.FramesUntil(() => !InputManager.Instance.GetJumpDetected(false), "the frame after");
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 1.5f);
					Sensors.SensorScene.FramesUntil(() => InputManager.Instance.GetJumpDetected(true), "the squat up");
				}
				finally
				{
					// Clearing in finally keeps the simulated sensors out of later tests whether
					// or not this one passes.
					SimulatedSensors.Clear();
				}
			}
		}

		// The In-Game scene's jumping part: the zone manager, the game manager with a pacing table per difficulty (a zone of
		// three jumps 3 s apart; windows: great 0.3 s, good 0.3 s more, missed 0.4 s more) and the jumping display.
		sealed class JumpingScene
		{
			public GameplayManager m_gameplay;
			public JumpingGameDisplay m_display;
			public UILabel m_ran;
			float m_elapsed;

			public JumpingScene()
			{
				ExerciseManager exercises = ExerciseManager.Instance;
				exercises.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialMiniSquatStable1;
				exercises.CurrentExerciseModeData().m_gameType = ExerciseManager.GameType.Jumping;
				exercises.CurrentExerciseLengthMinutes = 1;
				SaveGameManager.Instance.StartNewSessionGame();

				// The hierarchy is built inactive and switched on only after all fields are wired,
				// so no component initialises against missing references.
				GameObject root = Object("In-Game", null, false);
				m_ran = With<UILabel>("Ran", root.transform);
				With<ZoneManager>("ZoneManager", root.transform);
				// A 1-minute game with one jump every 3 s from 4 s gives 4, 7, … 58 (19 jumps)
				// plus 61, which is the 20 checked by the test.
				var zone = new GameplayManager.JumpPopulationData { m_totalTimeBetweenJumps = 3f, m_numJumpsPerSection = 3 };
				// The windows add up: great within 0.3 s, good up to 0.6 s, missed up to 1.0 s;
				// further off, no jump is judged. E.g. squatting 0.4 s off is good and 0.9 s off
				// is missed.
				zone.m_jumpData = new[] { new GameplayManager.JumpData { m_timeWindow = 0.3f }, new GameplayManager.JumpData { m_timeWindow = 0.3f }, new GameplayManager.JumpData { m_timeWindow = 0.4f } };
				JumpingPopulationZones zones = With<JumpingPopulationZones>("JumpingZones", root.transform);
				Set(zones, "m_zones", new System.Collections.Generic.List<GameplayManager.JumpPopulationData> { zone });

				m_display = With<JumpingGameDisplay>("JumpingDisplay", root.transform);
				m_display.m_displayRoot = Object("Timeline", m_display.transform, false);
				JumpingAvatarSpriteAnimator indicator = Object("Indicator", null, false).AddComponent<JumpingAvatarSpriteAnimator>();
				indicator.m_avatarSprite = With<UISprite>("Avatar", indicator.transform);
				indicator.m_jumpTypeSpriteNames = new[] { "great", "good", "missed", "" };
				m_display.m_indicatorPrefab = indicator;
				m_display.m_indicatorParent = m_display.m_displayRoot.transform;
				// Each action list writes its word into m_ran, so the test can read which
				// judgement ran.
				m_display.m_jumpStartedActionLists = new[] { List("great"), List("good"), List("missed"), null };

				m_gameplay = With<GameplayManager>("GameplayManager", root.transform);
				m_gameplay.m_jumpingGameDisplay = m_display;
				// Each of the six difficulty tiers gets one default row.
				for (int tier = 0; tier < 6; tier++)
				{
					JumpingDifficultyZone difficulty = With<JumpingDifficultyZone>("Difficulty" + tier, zones.transform);
					Set(difficulty, "m_jumpingZones", new System.Collections.Generic.List<JumpingDifficultyZone.JumpingDifficultyRow> { new JumpingDifficultyZone.JumpingDifficultyRow() });
					m_gameplay.m_jumpingDifficultyZone[tier] = difficulty;
				}
				root.SetActive(true);
				// The activated components get two frames to initialise before the path is
				// populated.
				Frames(2);
				// The landscape asks for the first path: the jumps are scheduled for the game
				m_gameplay.PopulatePathJumping(Object("Path", root.transform, false).AddComponent<ValedoHome.Path>(), false, ExerciseManager.CameraModeType.Side);
			}

			GameObject List(string says)
			{
				GameObject list = Object("Actions " + says, m_ran.transform);
				ValedoHome.Actions.NGUILabelSetText set = list.AddComponent<ValedoHome.Actions.NGUILabelSetText>();
				set.m_label = m_ran;
				set.m_text = says;
				return list;
			}

			/// <summary>
			/// Plays on until the game clock reaches the time, squatting down at the given time (if any); each frame judges
			/// the squat input as the player does. Returns the jumps started.
			/// </summary>
			public GameplayManager.JumpType PlayUntil(float time, float squatAt = -1f)
			{
				// Holds the last judged jump in the span, or NotJumping if none started.
				var started = GameplayManager.JumpType.NotJumping;
				while (m_elapsed < time)
				{
					bool squat = squatAt >= 0f && m_elapsed >= squatAt;
					// squatAt is cleared so the button is pressed once; it is released after the
					// step, so every press lasts one frame.
					if (squat) { Input.SetButton("MiniSquatDown", true); squatAt = -1f; }
					// The clock moves on before the check, so a squat set at 3.9 is judged at
					// about 3.95. m_elapsed is a field, so successive calls carry on from where
					// the last one stopped.
					m_elapsed += 0.05f;
					GameplayManager.JumpType type;
					float finishedT, accuracy = -1f;
					m_gameplay.CheckStartJump(m_elapsed, InputManager.Instance.GetJumpDetected(false), -1f, out type, out finishedT, ref accuracy);
					if (type != GameplayManager.JumpType.NotJumping) started = type;
					EngineHost.Step(0.05f);
					Input.SetButton("MiniSquatDown", false);
				}
				return started;
			}
		}

		[Fact]
		public void EachScheduledSquatIsJudgedByHowCloseToItsTimeThePlayerSquats()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				var scene = new JumpingScene();
				Assert.True(scene.m_display.m_displayRoot.activeSelf);
				// Jumps every 3 s from 4 s on, through the minute and one past it
				Assert.Equal(20, SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped);
				Assert.True(scene.m_display.m_displayRoot.transform.childCount >= 20);	// an indicator per scheduled squat

				Assert.Equal(GameplayManager.JumpType.Great, scene.PlayUntil(5f, 3.9f));	// the jump at 4 s
				Assert.Equal("great", scene.m_ran.text);
				Assert.Equal(GameplayManager.JumpType.Good, scene.PlayUntil(8f, 7.4f));		// at 7 s
				Assert.Equal("good", scene.m_ran.text);
				Assert.Equal(GameplayManager.JumpType.NotJumping, scene.PlayUntil(8.5f, 8f));	// far too early for 10 s
				Assert.Equal(GameplayManager.JumpType.Missed, scene.PlayUntil(12f));		// at 10 s, no squat
				Assert.Equal("missed", scene.m_ran.text);
				Assert.Equal(GameplayManager.JumpType.Missed, scene.PlayUntil(12.5f, 12.1f));	// 0.9 s early for 13 s
				Assert.Equal(GameplayManager.JumpType.Great, scene.PlayUntil(17f, 15.9f));		// at 16 s
			}
		}
	}
}
