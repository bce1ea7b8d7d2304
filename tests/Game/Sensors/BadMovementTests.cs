using System;
using System.Collections.Generic;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Sensors.SensorScene;
using Level = ValedoHome.SensorManager.MovementViolationLevel;

namespace Valedo.Tests.Game.Sensors
{
	[Collection("EngineHost")]
	public class BadMovementTests
	{
		// The in-game feedback as the scene holds it: for the pelvis's isolation, a show and a hide list per violation level
		// (each writing on the label), the given level blocking.
		static BadMovementActions Feedback(UILabel label, Level blocking)
		{
			GameObject go = Object("BadMovementActions", null, false);
			BadMovementActions feedback = go.AddComponent<BadMovementActions>();
			// Two violation types with four levels each. Only isolation gets show and hide lists,
			// and the other type's pairs stay empty.
			var levels = new BadMovementActions.BadMovementTypeActions.BadMovementLevelActions[2];
			for (int type = 0; type < levels.Length; type++)
			{
				var pairs = new BadMovementActions.BadMovementTypeActions.BadMovementLevelActions.BadMovementActionPair[4];
				// The pair index is the level's value. The text written is "pelvis " plus the
				// level name, so index 0 writes "pelvis None".
				for (int level = 0; level < pairs.Length; level++)
				{
					pairs[level] = new BadMovementActions.BadMovementTypeActions.BadMovementLevelActions.BadMovementActionPair();
					if (type != (int)SensorManager.MovementViolationType.Isolation) continue;
					Set(pairs[level], "m_showActions", Page(label, "pelvis " + (Level)level));
					Set(pairs[level], "m_hideActions", Page(label, "pelvis " + (Level)level + " hidden"));
					// Only the given level blocks.
					Set(pairs[level], "m_blockingViolation", (Level)level == blocking);
				}
				levels[type] = Set(new BadMovementActions.BadMovementTypeActions.BadMovementLevelActions(), "m_levels", pairs);
			}
			Set((BadMovementActions.BadMovementTypeActions)Get(feedback, "m_pelvis"), "m_types", levels);
			// The torso gets no types, so no torso violation has lists.
			Set((BadMovementActions.BadMovementTypeActions)Get(feedback, "m_torso"), "m_types", new BadMovementActions.BadMovementTypeActions.BadMovementLevelActions[0]);
			go.SetActive(true);
			return feedback;
		}

		[Fact]
		public void ThePelvisMovingInATrunkExerciseShowsTheIsolationFeedbackUntilResolved()
		{
			using (var scene = new SensorScene(RuntimePlatform.Android))
			{
				scene.ConnectTwo();
				Manager.OpenCalibrateScreen(false, false);
				scene.Calibrate();
				Manager.SendMessage("CalibrateScreenFinished");

				// A trunk flexion exercise, as its tables name it to the sensor library; the game starts and play begins.
				ExerciseManager.Instance.CurrentVillageGroupData().m_sensorMovementName = "Flexion";
				ExerciseManager.Instance.CurrentExerciseGroupData().m_sensorSubMovementName = "FlexionSagittal";
				ExerciseManager.Instance.CurrentExerciseModeData().m_sensorMovementMode = "FlexionSagittalPrecision1";
				UILabel label = Object("Feedback").AddComponent<UILabel>();
				BadMovementActions feedback = Feedback(label, Level.Medium);
				Manager.StartGame(ExerciseManager.Instance.CurrentExerciseMode, 1);
				Manager.SetGameGameplayActive(true);
				Frames(2);
				// Nothing is written before any movement.
				Assert.Equal(string.Empty, label.text);

				// The pelvis tilts 30 degrees (its rule: mild 15, medium 25, severe 35): the medium feedback shows.
				scene.Bend(ExerciseManager.SensorType.Pelvis, ExerciseManager.SensorAxisType.Sagittal, 30f);
				FramesUntil(() => label.text == "pelvis Medium", "the medium isolation feedback");
				Assert.Equal(Level.Medium, feedback.GetBlockingViolation());

				// Straight again: a blocking level stays until the feedback is resolved.
				scene.Bend(ExerciseManager.SensorType.Pelvis, ExerciseManager.SensorAxisType.Sagittal, 0f);
				// Waits for the manager to report no isolation violation, then two more frames:
				// the blocking Medium text is still shown.
				FramesUntil(() => Manager.GetMovementViolationLevel(ExerciseManager.SensorType.Pelvis, SensorManager.MovementViolationType.Isolation) == Level.None, "the violation to end");
				Frames(2);
				Assert.Equal("pelvis Medium", label.text);
				feedback.ResolveBlockingViolation(Level.Medium);
				Frames(1);
				// After resolving, the label shows the None level's show text, not Medium's hide
				// text.
				Assert.Equal("pelvis None", label.text);
			}
		}

		[Theory]
		[InlineData(RuntimePlatform.Android)]
		[InlineData(RuntimePlatform.IPhonePlayer)]
		public void OnAPhoneEveryExerciseWithASceneStartsWithItsMovementRules(RuntimePlatform platform)
		{
			using (var scene = new SensorScene(platform))
			{
				scene.ConnectTwo();
				// The monitor adapter is reached through non-public members by reflection.
				// "MmonitorAdapter" is the field's name as it stands.
				var monitor = (IMovementMonitorAdapter)Get(Get(Manager.GetInterface(), "m_facade"), "MmonitorAdapter");
				var failed = new List<string>();
				Vector2[] noPath = null;
				foreach (ExerciseManager.ExerciseMode mode in Enum.GetValues(typeof(ExerciseManager.ExerciseMode)))
				{
					// Only enabled modes that have a scene are checked.
					if (!ExerciseManager.Instance.ExerciseModeData(mode).m_enabled || string.IsNullOrEmpty(ExerciseManager.Instance.ExerciseGroupData(mode).m_sceneName)) continue;
					// The game is set to the exercise, starts and play begins: the library monitors the movement by the mode's rules.
					ExerciseManager.Instance.CurrentExerciseMode = mode;
					// A failure or exception is recorded per mode and the loop goes on, so one run
					// reports every failing mode.
					try
					{
						Manager.StartGame(mode, 2);
						Manager.SetGameGameplayActive(true);
						if (!monitor.IsMonitoring()) failed.Add(mode + " not monitored");
					}
					catch (Exception e) { failed.Add(mode + ": " + e.Message); }
					// EndGame runs outside the try, so every mode's game is ended before the next
					// one starts, even after a failure.
					Manager.EndGame(ref noPath, ref noPath);
				}
				Assert.Empty(failed);
			}
		}
	}
}
