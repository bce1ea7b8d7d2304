/*
 * Checks range-of-motion capture against simulated sensors. A hand-built screen holds three
 * stages: two trunk moves, each with a bend both ways, and a results stage, and every move carries
 * the minimum angle that enables capture. The test bends the simulated trunk, waits for the
 * capture button, captures and straightens again. After the results stage it reads the saved range
 * back from the profile, both as recorded and as used in game, and on a phone it also checks that
 * the capture reached the sensor library. Recalibrating from the screen is checked last.
 */
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Sensors.SensorScene;
using Part = ValedoHome.ExerciseManager.SensorType;
using Axis = ValedoHome.ExerciseManager.SensorAxisType;

namespace Valedo.Tests.Game.Sensors
{
	[Collection("EngineHost")]
	public class RangeOfMotionTests
	{
		// The range-of-motion screen as the scene holds it: the mirroring avatar, the example animation with its overlay,
		// a dial of the current angle, the capture button, and its stages (a trunk bend, a trunk twist, the results).
		sealed class RangeOfMotionScreen
		{
			public readonly RangeOfMotionProgressManager m_manager;
			public readonly UISprite m_dial;

			public RangeOfMotionScreen(UILabel page)
			{
				GameObject root = Object("RangeOfMotion", null, false);
				GameObject avatar = Object("ROMAvatar", root.transform);
				ROMAvatar romAvatar = avatar.AddComponent<ROMAvatar>();
				Object("Model", avatar.transform).AddComponent<Animator>();
				m_dial = Object("CurrentAngle", root.transform).AddComponent<UISprite>();
				Set(m_dial.gameObject.AddComponent<RangeOfMotionAngle>(), "m_ROMAvatar", romAvatar);
				m_manager = Object("Progress", root.transform).AddComponent<RangeOfMotionProgressManager>();
				m_manager.m_ROMAvatar = romAvatar;
				m_manager.m_humanAvatarAnimation = Object("Human", root.transform).AddComponent<Animation>();
				m_manager.m_humanAvatarOverlay = Object("Overlay", root.transform).AddComponent<UITexture>();
				m_manager.m_captureButton = Object("Capture", root.transform).AddComponent<UIInteractable>();
				m_manager.m_finishedActionList = Page(page, "range of motion saved");
				m_manager.m_progressStages = new[]
				{
					Stage(root, Stage(root, Part.Torso, Axis.Sagittal, true, 30f), Stage(root, Part.Torso, Axis.Sagittal, false, -5f)),
					Stage(root, Stage(root, Part.Torso, Axis.Transverse, true, 15f), Stage(root, Part.Torso, Axis.Transverse, false, -15f)),
					Stage(root, Stage(root, Part.Torso, Axis.Sagittal, true, 0f)),
				};
				root.SetActive(true);
				// The root stays inactive until every field is set, and the manager is opened only
				// after the root is active.
				m_manager.SetOpenState(true);
			}

			/// <summary>
			/// Each stage gets its own button object with a UIClick and a UIInteractable, and the
			/// stage keeps the interactable.
			/// </summary>
			static RangeOfMotionProgressManager.Stage Stage(GameObject root, params RangeOfMotionProgressManager.SubStage[] substages)
			{
				GameObject button = Object("StageButton", root.transform);
				button.AddComponent<UIClick>();
				return new RangeOfMotionProgressManager.Stage { m_button = button.AddComponent<UIInteractable>(), m_substage = substages };
			}

			/// <summary>
			/// A substage names the sensor, axis and direction to measure and the least angle to
			/// reach; moves the other way use negative minimums, such as -5 for extension.
			/// </summary>
			static RangeOfMotionProgressManager.SubStage Stage(GameObject root, Part part, Axis axis, bool positive, float minimum)
			{
				return new RangeOfMotionProgressManager.SubStage
				{
					m_ROMDisplay = Object("Display", root.transform).AddComponent<RangeOfMotionDisplay>(),
					m_ROMAvatarData = new ROMAvatar.ROMStageData { m_sensorInput = new ExerciseManager.SensorInputAxis { m_sensorType = part, m_sensorAxis = axis }, m_positive = positive },
					m_minRequiredAngle = minimum,
				};
			}
		}

		static void Calibrate(SensorScene scene)
		{
			Manager.OpenCalibrateScreen(false, false);
			scene.Calibrate();
			Manager.SendMessage("CalibrateScreenFinished");
		}

