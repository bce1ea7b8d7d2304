using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Games.MiniGameScene;

namespace Valedo.Tests.Game.Games
{
	[Collection("EngineHost")]
	public class MatchGameTests
	{
		/// <summary>
		/// Builds the vector field by field rather than through a constructor.
		/// </summary>
		static SerializableVector3 V(float x, float y, float z) { return new SerializableVector3 { x = x, y = y, z = z }; }

		// A trunk-bend test on the angle bar, with the same thresholds at every difficulty.
		static GameModeManager_Game1.SensorTest TrunkBend(MatchAngleBar bar)
		{
			// Six entries in each array, all alike, so the test passes the same way at whichever
			// difficulty index the game reads.
			var axis = new ExerciseManager.SensorInputAxis { m_sensorType = ExerciseManager.SensorType.Torso, m_sensorAxis = ExerciseManager.SensorAxisType.Sagittal };
			return new GameModeManager_Game1.SensorTest
			{
				m_sensorInput = axis, m_angleBar = bar, m_matchAngleThresholds = new[] { 5f, 5f, 5f, 5f, 5f, 5f },
				m_offAngleThresholds = new[] { 10f, 10f, 10f, 10f, 10f, 10f }, m_minPoseFraction = new[] { .3f, .3f, .3f, .3f, .3f, .3f },
			};
		}

		[Theory]
		[InlineData(.5f)]
		[InlineData(0f)]	// no hold time, the component's default: still no pose counts before it is matched
		public void MatchingEachShownPoseScoresItAndTheGameEndsAfterTheChosenMoves(float holdSeconds)
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialMatchGame1;
				ExerciseManager.Instance.CurrentExerciseMovementCount = 5;
				SaveSessionGame game = SaveGameManager.Instance.StartNewSessionGame();
				// The player's range of motion, as the range-of-motion test saves it before the games
				var pelvis = new RangeOfMotion { m_maxAngles = V(15f, 15f, 15f), m_minAngles = V(-15f, -15f, -15f) };
				// The same pelvis and torso ranges hold for both runs of the theory, so only the
				// hold time differs between them.
				SensorManager.Instance.SaveROM(pelvis, new RangeOfMotion { m_maxAngles = V(40f, 30f, 25f), m_minAngles = V(-10f, -30f, -25f) });

				// The "In-Game-Match" scene: the session controller, the match manager with its two poses and the angle bar
				GameObject root = Object("Scene", null, false);
				GameplayManagerGeneric gameplay = Session(root.transform);
				MatchAngleBar bar = With<MatchAngleBar>("AngleBar", root.transform);
				UISprite target = With<UISprite>("Desired", bar.transform);
				bar.m_desired = new[] { target };
				bar.m_current = new[] { With<UISprite>("Current", bar.transform) };
				bar.m_maxRom = new UISprite[0];
				GameModeManager_Game1 match = With<GameModeManager_Game1>("GameModeManager", root.transform);
				Set(match, "m_scoreLabel", With<UILabel>("PoseScore", root.transform));
				Set(match, "m_scoreFloaterLabel", With<UILabel>("ScoreFloater", root.transform));
				match.m_movementCount = With<UILabel>("Moves", root.transform);
				match.m_matchAngleTimeSeconds = new[] { holdSeconds, holdSeconds, holdSeconds, holdSeconds, holdSeconds, holdSeconds };
				// Both tests drive the same bar. Each pose names its test by index into
				// m_sensorTests: pose 0 uses test 0 and pose 1 uses test 1.
				match.m_sensorTests = new[] { TrunkBend(bar), TrunkBend(bar) };
				match.m_poses = new[] { new GameModeManager_Game1.Pose { m_sensorTests = new[] { 0 } }, new GameModeManager_Game1.Pose { m_sensorTests = new[] { 1 } } };
				root.SetActive(true);
				FramesUntil(gameplay.HasGameStarted, "the start of the game");
				// 40 frames of 0.05 s give two seconds upright. With a hold time of 0 the counter
				// must still read 0/5, so a pose is counted only once it is matched.
				Frames(40, 0.05f);	// the player stands upright, away from the shown bend
				Assert.Equal("0/5", match.m_movementCount.text);
				// The zero-hold case checks only that nothing counts while standing away; it never
				// bends.
				if (holdSeconds == 0f) return;

				// The axis is reset in finally, so a timeout here leaves no bend on the input for
				// the next test in the collection.
				try
				{
					// The player bends the trunk to the angle the bar shows (desktop: the torso axis scales to 60 degrees forward)
					FramesUntil(gameplay.HasGameFinished, "five matched poses", 0.05f,
						() => Input.SetAxis("SensorTorsoSagittal", -target.transform.localEulerAngles.z / 60f));
				}
				finally
				{
					Input.SetAxis("SensorTorsoSagittal", 0f);
				}
				// All five chosen moves are counted, and the game then ends on its own.
				Assert.Equal("5/5", match.m_movementCount.text);
				// At least 100 points for each of the five matched poses.
				Assert.True(game.m_score >= 5 * 100);
				Assert.Equal(SaveSessionGame.EndReason.Complete, game.m_endReason);
				Assert.True(game.m_selectedLengthSeconds > 0f);
			}
		}
	}
}
