/*
 * Three start-scene tests of sensor-related interface pieces: objects that follow whether the
 * active profile is a guest, a calibration hint whose text follows the exercise mode and a stage,
 * and a popup toggled by taps. Each test builds its object inactive, wires its fields, then
 * activates it so the component's start-up code sees the wiring.
 */
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Sensors.SensorScene;

namespace Valedo.Tests.Game.Sensors
{
	[Collection("EngineHost")]
	public class SensorPageTests
	{
		[Fact]
		public void SensorObjectsShowOnlyForAPlayerWithSensorsNotForAGuest()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				GameObject page = Object("Page", null, false);
				SensorDependantGameObject dependant = page.AddComponent<SensorDependantGameObject>();
				dependant.m_objectsToEnable = new[] { Object("SensorsButton", page.transform) };
				dependant.m_objectsToDisable = new[] { Object("GuestNote", page.transform) };
				page.SetActive(true);
				// Right after boot the active profile is the trial user, so the object to enable
				// stays hidden and the one to disable stays shown; adding a named profile flips
				// both within one frame.
				Assert.True(SaveGameManager.Instance.ActiveSaveProfileIsTrialUser);
				Assert.False(dependant.m_objectsToEnable[0].activeSelf);
				Assert.True(dependant.m_objectsToDisable[0].activeSelf);

				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna" }, string.Empty);
				Frames(1);
				Assert.True(dependant.m_objectsToEnable[0].activeSelf);
				Assert.False(dependant.m_objectsToDisable[0].activeSelf);
			}
		}

		[Fact]
		public void TheCalibrationTextFollowsTheVillageGroupAndStage()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.SittingBowPrecision1;
				GameObject hint = Object("CalibrateHint", null, false);
				UILabel label = hint.AddComponent<UILabel>();
				hint.AddComponent<UILocalize>();
				// The stage is a private field, so it is set by reflection before activation; the
				// label then reads stage 1 together with the SittingBowPrecision1 mode set above.
				Set(hint.AddComponent<CalibrateLabel>(), "m_calibrateStage", 1);
				hint.SetActive(true);
				Frames(1);
				Assert.Equal("Sit straight on a chair, feet flat on the floor.", label.text);
			}
		}

		[Fact]
		public void ThePeriodPopupOpensOnATapAndClosesOnATapElsewhere()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// Waits for the title screen's fade, during which UICamera event handling is
				// disabled, before sending any tap.
				FramesUntil(() => !UICamera.eventHandlingDisabled, "the title screen to fade in");
				UILabel state = Object("State").AddComponent<UILabel>();
				GameObject button = Object("PeriodButton", null, false);
				ROMPeriodPopup popup = button.AddComponent<ROMPeriodPopup>();
				popup.m_showActions = Page(state, "open");
				popup.m_hideActions = Page(state, "closed");
				button.SetActive(true);
				Assert.Equal("closed", state.text);

				UICamera.Notify(button, "OnClick", null);
				Assert.Equal("open", state.text);
				// A press on an unrelated object closes the popup only after a frame, while a
				// second click on the button closes it at once, as the last two asserts show.
				UICamera.Notify(Object("Elsewhere"), "OnPress", true);
				Frames(1);
				Assert.Equal("closed", state.text);
				UICamera.Notify(button, "OnClick", null);
				Assert.Equal("open", state.text);
				UICamera.Notify(button, "OnClick", null);
				Assert.Equal("closed", state.text);
			}
		}
	}
}