		// The player holds each move until the capture button lights up, captures it and stands straight again.
		static void Capture(SensorScene scene, RangeOfMotionScreen screen, Part part, Axis axis, float degrees)
		{
			scene.Bend(part, axis, degrees);
			FramesUntil(() => screen.m_manager.m_captureButton.interactable, "the capture button");
			screen.m_manager.Capture();
			Frames(1);
			scene.Bend(part, axis, 0f);
		}

		[Theory]
		[InlineData(RuntimePlatform.LinuxPlayer, -8f)]
		[InlineData(RuntimePlatform.Android, -10f)]		// the library keeps the trunk's extension at 10 degrees
		public void TheTestCapturesEachMoveSavesTheRangeAndRecalibrates(RuntimePlatform platform, float extensionInGame)
		{
			using (var scene = new SensorScene(platform))
			{
				scene.ConnectTwo();
				Calibrate(scene);
				RangeOfMotionScreen screen = new RangeOfMotionScreen(scene.m_page);

				// Not yet far enough: the capture button stays off and the dial shows the angle in the warning colour.
				scene.Bend(Part.Torso, Axis.Sagittal, 20f);
				// 20 degrees is short of the first substage's 30-degree minimum, so the button
				// stays off; the dial fills 20/360 of a circle, compared to two decimal places, in
				// a colour other than the green given here.
				Frames(3);
				Assert.False(screen.m_manager.m_captureButton.interactable);
				Assert.Equal(20f / 360f, screen.m_dial.fillAmount, 2);
				Assert.NotEqual(new Color(0.02745098f, 0.8745098f, 0.17254902f), screen.m_dial.color);

				Capture(scene, screen, Part.Torso, Axis.Sagittal, 40f);
				if (scene.m_phone)
				{
					// The capture reaches the library: its user range now holds the bend.
					var facade = (SensorManagementValedoHomeFacade)Get(Manager.GetInterface(), "m_facade");
					// Precision 0 compares the two values rounded to whole degrees.
					Assert.Equal(40f, facade.GetRoMForPlacement(SensorPlacement.Trunk).Flexion, 0);
				}
				// -8 passes extension's -5 minimum, and 20 and -20 pass the twist's 15 and -15, so
				// each of these captures is enabled.
				Capture(scene, screen, Part.Torso, Axis.Sagittal, -8f);
				Capture(scene, screen, Part.Torso, Axis.Transverse, 20f);
				Capture(scene, screen, Part.Torso, Axis.Transverse, -20f);
				// After the four moves the results stage is current and nothing has been saved
				// yet.
				Assert.NotEqual("range of motion saved", scene.m_page.text);

				// The results stage: done saves the player's range and validates the profile.
				screen.m_manager.Capture();
				Assert.Equal("range of motion saved", scene.m_page.text);
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				Assert.True(profile.m_basicInfo.m_validated);
				Assert.Single(profile.m_romInfo.m_romHistory);
				RangeOfMotion torso = profile.m_romInfo.m_romHistory[0].m_torsoROM;
				// The saved record keeps each captured angle within 0.6 degrees; x holds the bend
				// and z the twist.
				Assert.Equal(new[] { 40f, -8f, 20f, -20f }, new[] { torso.m_maxAngles.x, torso.m_minAngles.x, torso.m_maxAngles.z, torso.m_minAngles.z }, new ToleranceComparer(0.6f));
				RangeOfMotion inGame = profile.m_romInfo.GetSensorROM(Part.Torso, true);
				// The in-game range differs from the record only in extension, which each
				// platform's case supplies as extensionInGame.
				Assert.Equal(new[] { 40f, extensionInGame, 20f, -20f }, new[] { inGame.m_maxAngles.x, inGame.m_minAngles.x, inGame.m_maxAngles.z, inGame.m_minAngles.z }, new ToleranceComparer(0.6f));

				// Recalibrating from the screen closes it, calibrates, and opens it again.
				screen.m_manager.Recalibrate();
				Assert.Equal("calibrate", scene.m_page.text);
				scene.Calibrate();
				Manager.SendMessage("CalibrateScreenFinished");
				Assert.Equal("range of motion", scene.m_page.text);
			}
		}

		/// <summary>
		/// Lets Assert.Equal compare float arrays within a tolerance; GetHashCode returns 0 for
		/// every value so values counted as equal never get different hash codes.
		/// </summary>
		sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<float>
		{
			readonly float m_tolerance;
			public ToleranceComparer(float tolerance) { m_tolerance = tolerance; }
			public bool Equals(float a, float b) { return System.Math.Abs(a - b) <= m_tolerance; }
			public int GetHashCode(float value) { return 0; }
		}
	}
}
