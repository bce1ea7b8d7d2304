using System;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	/// <summary>
	/// Every test here changes process-wide state (Global flags, the Input axis, manager
	/// singletons), so they share one xUnit collection and never run in parallel.
	/// </summary>
	[Collection("EngineHost")]
	public class FlyingTests
	{
		const float Step = FlyingScene.SecondsPerFrame;

		static FlyingScene Start(StartScene start, bool guest = false, ExerciseManager.ExerciseMode mode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1)
		{
			start.Boot();
			// Cleared before the game starts, so the end-of-game test sees only the flag this
			// flight sets.
			Global.ms_showResultsScreen = false;
			FlyingScene.Prepare(guest, mode);
			var scene = new FlyingScene();
			scene.LoadAndPlayIntro();
			return scene;
		}

		// Steps frames, leaning to follow the line, until the condition holds
		static void FollowUntil(FlyingScene scene, Func<bool> condition, string what)
		{
			MiniGameScene.FramesUntil(condition, what, Step, scene.FollowLine);
		}

		/// <summary>
		/// The lean axis is static input state; every test calls this in finally so a held lean
		/// never carries into the next test.
		/// </summary>
		static void Release()
		{
			Input.SetAxis(FlyingScene.AxisX, 0f);
		}

		[Fact]
		public void TheIntroStartsOnceTheLandscapeHasLoadedThenHandsTheCameraBackAndTheFlightBegins()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				FlyingScene.Prepare(false);
				var scene = new FlyingScene();
				Global.LoadLevel(ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f);
				MiniGameScene.FramesUntil(() => scene.m_player != null, "the game scene", Step);
				Assert.True(scene.m_player.IsInCutscene);

				// The landscape region loads, the scene begins and the player model plays the region's intro, filmed by its rig camera
				Animator model = scene.m_player.GetComponentInChildren<Animator>();
				MiniGameScene.FramesUntil(() => model.GetCurrentAnimatorStateInfo(0).IsName(FlyingScene.Intro), "the intro", Step);
				Assert.NotNull(InfiniteLandscapeManager.Instance.GetFirstPath());
				Frames(3, Step);
				Camera camera = scene.m_cameras.GetActiveCamera();
				Assert.Equal(model.transform.FindChildRecursive("Player_Rig:camera").position, camera.transform.position);
				Assert.False(scene.m_player.IsGameplayActive());
				Assert.NotEqual("GO", scene.m_introDone.text);

				// After the intro the camera tweens back to its place behind the player, and the flight goes along the path
				MiniGameScene.FramesUntil(scene.m_player.IsGameplayActive, "the end of the intro", Step);
				Assert.Equal("GO", scene.m_introDone.text);
				Assert.NotNull(camera.GetComponent<TweenPosition>());
				float pathT = scene.m_player.m_pathT;
				Frames(75, Step);	// the 2 s camera tween
				Assert.True(scene.m_player.m_pathT > pathT);
				// Only a finished tween leaves the camera exactly at its local origin; fewer
				// frames would fail here.
				Assert.Equal(Vector3.zero, camera.transform.localPosition);
			}
		}

		[Fact]
		public void TheShippedRecordingsServeTheirExerciseForSensorsAndForGuestsAndNoOtherExercise()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				ExerciseManager exercises = ExerciseManager.Instance;
				// Recorded with sensors; a guest plays on touch and, with no touch recordings shipped, gets the sensor ones
				foreach (bool sensors in new[] { true, false })
				{
					ExerciseSectionFile[] sections = exercises.RecordedSectionsForExerciseMode(ExerciseManager.ExerciseMode.FlexionLateralPrecision1, sensors);
					Assert.Equal(2, sections.Length);
					Assert.All(sections, section => Assert.True(Section.HasDifficultyFlag(section, 1) && section.m_sections[0].points.Length == ExerciseSectionFile.NoofExerciseSectionFileRecordPoints));
				}
				// The sensor recordings of a second exercise hold only that exercise, so modes do
				// not share recordings.
				Assert.Equal(ExerciseManager.ExerciseMode.TwistTorsoPrecision1, Assert.Single(exercises.RecordedSectionsForExerciseMode(ExerciseManager.ExerciseMode.TwistTorsoPrecision1, true)).m_exercise);
			}
		}

		[Fact]
		public void ASecondExerciseFliesItsOwnRecordedLine()
		{
			using (var start = new StartScene())
			{
				var scene = Start(start, false, ExerciseManager.ExerciseMode.TwistTorsoPrecision1);
				try
				{
					FollowUntil(scene, () => SaveGameManager.Instance.CurrentSessionGame.m_timeOnLineSeconds > 1f, "time on the line");
					Assert.False(start.Logged("no exercise found"));
				}
				finally
				{
					Release();
				}
			}
		}

		[Fact]
		public void TheRecordToolSavesARecordingThatTheNextStartServes()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// The list of shipped files is taken before anything is saved, so the cleanup
				// below deletes only files this test added and leaves the shipped recordings in
				// place.
				string folder = System.IO.Path.Combine(Application.dataPath, "Resources", "ExerciseSections");
				string[] shipped = System.IO.Directory.GetFiles(folder);
				try
				{
					// A touch recording of the first exercise, for level 2, saved from the record tool's save button
					RecordManager recorder = Object("RecordManager").AddComponent<RecordManager>();
					foreach (string difficulty in new[] { "T", "1", "2", "3", "4", "5" })
						Set(recorder, "m_Diff" + difficulty, Object("Diff" + difficulty).AddComponent<UIToggle>());
					recorder.m_Diff2.value = true;
					recorder.SaveRecording();

					// A second boot makes the manager read the folder again, which is where the
					// new recording has to show up.
					start.Boot();
					// No touch recordings of this exercise are shipped, so exactly one is
					// expected: the file just saved.
					ExerciseSectionFile recorded = Assert.Single(ExerciseManager.Instance.RecordedSectionsForExerciseMode(ExerciseManager.ExerciseMode.TwistTorsoPrecision1, false));
					Assert.Equal(ExerciseSectionFile.DifficultyValueToFlag(2), recorded.m_difficultyFlags);
				}
				finally
				{
					foreach (string file in System.IO.Directory.GetFiles(folder))
						if (Array.IndexOf(shipped, file) < 0) System.IO.File.Delete(file);
				}
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LeaningSteersThePlayerByPositionAndGuestsByVelocity(bool guest)
		{
			using (var start = new StartScene())
			{
				var scene = Start(start, guest);
				try
				{
					// Bending the trunk fully to one side takes the player to that side of its path, the movement bar shows it
					Assert.Equal("SensorTorsoCoronal", FlyingScene.AxisX);
					FlyingScene.Lean(1f);
					Frames(5, Step);
					float half = 0.5f * scene.m_gameplay.m_pathXsize;
					// After 5 frames positional control is already past half the path width, while
					// velocity control has only begun to drift.
					Assert.True(guest ? scene.Offset < half : scene.Offset > half);	// a guest drifts over, a player is taken there
					MiniGameScene.FramesUntil(() => scene.Offset > 0.9f * scene.m_gameplay.m_pathXsize, "the player at the side", Step);
					Assert.True(scene.m_bar.transform.localPosition.x > scene.m_barBackground.transform.localPosition.x);
					// The side of the path is a limit; 0.01 allows for float rounding.
					Assert.True(scene.Offset <= scene.m_gameplay.m_pathXsize + 0.01f);

					// Standing straight again: positional control brings the player back to the middle, velocity control keeps it there
					Release();
					Frames(50, Step);
					if (guest) Assert.True(scene.Offset > 0.9f * scene.m_gameplay.m_pathXsize);
					else Assert.True(Mathf.Abs(scene.Offset) < 0.5f);
				}
				finally
				{
					Release();
				}
			}
		}
		static int Combo(Player player)
		{
			int combo;
			float percent;
			player.GetCombo(out combo, out percent);
			return combo;
		}

		[Fact]
		public void FollowingTheLineScoresAndRaisesTheComboLeavingItDropsTheCombo()
		{
			using (var start = new StartScene())
			{
				var scene = Start(start);
				Player player = scene.m_player;
				SaveSessionGame game = SaveGameManager.Instance.CurrentSessionGame;
				try
				{
					// On the recorded line the score counts up and the combo meter fills to the next multiplier; gems are picked up
					FollowUntil(scene, () => Combo(player) == 2, "the combo to rise");
					Assert.Equal("2", scene.m_combo.text);
					Assert.Equal(player.m_comboColor[1], scene.m_fuelFill.color);
					Assert.True(player.m_score > 0);
					// Substring(1) drops the leading "+" before parsing.
					Assert.InRange(int.Parse(scene.m_scoreCountUp.text.Substring(1)), 1, player.m_score);	// "+points" on the line so far
					Assert.Equal(player.m_score, game.m_gameScore);
					Assert.True(game.m_timeOnLineSeconds > 0f);
					Assert.Equal(2, game.m_maximumScoreMultiplier);
					Assert.True(game.m_noofPickups > 0);
					Assert.Equal(player.m_pickupCount + "/10", scene.m_pickups.text);

					// Leaning away from the line: the meter runs down and the combo drops back
					Action leanAway = () => FlyingScene.Lean(player.m_path.Get2DPoint(player.m_pathT).x >= 0f ? -1f : 1f);
					MiniGameScene.FramesUntil(() => Combo(player) == 1, "the combo to drop", Step, leanAway);
					Assert.Equal("1", scene.m_combo.text);
					MiniGameScene.FramesUntil(() => int.Parse(scene.m_score.text) > 0, "the points counted up on the line in the score", Step, leanAway);
					Assert.True(game.m_timeOffLineSeconds > 0f);
				}
				finally
				{
					Release();
				}
			}
		}

		[Fact]
		public void TheTenthGemIsAPowerUpThatSpinsTheIconRouletteAndGivesBonusPoints()
		{
			using (var start = new StartScene())
			{
				var scene = Start(start);
				Player player = scene.m_player;
				try
				{
					// Nine gems picked up: the next one the guide robot drops is the power-up gem
					FollowUntil(scene, () => player.m_pickupCount == 9, "nine gems");
					// Declared outside the lambda and updated before each frame's step, so after
					// the loop it holds the score from just before the frame that showed the
					// bonus.
					int before = 0;
					// The tenth gem sets the count back to 0 instead of showing 10.
					FollowUntil(scene, () => player.m_pickupCount == 0, "the tenth gem");
					Assert.Equal("0/10", scene.m_pickups.text);

					// The roulette spins through the icons, then the only power-up that helps here (no bombs around) is picked
					MiniGameScene.FramesUntil(() => scene.m_pointsLabel.text != null && scene.m_pointsLabel.text.StartsWith("+"), "the power-up", Step,
						() => { before = player.m_score; scene.FollowLine(); });
					// The bonus scales with the current multiplier: at combo 2 it is 2000 and the
					// label reads "+2000".
					int bonus = 1000 * Combo(player);
					Assert.Equal("+" + bonus, scene.m_pointsLabel.text);
					// At least the bonus, not exactly it, because flying on the line can add
					// points in the same frame.
					Assert.True(player.m_score - before >= bonus);
					Assert.Equal("icon_PowerUpPoints", scene.m_powerUpIcon.spriteName);
					Assert.Equal("POWERUP_POINTS", player.m_powerNameLabel.key);
					Assert.False(player.HasShield());
				}
				finally
				{
					Release();
				}
			}
		}

		[Fact]
		public void AfterTheLastSectionTheGameIsRecordedAsCompleteAndTheOutroPlays()
		{
			using (var start = new StartScene())
			{
				var scene = Start(start);
				Player player = scene.m_player;
				SaveSessionGame game = SaveGameManager.Instance.CurrentSessionGame;
				try
				{
					// The three sections of a one-minute game flown to the finish
					FollowUntil(scene, () => game.m_endReason == SaveSessionGame.EndReason.Complete, "the end of the game");
					Assert.True(game.m_whenCompleted >= game.m_whenPlayed);
					Assert.Equal((uint)player.m_score, game.m_score);
					Assert.True(game.m_score > 0);
					Assert.True(game.m_maxCombo >= 1);
					// A float ratio, e.g. a score of 1500 against a highscore of 3000 gives 0.5.
					Assert.Equal(player.m_score / (float)game.m_highscore, game.m_highscorePercentage);
					Assert.Equal(0, game.m_noofObstaclesHit);
					Assert.True(Global.ms_showResultsScreen);
					Assert.Equal(1, game.m_startingDifficulty);
					Assert.Equal(0f, game.m_hoopBestPercentage);	// the group's first flight: no best hoop count to compare with

					// The sensors' movement quality of the flight: the desktop sensors rate smoothness only
					Assert.InRange(game.m_sensorSmoothness, 0f, 1f);
					Assert.Equal(game.m_sensorSmoothness, game.m_sensorMPI);

					// The outro plays, then the game-complete actions run
					Assert.True(player.IsOutroCutscene);
					MiniGameScene.FramesUntil(() => scene.m_gameDone.text == "DONE", "the game-complete actions", Step);
				}
				finally
				{
					Release();
				}
			}
		}
	}
}
