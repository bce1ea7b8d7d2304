/*
 * Drives the personal plan screen built by PlanScene through an active plan, edit mode, week
 * deletion, a completed plan and the exercise information panel. Each test boots a StartScene,
 * plans exercises through PersonalPlanManager, activates the screen and runs a frame, then works
 * the tiles and popups as a player would. Results are checked on the screen's widgets, on the
 * manager, on the saved planner state after a reboot, and on the scene log, which must show no
 * exception.
 */
using System;
using System.Linq;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Plan
{
	[Collection("EngineHost")]
	public class PlanScreenTests
	{
		/// <summary>
		/// Read again on every access, so after a restart or a new plan it gives the current state.
		/// </summary>
		static PlannerState Plan { get { return SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState(); } }

		/// <summary>
		/// The field must hold a GameObject; activeSelf counts the object's own flag, even when a
		/// parent is inactive.
		/// </summary>
		static bool Shown(object owner, string field) { return ((GameObject)Get(owner, field)).activeSelf; }

		static string Title(GUIExercise tile) { return ((UILabel)Get(tile, "title")).text; }

		// Two weeks planned, started today: this week holds FlexionLateral (2 min) and TwistBow (3 min), next week PelvisCombined.
		static PersonalPlanManager StartedPlan(StartScene scene, bool guest = false)
		{
			// The manager must exist before any exercise is added.
			PersonalPlanManager manager = PlanScene.Boot(scene, guest);
			manager.AddExercise(0, ExerciseManager.ExerciseGroup.FlexionLateral, 2, 2, 0);
			manager.AddExercise(0, ExerciseManager.ExerciseGroup.TwistBow, 3, 3, 0);
			// Exercises added after this call go into week 1.
			manager.AddExerciseWeek();
			manager.AddExercise(1, ExerciseManager.ExerciseGroup.PelvisCombined);
			manager.StartPlan(DateTime.Today);
			return manager;
		}

		[Fact]
		public void TheOverviewShowsTheWeeksAndTheSelectedWeeksExercisesAndContinuesWithTheNextOne()
		{
			using (var scene = new StartScene())
			{
				StartedPlan(scene);
				var screen = new PlanScreen();
				// Activating the root before the frame lets every panel set itself up from the
				// started plan.
				screen.m_root.SetActive(true);
				Frames(1);

				// The title carries the profile name added by Boot.
				Assert.Equal("Personal plan of Anna", ((UILabel)Get(screen.m_plan, "Title")).text);
				Assert.True(Shown(screen.m_plan, "continueButton"));
				Assert.False(Shown(screen.m_plan, "setStartDateButton"));
				Assert.True(Shown(screen.m_plan, "headerStopPlanButton"));
				Assert.False(Shown(screen.m_plan, "explenationPanel"));
				Assert.Equal(2, screen.Weeks.Count);
				// Only the current week, week 0, is marked active.
				Assert.True(Shown(screen.Weeks[0], "activeWeekContainer"));
				Assert.False(Shown(screen.Weeks[1], "activeWeekContainer"));
				// Titles come localized, in the order the exercises were added.
				Assert.Equal(new[] { "Side bend", "Bow" }, screen.Exercises.Select(Title));

				// Next week's tile: its exercise list; an exercise tile: the information panel.
				PlanScreen.Tap(screen.Weeks[1]);
				Assert.Equal(new[] { "Pelvis circles" }, screen.Exercises.Select(Title));
				// Selecting another week clears the first week's selection sprite.
				Assert.False(((UISprite)Get(screen.Weeks[0], "weekSelected")).gameObject.activeSelf);
				// The information panel stays hidden until an exercise tile is tapped.
				Assert.False(screen.m_information.gameObject.activeSelf);
				PlanScreen.Tap(screen.Exercises[0]);
				Assert.True(screen.Exercises[0].IsSelected);
				Assert.True(screen.m_information.gameObject.activeSelf);
				Assert.Equal("Tilt your pelvis sideways and forward and back, keeping your upper body still.", ((UILabel)Get(screen.m_information, "descriptionLabel")).text);

				// Continue: the first exercise of this week is loaded, played from the plan.
				screen.m_plan.ContinuePlan();
				// The loaded exercise is this week's first, with its two minutes.
				Assert.Equal(ExerciseManager.ExerciseGroup.FlexionLateral, ExerciseManager.Instance.CurrentExerciseGroup);
				Assert.Equal(2, ExerciseManager.Instance.CurrentExerciseLengthMinutes);
				Assert.True(Global.m_playingFromPersonalPlanner);
				// Up to 600 frames of 0.05 s, thirty seconds of game time, for the level load to
				// finish.
				for (int i = 0; i < 600 && Application.loadedLevelName != "In-Game"; i++) Frames(1, 0.05f);
				Assert.Equal("In-Game", Application.loadedLevelName);
				// Clears the static flag so later tests do not start in planner play.
				Global.m_playingFromPersonalPlanner = false;
				// On failure the whole scene log serves as the message.
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}
		[Theory]
		[InlineData(false)]
		[InlineData(true)]	// the guest's picker keeps the exercises that are always locked for guests greyed and shut
		public void InEditModeThePickerAddsExercisesToTheSelectedWeekAndTheirDeleteButtonRemovesThem(bool guest)
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = PlanScene.Boot(scene, guest);
				// Set before the screen is built, so the picker sees TwistBow as locked for
				// guests.
				ExerciseManager.Instance.ExerciseGroupData(ExerciseManager.ExerciseGroup.TwistBow).m_alwaysLockedAsGuest = true;
				var screen = new PlanScreen();
				screen.m_root.SetActive(true);
				Frames(1);
				Assert.True(Shown(screen.m_plan, "explenationPanel"));	// nothing planned yet
				Assert.True(Shown(screen.m_plan, "setStartDateButton"));

				screen.m_plan.EnableEditMode();
				Frames(1);
				// The guest has no name, so the title ends after "of ".
				Assert.Equal(guest ? "Edit the personal plan of " : "Edit the personal plan of Anna", ((UILabel)Get(screen.m_plan, "Title")).text);
				Assert.False(Shown(screen.m_plan, "explenationPanel"));
				Assert.True(screen.m_picker.gameObject.activeSelf);
				// The picker holds one button for each SortedExerciseGroup value.
				Assert.Equal(Enum.GetValues(typeof(ExerciseManager.SortedExerciseGroup)).Length, screen.PickerButtons.Count);
				GUIExerciseButton twistBow = screen.PickerButtons.Single(b => b.Group == ExerciseManager.ExerciseGroup.TwistBow);
				// Only the guest sees TwistBow greyed, in the colour PlanScene gave the button
				// template.
				Assert.Equal(guest, ((UISprite)Get(twistBow, "icon")).color == Color.gray);

				PlanScreen.Tap(screen.PickerButtons.Single(b => b.Group == ExerciseManager.ExerciseGroup.FlexionLateral));
				// For the guest this tap adds nothing, which is why the expected lists are
				// shorter.
				PlanScreen.Tap(twistBow);
				string[] expected = guest ? new[] { "FlexionLateral" } : new[] { "FlexionLateral", "TwistBow" }, titles = guest ? new[] { "Side bend" } : new[] { "Side bend", "Bow" };
				Assert.Equal(expected, manager.GetExercises(0).Select(e => e.ExerciseGroup.ToString()));
				Assert.Equal(titles, screen.Exercises.Select(Title));
				Assert.True(Shown(screen.Exercises[0], "deleteButton"));

				// Deleting the first tile leaves the rest: TwistBow for a profile, nothing for the
				// guest.
				screen.Exercises[0].DeleteButton();
				Assert.Equal(expected.Skip(1), manager.GetExercises(0).Select(e => e.ExerciseGroup.ToString()));
				Assert.Equal(titles.Skip(1), screen.Exercises.Select(Title));
				Assert.True(screen.m_picker.gameObject.activeSelf);	// back to the picker

				screen.m_plan.DisableEditMode();
				Assert.False(screen.m_picker.gameObject.activeSelf);
				// Two frames give the plan time to save, before the reboot reads it back from the
				// save.
				Frames(2);
				scene.Boot();	// saved
				// One exercise remains for a profile, none for the guest.
				Assert.Equal(expected.Length - 1, SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState().GetTotalExercises());
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}

		[Fact]
		public void AComingWeekIsDeletedThroughItsPopupButTheCurrentAndTheLastWeekStay()
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = StartedPlan(scene);
				// A third, empty week follows PelvisCombined's week.
				manager.AddExerciseWeek();
				var screen = new PlanScreen();
				screen.m_root.SetActive(true);
				screen.m_plan.EnableEditMode();
				Frames(1);
				// The current week has no delete button; both coming weeks have one.
				Assert.Equal(new[] { false, true, true }, screen.Weeks.Select(w => Shown(w, "deleteButton")));

				// Opens the confirmation popup through the plan's delete-week action list.
				screen.Weeks[1].DeleteButton();
				Frames(1);
				Assert.True(screen.m_deleteWeekPopup.gameObject.activeSelf);
				// Confirming deletes week 1 and runs the close list that hides the popup.
				screen.m_deleteWeekPopup.DeleteWeek();
				Frames(1);
				Assert.False(screen.m_deleteWeekPopup.gameObject.activeSelf);
				// Three weeks become two, and the empty third week takes index 1.
				Assert.Equal(2, manager.GetNumberOfWeeks());
				Assert.Equal(2, screen.Weeks.Count);
				Assert.Empty(manager.GetExercises(1));	// PelvisCombined's week went
				Assert.Contains(Plan.GetChangeLogData().GetChanges(), c => c.Wording == PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_DELETE_WEEK);

				// A plan keeps at least one week.
				manager.RemoveExerciseWeek(1);
				// Week 0 is now the only week, and deleting it through the popup still leaves one.
				screen.Weeks[0].DeleteButton();
				screen.m_deleteWeekPopup.DeleteWeek();
				Assert.Equal(1, manager.GetNumberOfWeeks());
				Assert.Single(screen.Weeks);
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ACompletedPlanShowsItsPopupWhichRestartsThePlanOrBeginsANewOne(bool restart)
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = StartedPlan(scene);
				// Completes every planned exercise with its full length in seconds, so two minutes
				// become 120.
				foreach (PlannerExerciseWeekData week in Plan.GetData())
					foreach (PlannerExerciseData exercise in week.GetPlannedExercises())
						exercise.Complete(exercise.LengthInMinutes * 60);
				var screen = new PlanScreen();
				screen.m_root.SetActive(true);
				// The frame lets the plan find itself done and show the completed popup through
				// its action list.
				Frames(1);
				Assert.True(manager.IsPlanDone());
				Assert.True(screen.m_completedPopup.gameObject.activeSelf);
				Assert.True(Shown(screen.m_plan, "setStartDateButton"));

				// Restart keeps the planned exercises; NewPlan begins empty.
				if (restart) screen.m_completedPopup.RestartPlan();
				else screen.m_completedPopup.NewPlan();
				Frames(1);
				Assert.False(screen.m_completedPopup.gameObject.activeSelf);
				// The finished plan stays as the first planner state, and the new plan is the
				// second.
				Assert.Equal(2, SaveGameManager.Instance.ActiveSaveProfile.GetPlannerStates().Count);
				Assert.False(manager.IsPlanDone());
				Assert.False(manager.HasPlanBeenScheduled());
				Assert.Equal(0, manager.GetTotalNumberOfCompletedExercises(true));
				// A restart keeps all three exercises (two in week 0 and one in week 1) with none
				// completed.
				Assert.Equal(restart ? 3 : 0, manager.GetTotalExercises());
				Assert.Equal(restart ? new[] { "Side bend", "Bow" } : new string[0], screen.Exercises.Select(Title));
				// A new plan shows a single empty week.
				Assert.Equal(restart ? 2 : 1, screen.Weeks.Count);
				Assert.Equal(3, manager.GetAvailablePlanData().GetTotalCompletedExercises(true));	// the finished plan stays for the report
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}

		[Fact]
		public void TheInformationPanelEditsThePlannedExerciseAndItsPopupShowsTheExercise()
		{
			using (var scene = new StartScene())
			{
				PersonalPlanManager manager = StartedPlan(scene);
				var screen = new PlanScreen();
				screen.m_root.SetActive(true);
				Frames(1);
				// Tapping the second tile selects TwistBow in the information panel.
				PlanScreen.Tap(screen.Exercises[1]);
				PlannerExerciseData twistBow = manager.GetExercise(0, 1);
				NGUIChoice modes = (NGUIChoice)Get(screen.m_information, "choiceLabel");
				NGUIChoice time = (NGUIChoice)Get(screen.m_information, "timeChoiceGrid");
				UIProgressGrid difficulty = (UIProgressGrid)Get(screen.m_information, "difficultyGrid");
				Assert.Equal(ExerciseManager.Instance.GetNoofExerciseModesInExerciseGroup(ExerciseManager.ExerciseGroup.TwistBow), modes.choices.Count);
				// The panel shows the planned difficulty and length, both 3.
				Assert.Equal(3, difficulty.Value);
				Assert.Equal("3 min", time.text);
				Assert.Equal(ExerciseManager.ExerciseGroup.TwistBow, ExerciseManager.Instance.CurrentExerciseGroup);	// the movement tutor's

				// The grids' change callbacks: the plan takes the values and the started plan's changelog records them.
				difficulty.Value = 5;
				screen.m_information.UpdateDifficulty();
				// Choice 3 stands for five minutes, as the assertion below expects.
				time.value = 3;
				screen.m_information.UpdateLength();
				Assert.Equal(5, twistBow.Difficulty);
				Assert.Equal(5, twistBow.LengthInMinutes);
				// Each of the two updates adds one edit entry to the changelog.
				Assert.Equal(2, Plan.GetChangeLogData().GetChanges().Count(c => c.Topic == PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT));

				// A done exercise cannot be edited.
				manager.GetExercise(0, 0).Complete(120);
				PlanScreen.Tap(screen.Exercises[0]);
				// A done exercise hides its edit buttons.
				Assert.False(((GameObject[])Get(screen.m_information, "editButtons"))[0].activeSelf);
				difficulty.Value = 1;
				screen.m_information.UpdateDifficulty();
				// The update is refused, so the difficulty stays at the planned 2.
				Assert.Equal(2, manager.GetExercise(0, 0).Difficulty);

				// The tile's info button opens the popup on its exercise.
				PlanScreen.Tap(screen.Exercises[1].GetComponentInChildren<GUIExercisePopupButton>());
				Frames(1);
				Assert.True(screen.m_infoPopup.gameObject.activeSelf);
				Assert.Equal("Bow", ((UILabel)Get(screen.m_infoPopup, "titleLabel")).text);
				Assert.Equal("Stand straight and bow your upper body forward and back up, keeping your hips still.", ((UILabel)Get(screen.m_infoPopup, "scrollingDescriptionLabel")).text);
				// The popup's sprite name comes from Boot's naming, the group's name plus "Icon".
				Assert.Equal("TwistBowIcon", ((UISprite)Get(screen.m_infoPopup, "icon")).spriteName);
				Assert.False(scene.Logged("Exception"), string.Join("\n", scene.m_log));
			}
		}
	}
}
