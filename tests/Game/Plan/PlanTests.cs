/*
 * Checks the start-date popup and the plan widgets against a PersonalPlanManager on a booted game.
 * The popup moves a date one day at a time and schedules or starts the plan; the widgets turn the
 * plan's days, minutes and exercises into label text and a progress bar, and update on the plan's
 * change notifications. Saved results are read back after a reboot, and the scene log must show no
 * exception.
 */
using System;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Plan
{
	[Collection("EngineHost")]
	public class PlanTests
	{
		[Fact]
		public void TheStartDatePopupSchedulesThePlanOnTheChosenDayAndCloses()
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = PlanScene.Boot(scene);
				manager.AddExercise(0, ExerciseManager.ExerciseGroup.FlexionLateral);
				UILabel closed = Object("Closed").AddComponent<UILabel>();
				// Created inactive, so activating it later makes the popup read its date.
				GameObject popup = Object("SetStartDatePopup", null, false);
				PersonalPlanSetStartDatePopup setStartDate = popup.AddComponent<PersonalPlanSetStartDatePopup>();
				UILabel date = Object("Date", popup.transform).AddComponent<UILabel>();
				Set(setStartDate, "dateLabel", date);
				// The close list writes "closed" on a label, so the popup's closing can be seen.
				Set(setStartDate, "closeActionList", PlanScene.Marker(closed, "closed"));
				var screen = new PlanScreen();
				// The popup schedules through the screen's plan panel, which also updates the week
				// tiles.
				Set(setStartDate, "personalPlan", screen.m_plan);
				screen.m_root.SetActive(true);

				popup.SetActive(true);
				// "d" is the current culture's short date pattern, also used by the popup's label.
				Assert.Equal(DateTime.Today.ToString("d"), date.text);
				setStartDate.PreviousDay();	// not before today
				setStartDate.NextDay();
				Assert.Equal(DateTime.Today.AddDays(1).ToString("d"), date.text);
				// Scheduling for tomorrow runs the close list and leaves the plan unstarted, one
				// day away.
				setStartDate.SetStartDate();
				Frames(1);
				Assert.Equal("closed", closed.text);
				Assert.True(manager.HasPlanBeenScheduled());
				Assert.False(manager.HasPlanStarted());
				Assert.Equal(1, manager.GetDaysUntilStart());

				// Opened again it shows the scheduled day; moved back to today the plan starts now, and is saved.
				popup.SetActive(false);
				// Reopening the popup reads the scheduled date again instead of keeping today's.
				popup.SetActive(true);
				Assert.Equal(DateTime.Today.AddDays(1).ToString("d"), date.text);
				// Moving back to today makes SetStartDate start the plan at once.
				setStartDate.PreviousDay();
				setStartDate.SetStartDate();
				Assert.True(manager.HasPlanStarted());
				Assert.Equal(0, manager.GetCurrentWeekID());
				Assert.Equal(DateTime.Today, manager.GetStartDate());
				Assert.NotNull(manager.GetNextExercise());
				Assert.True(((GameObject)Get(screen.Weeks[0], "activeWeekContainer")).activeSelf);	// the plan page shows this week active

				// Two frames for the save, then a reboot reads the start date back.
				Frames(2);
				scene.Boot();
				Assert.Equal(DateTime.Today, SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState().StartDate);
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}

		[Fact]
		public void TheWidgetsShowExercisesMinutesAndDaysLeftAndFollowThePlan()
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = PlanScene.Boot(scene);
				// Week 0 holds two exercises totalling six minutes, two for the first and four for
				// the second.
				manager.AddExercise(0, ExerciseManager.ExerciseGroup.FlexionLateral, 2, 2, 0);
				manager.AddExercise(0, ExerciseManager.ExerciseGroup.TwistBow, 2, 4, 0);
				// An empty second week makes the plan two weeks long.
				manager.AddExerciseWeek();

				GameObject widgets = Object("Widgets", null, false);
				PersonalPlanMinutesLeft minutes = widgets.AddComponent<PersonalPlanMinutesLeft>();
				UILabel minutesLabel = Object("Minutes", widgets.transform).AddComponent<UILabel>();
				UISprite minutesBar = Object("Bar", widgets.transform).AddComponent<UISprite>();
				Set(minutes, "uiLabel", minutesLabel);
				Set(minutes, "m_progressBar", minutesBar);
				PersonalPlanDaysLeft days = widgets.AddComponent<PersonalPlanDaysLeft>();
				UILabel daysLabel = Object("Days", widgets.transform).AddComponent<UILabel>();
				Set(days, "uiLabel", daysLabel);
				// Each key is set to its own name, so the label shows which case the widget chose.
				foreach (string key in new[] { "notStartedKey", "daysUntilKey", "oneDayUntilKey", "noDaysUntilKey", "daysLeftKey", "oneDayLeftKey", "noDaysLeftKey" })
					Set(days, key, key);
				PersonalPlanExercisesLeft exercises = widgets.AddComponent<PersonalPlanExercisesLeft>();
				UILabel exercisesLabel = Object("Exercises", widgets.transform).AddComponent<UILabel>();
				Set(exercises, "uiLabel", exercisesLabel);
				Set(exercises, "key", "GOAL_PERIOD_HOURMIN");
				widgets.SetActive(true);
				Frames(1);
				Assert.Equal("notStartedKey", daysLabel.text);
				// Before the plan starts no minutes are counted.
				Assert.Equal("0", minutesLabel.text);

				// Scheduled for tomorrow, then started today: the labels follow the plan's PlanChanged.
				manager.StartPlan(DateTime.Today.AddDays(1));
				Assert.Equal("oneDayUntilKey", daysLabel.text);
				manager.StartPlan(DateTime.Today);
				Assert.Equal("daysLeftKey", daysLabel.text);	// two weeks: 13 days after today
				Assert.Equal(13, manager.GetDaysLeft());
				// All six minutes of the current week are left.
				Assert.Equal("6", minutesLabel.text);
				// Nothing done yet, so the bar is empty.
				Assert.Equal(0f, minutesBar.fillAmount);

				// The first exercise done: 4 of 6 minutes left, one of two exercises in the week.
				manager.GetNextExercise().Complete(120);
				// Completing alone does not refresh the widgets; CallPlanChanged notifies them.
				manager.CallPlanChanged();
				Assert.Equal("4", minutesLabel.text);
				// Two of six minutes done fills the bar to a third, compared to three decimals.
				Assert.Equal(1f / 3f, minutesBar.fillAmount, 3);
				widgets.SetActive(false);
				// Reactivating makes the exercises widget write its label again, now with one of
				// the week's two exercises done.
				widgets.SetActive(true);
				Assert.Equal("1 h 2 min", exercisesLabel.text);	// "{0} h {1} min": done, of all in the week
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}
	}
}
