using System;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Exercises
{
	// The village hub scene: the rotation system with its camera pivot, the houses around it and the action lists it runs
	// (each sets a label, so a test sees which ran).
	sealed class VillageScene
	{
		public GameObject m_root = Object("Village", null, false);
		public VillageRotationSystem m_system;
		public Transform m_pivot;
		public UILabel m_ran;

		public VillageScene()
		{
			m_ran = Object("Ran", m_root.transform).AddComponent<UILabel>();
			m_system = Object("VillageRotationSystem", m_root.transform).AddComponent<VillageRotationSystem>();
			m_pivot = Object("Pivot", m_root.transform).transform;
			Camera camera = Object("Camera", m_pivot).AddComponent<Camera>();
			camera.transform.localPosition = new Vector3(0f, 0f, -10f);
			m_system.m_dragRotateTransform = m_pivot;
			m_system.m_startRotatingActionList = List("start rotating");
			m_system.m_stopRotatingActionList = List("stop rotating");
			m_system.m_activateUIActionList = List("ui on");
			m_system.m_deactivateUIActionList = List("ui off");
			m_system.m_showStoryActionList = List("story");
			m_system.m_showResultsActionList = List("results");
			m_system.m_onClickHouseActionList = List("house");
			m_system.m_onClickHouseTutorialActionList = List("house tutorial");
			m_system.m_onClickLockedHouseActionList = List("locked");
			m_system.m_onClickLockedAsGuestHouseActionList = List("locked as guest");
			m_system.m_unlockHouseActionList = List("unlocked");
			m_system.m_romReminderActionList = List("rom reminder");
			m_system.m_showTutorialActionLists = new[] { List("tutorial 0"), List("tutorial 1"), List("tutorial 2") };
			m_system.m_hideTutorialActionLists = new[] { List("tutorial 0 off"), List("tutorial 1 off"), List("tutorial 2 off") };
		}

		public GameObject List(string says)
		{
			GameObject list = Object("Actions " + says, m_root.transform);
			NGUILabelSetText set = list.AddComponent<NGUILabelSetText>();
			set.m_label = m_ran;
			set.m_text = says;
			return list;
		}

		/// <summary>A house at the given view angle (degrees the pivot turns to face it), with its level animations.</summary>
		public VillageHouse House(ExerciseManager.ExerciseGroup group, float viewAngle)
		{
			float direction = (90f - viewAngle) * Mathf.Deg2Rad;
			GameObject go = Object("House " + group, m_root.transform);
			go.transform.position = new Vector3(Mathf.Cos(direction), 0f, Mathf.Sin(direction)) * 10f;
			Animation stack = Object("Stack", go.transform).AddComponent<Animation>();
			for (int level = 0; level <= 6; level++)
				foreach (string suffix in new[] { "", "up", "down" })
					stack.AddClip(new AnimationClip { name = "level" + level + suffix, length = 0.5f }, "level" + level + suffix);
			Object("Mesh", stack.transform).AddComponent<SkinnedMeshRenderer>();
			GameObject fence = Object("Fence", go.transform);
			fence.AddComponent<MeshRenderer>();
			VillageHouse house = go.AddComponent<VillageHouse>();
			house.m_exerciseGroup = group;
			house.m_villageSystem = m_system;
			house.m_lockedFence = fence;
			house.m_finishedFlag = Object("Flag", go.transform, false);
			return house;
		}

		public void FlexionAndTwistHouses()
		{
			House(ExerciseManager.ExerciseGroup.FlexionLateral, 2f);
			House(ExerciseManager.ExerciseGroup.FlexionSagittal, 0f);
			House(ExerciseManager.ExerciseGroup.FlexionCombined, -2f);
			House(ExerciseManager.ExerciseGroup.TwistTorso, 122f);
			House(ExerciseManager.ExerciseGroup.TwistBow, 120f);
			House(ExerciseManager.ExerciseGroup.TwistCombined, 118f);
		}

		public static void Profile(bool guest = false)
		{
			if (!guest)
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_shownStory = true;
			SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_lastRemindDate = DateTime.Now;
		}

		public static SaveSessionGame Completed(ExerciseManager.ExerciseMode mode)
		{
			ExerciseManager.Instance.CurrentExerciseMode = mode;
			SaveSessionGame game = SaveGameManager.Instance.StartNewSessionGame();
			game.m_endReason = SaveSessionGame.EndReason.Complete;
			game.m_whenCompleted = DateTime.Now;
			SaveGameManager.Instance.EndSessionGame();
			return game;
		}

		public static bool Until(Func<bool> condition, int frames = 500)
		{
			for (int i = 0; i < frames && !condition(); i++) Frames(1);
			return condition();
		}
	}

	[Collection("EngineHost")]
	public class VillageTests
	{
		static ExerciseManager.ExerciseGroupTableEntry Group(ExerciseManager.ExerciseGroup group) { return ExerciseManager.Instance.ExerciseGroupData(group); }

		[Fact]
		public void HousesUnlockByTheirRulesGrowAndAnUnlockRunsTheUnlockActions()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile();
				Group(ExerciseManager.ExerciseGroup.FlexionLateral).m_startsUnlocked = true;
				Group(ExerciseManager.ExerciseGroup.FlexionSagittal).m_requiresPlayToUnlock = new[] { ExerciseManager.ExerciseGroup.FlexionLateral };
				VillageScene.Completed(ExerciseManager.ExerciseMode.FlexionLateralPrecision1);
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				var village = new VillageScene();
				VillageHouse lateral = village.House(ExerciseManager.ExerciseGroup.FlexionLateral, 2f);
				VillageHouse sagittal = village.House(ExerciseManager.ExerciseGroup.FlexionSagittal, 0f);
				sagittal.m_heightOffset = 2;
				VillageHouse combined = village.House(ExerciseManager.ExerciseGroup.FlexionCombined, -2f);
				village.m_root.SetActive(true);
				Frames(2);

				SaveProfileExercises exercises = SaveGameManager.Instance.ActiveSaveProfile.m_exercises;
				Assert.False(lateral.IsLocked);
				Assert.True(sagittal.IsLocked);	// as saved, until the house checks its rules a moment later
				Assert.True(VillageScene.Until(() => !sagittal.IsLocked));	// its required group was played
				Assert.True(combined.IsLocked);
				Assert.True(combined.m_lockedFence.activeSelf);
				Assert.False(sagittal.m_lockedFence.activeSelf);
				Assert.Equal(3, exercises.GetHouseHeight(ExerciseManager.ExerciseGroup.FlexionSagittal));	// level 1 and its offset
				Assert.Equal(0, exercises.GetHouseHeight(ExerciseManager.ExerciseGroup.FlexionCombined));
				Assert.NotEqual(DateTime.MinValue, exercises.GetHouseUnlockTime(ExerciseManager.ExerciseGroup.FlexionSagittal));
				Assert.Equal(DateTime.MinValue, exercises.GetHouseUnlockTime(ExerciseManager.ExerciseGroup.FlexionCombined));
				Animation stack = sagittal.GetComponentInChildren<Animation>();
				Assert.True(stack.IsPlaying("level1up"));	// grows a level at a time
				Assert.True(VillageScene.Until(() => stack.IsPlaying("level2up")));
				Assert.True(VillageScene.Until(() => stack.IsPlaying("level3")));
				Assert.True(VillageScene.Until(() => village.m_ran.text == "unlocked"));
				Assert.Equal(ExerciseManager.ExerciseGroup.FlexionSagittal, ExerciseManager.Instance.CurrentExerciseGroup);

				// Unlock-all (the cheat) opens the last house as the village runs
				SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll = true;
				Assert.True(VillageScene.Until(() => !combined.IsLocked));
				Assert.False(combined.m_lockedFence.activeSelf);
				Assert.True(combined.HouseHeight >= 1);
			}
		}

		[Fact]
		public void AHouseLockedAsGuestStaysLockedForAGuestAndItsClickSaysSo()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile(guest: true);
				Group(ExerciseManager.ExerciseGroup.FlexionLateral).m_startsUnlocked = true;
				Group(ExerciseManager.ExerciseGroup.FlexionLateral).m_alwaysLockedAsGuest = true;
				var village = new VillageScene();
				VillageHouse lateral = village.House(ExerciseManager.ExerciseGroup.FlexionLateral, 0f);
				village.m_root.SetActive(true);
				Frames(2);
				Assert.True(lateral.IsLocked);
				village.m_system.SelectHouse(lateral, false);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "locked as guest"));
			}
		}

		[Fact]
		public void DraggingTurnsTheVillageToTheNearestGroupAndAHouseClickRunsItsTutorialOnce()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile();
				foreach (ExerciseManager.ExerciseGroup group in new[] { ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.ExerciseGroup.TwistBow, ExerciseManager.ExerciseGroup.FlexionLateral })
					Group(group).m_startsUnlocked = true;
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				var village = new VillageScene();
				village.FlexionAndTwistHouses();
				village.m_root.SetActive(true);
				Frames(2);
				Assert.Equal(0f, Mathf.DeltaAngle(village.m_pivot.eulerAngles.y, 0f), 1);

				village.m_system.SendMessage("OnDrag", new Vector2(-800f, 0f));	// a swipe of 120 degrees
				Assert.Equal("start rotating", village.m_ran.text);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "stop rotating"));
				Assert.Equal(ExerciseManager.VillageExerciseGroup.Twist, ExerciseManager.Instance.CurrentVillageGroup);
				Assert.True(VillageScene.Until(() => Mathf.Abs(Mathf.DeltaAngle(village.m_pivot.eulerAngles.y, 120f)) < 1f));

				VillageHouse bow = Array.Find(UnityEngine.Object.FindObjectsOfType<VillageHouse>(), h => h.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistBow);
				bow.HouseHeight = 2;
				bow.SendMessage("OnClick");
				Assert.True(VillageScene.Until(() => village.m_ran.text == "house tutorial"));
				Assert.Equal(ExerciseManager.ExerciseGroup.TwistBow, ExerciseManager.Instance.CurrentExerciseGroup);
				Assert.True(SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseTutorialViewed(ExerciseManager.ExerciseGroup.TwistBow));
				bow.SendMessage("OnClick");
				Assert.True(VillageScene.Until(() => village.m_ran.text == "house"));
			}
		}

		[Fact]
		public void AnOverlayPausesTheVillageAndClosingItResumes()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile();
				var village = new VillageScene();
				village.FlexionAndTwistHouses();
				StretchManager stretch = UnityEngine.Object.FindObjectOfType<StretchManager>();
				village.m_root.SetActive(true);
				Frames(2);
				Assert.True(AchievementManager.Instance.AllowTesting);
				Assert.True(stretch.AllowTesting);

				GameObject open = village.List("overlay open");
				open.AddComponent<EnableVillageRotationSystem>().m_enable = false;
				ActionListManager.Execute(open);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "ui off"));
				Assert.True(Global.IsPaused());
				Assert.False(village.m_system.IsActive());
				Assert.False(AchievementManager.Instance.AllowTesting);
				Assert.False(stretch.AllowTesting);
				float angle = village.m_pivot.eulerAngles.y;
				village.m_system.SendMessage("OnDrag", new Vector2(-800f, 0f));	// no turning under the overlay
				Frames(10);
				Assert.Equal(angle, village.m_pivot.eulerAngles.y);

				GameObject close = village.List("overlay closed");
				close.AddComponent<EnableVillageRotationSystem>().m_enable = true;
				ActionListManager.Execute(close);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "ui on"));
				Assert.False(Global.IsPaused());
				Assert.True(village.m_system.IsActive());
				Assert.True(AchievementManager.Instance.AllowTesting);
				Assert.True(stretch.AllowTesting);
			}
		}

		[Fact]
		public void TheFirstVisitTellsTheStoryThenResultsAndTheVillageTutorialsFollowInTurn()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile();
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				profile.m_settings.m_shownStory = false;
				var first = new VillageScene();
				first.FlexionAndTwistHouses();
				first.m_root.SetActive(true);
				Frames(1);
				Assert.Equal("story", first.m_ran.text);
				Assert.True(profile.m_settings.m_shownStory);
				UnityEngine.Object.Destroy(first.m_root);
				Frames(1);

				Global.ms_showResultsScreen = true;	// back from a game
				var village = new VillageScene();
				village.FlexionAndTwistHouses();
				village.m_root.SetActive(true);
				Frames(1);
				Assert.Equal("results", village.m_ran.text);
				Assert.False(Global.ms_showResultsScreen);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "tutorial 0"));
				village.m_system.HideTutorial(0);
				Assert.Equal(1, profile.m_settings.m_nextVillageTutorialIndex);
				Assert.True(VillageScene.Until(() => village.m_ran.text == "tutorial 1"));
				village.m_system.HideTutorial(0);	// not the one shown: ignored
				Assert.Equal(1, profile.m_settings.m_nextVillageTutorialIndex);
			}
		}

		// Reminded to measure again when the last measurement (or reminder) is over a month old, or after two hours of
		// training since; never a guest.
		[Theory]
		[InlineData(false, 40, 0, true)]
		[InlineData(false, 10, 0, false)]
		[InlineData(false, 10, 25, true)]
		[InlineData(true, 40, 0, false)]
		public void TheVillageRemindsToMeasureTheRangeOfMotionAgain(bool guest, int daysSinceMeasured, int gamesOfSixMinutes, bool reminded)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				VillageScene.Profile(guest);
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				profile.m_romInfo.m_lastRemindDate = DateTime.MinValue;
				profile.m_romInfo.m_romHistory.Add(new SaveProfileROMHistoryInfo { m_timeStamp = DateTime.Now.AddDays(-daysSinceMeasured) });
				for (int i = 0; i < gamesOfSixMinutes; i++)
				{
					VillageScene.Completed(ExerciseManager.ExerciseMode.FlexionLateralPrecision1).m_selectedLengthSeconds = 360f;
				}
				var village = new VillageScene();
				village.FlexionAndTwistHouses();
				village.m_root.SetActive(true);
				Assert.Equal(reminded, VillageScene.Until(() => village.m_ran.text == "rom reminder", 250));
				Assert.Equal(reminded, profile.m_romInfo.m_lastRemindDate > DateTime.Now.AddMinutes(-5));
			}
		}
	}
}
