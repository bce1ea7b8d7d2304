/*
 * Each test boots the start scene, adds a validated profile and unlocks a set of houses. It then
 * builds the creator screen inactive, wires every field the creator reads, and activates it so the
 * creator's start-up logic sees the whole screen. The first test follows a play list from the
 * creator through StartCurrentExercise to the results handler. That sets the static
 * Global.ms_doingPlayList, which the finally block clears so later tests in the shared engine host
 * don't see it. The second test checks the unlock rule and the cheat that lifts it.
 */
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Games.MiniGameScene;

namespace Valedo.Tests.Game.Games
{
	// The play-list creator screen (length and count choices, village toggles, Play) and the play-list part of the results
	// screen, built as the screens hold them; each action list sets a label, so a test sees which ran.
	[Collection("EngineHost")]
	public class PlayListTests
	{
		/// <summary>
		/// The first test unlocks all five groups and the second only the first four, so the two
		/// tests differ only in this count.
		/// </summary>
		static readonly ExerciseManager.ExerciseGroup[] Played = {
			ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.ExerciseGroup.TwistBow, ExerciseManager.ExerciseGroup.PelvisLateralTilt,
			ExerciseManager.ExerciseGroup.FlexionLateral, ExerciseManager.ExerciseGroup.FlexionSagittal };

		/// <summary>
		/// The list object sits under the label and its NGUILabelSetText writes `says` into `ran`,
		/// so after any actions run, ran.text names the list that ran last.
		/// </summary>
		static GameObject List(UILabel ran, string says)
		{
			GameObject list = Object("Actions " + says, ran.transform);
			NGUILabelSetText set = list.AddComponent<NGUILabelSetText>();
			set.m_label = ran;
			set.m_text = says;
			return list;
		}

		/// <summary>
		/// startsActive rather than value sets the starting state, which the toggle applies once
		/// its object becomes active with the screen.
		/// </summary>
		static UIToggle Toggle(string name, Transform parent, bool on)
		{
			UIToggle toggle = With<UIToggle>(name, parent);
			toggle.startsActive = on;
			return toggle;
		}

		[Fact]
		public void APlayListOfTheChosenCountAndLengthIsDrawnFromThePlayedVillagesAndPlayedGameAfterGame()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				// Unlocking a house is what makes its village count as played for the creator.
				foreach (ExerciseManager.ExerciseGroup group in Played) profile.m_exercises.UnlockHouse(group);
				// Only the houses whose tutorial was seen give games
				profile.m_exercises.SetHouseTutorialViewed(ExerciseManager.ExerciseGroup.TwistTorso);
				profile.m_exercises.SetHouseTutorialViewed(ExerciseManager.ExerciseGroup.FlexionLateral);

				// The screen is created inactive so every reference below is set before the
				// creator's activation code runs.
				GameObject screen = Object("PlayListCreator", null, false);
				UILabel ran = With<UILabel>("Ran", screen.transform);
				PlayListCreator creator = With<PlayListCreator>("Creator", screen.transform);
				creator.m_unlockActions = List(ran, "unlocked");
				creator.m_tutorialActions = List(ran, "tutorial");
				creator.m_lengthChoice = With<NGUIChoice>("Length", screen.transform);
				creator.m_countChoice = With<NGUIChoice>("Count", screen.transform);
				creator.m_totalLabel = With<UILabel>("Total", screen.transform);
				creator.m_toggleGamesNormal = Toggle("Normal", screen.transform, true);
				creator.m_toggleGamesKneeling = Toggle("Kneeling", screen.transform, true);
				creator.m_toggleGamesSitting = Toggle("Sitting", screen.transform, false);
				creator.m_interactableGamesNormal = creator.m_toggleGamesNormal.gameObject.AddComponent<UIInteractable>();
				creator.m_interactableGamesKneeling = creator.m_toggleGamesKneeling.gameObject.AddComponent<UIInteractable>();
				creator.m_interactableGamesSitting = creator.m_toggleGamesSitting.gameObject.AddComponent<UIInteractable>();
				creator.m_interactablePlay = With<UIInteractable>("Play", screen.transform);
				// Activating the screen runs the creator's set-up, and the two frames let the
				// toggles and choices apply their starting states.
				screen.SetActive(true);
				Frames(2);

				// Five villages played: the creator unlocks (once) and offers 3 games of 3 minutes; no kneeling village played
				Assert.True(creator.PlayListAvailable());
				Assert.Equal("unlocked", ran.text);
				Assert.True(profile.m_data.GetValue("ExercisePlayListCreationUnlocked", false));
				// The total is games times minutes: the default 3 games of 3 minutes give 9, and
				// after the choices below, 2 games of 4 minutes give 8.
				Assert.Equal("9", creator.m_totalLabel.text);
				Assert.False(creator.m_interactableGamesKneeling.interactable);
				Assert.False(creator.m_toggleGamesKneeling.value);
				Assert.True(creator.m_interactablePlay.interactable);
				creator.PlayTutorial();
				Assert.Equal("tutorial", ran.text);

				// The player picks 2 games of 4 minutes, then switches off the normal villages: nothing to play
				creator.m_countChoice.value = 0;
				creator.m_lengthChoice.value = 2;
				Assert.Equal("8", creator.m_totalLabel.text);
				// With normal off, kneeling never played and sitting off, no village group is
				// left, so Play turns non-interactable.
				creator.m_toggleGamesNormal.value = false;
				Assert.False(creator.m_interactablePlay.interactable);
				creator.m_toggleGamesNormal.value = true;
				Assert.True(creator.m_interactablePlay.interactable);

				try
				{
					// This sets Global.ms_doingPlayList and the current exercise, so the
					// try/finally resets the flag even if an assert fails.
					creator.StartPlaylist();
					ExerciseManager exercises = ExerciseManager.Instance;
					Assert.True(Global.ms_doingPlayList);
					Assert.True(Object("InGame", null).AddComponent<QueryPlayList>().IsUsingPlaylist());
					var first = exercises.CurrentExerciseGroup;
					// Only the two houses whose tutorial was viewed can be drawn.
					Assert.Contains(first, new[] { ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.ExerciseGroup.FlexionLateral });
					Assert.Equal(4, exercises.CurrentExerciseLengthMinutes);
					GameObject play = Object("PlayActions");	// the Play button's list starts the first game
					play.AddComponent<StartCurrentExercise>();
					ActionListManager.Execute(play);
					// StartCurrentExercise opens a session game named after the current exercise
					// mode.
					Assert.Equal(exercises.CurrentExerciseMode.ToString(), SaveGameManager.Instance.CurrentSessionGame.m_gameName);

					// The results screen after each game shows the play-list buttons and goes on to the next game, then ends
					GameObject results = Object("Results", null, false);
					ResultPlayListHandler handler = With<ResultPlayListHandler>("PlayList", results.transform);
					handler.m_playListObjects = new[] { Object("Continue", results.transform, false) };
					handler.m_normalObjects = new[] { Object("Village", results.transform) };
					handler.m_continueActions = List(ran, "next game");
					handler.m_completeActions = List(ran, "play list done");
					handler.m_abortActions = List(ran, "aborted");
					// On activation the handler shows the play-list objects and hides the village
					// ones, because a play list is running.
					results.SetActive(true);
					Assert.True(handler.m_playListObjects[0].activeSelf);
					Assert.False(handler.m_normalObjects[0].activeSelf);

					// With two games chosen, the first call moves to the second game and the
					// second call finds the list finished and runs the complete actions.
					handler.ContinuePlayList();
					Assert.Equal("next game", ran.text);
					Assert.Contains(exercises.CurrentExerciseGroup, new[] { ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.ExerciseGroup.FlexionLateral });
					handler.ContinuePlayList();
					Assert.Equal("play list done", ran.text);
					// Aborting still runs its own actions, and afterwards no play list exists.
					handler.AbortPlayList();
					Assert.Equal("aborted", ran.text);
					Assert.False(exercises.PlayListExists());
				}
				finally
				{
					Global.ms_doingPlayList = false;	// as the village does on the way back
				}
			}
		}

		[Fact]
		public void FewerThanFivePlayedVillagesKeepThePlayListLockedUnlessTheCheatUnlocksAll()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				// Four played houses, one short of the five that unlocked the creator in the first
				// test.
				for (int i = 0; i < 4; i++) profile.m_exercises.UnlockHouse(Played[i]);

				GameObject screen = Object("PlayListCreator", null, false);
				UILabel ran = With<UILabel>("Ran", screen.transform);
				PlayListCreator creator = With<PlayListCreator>("Creator", screen.transform);
				creator.m_unlockActions = List(ran, "unlocked");
				creator.m_lengthChoice = With<NGUIChoice>("Length", screen.transform);
				creator.m_countChoice = With<NGUIChoice>("Count", screen.transform);
				creator.m_totalLabel = With<UILabel>("Total", screen.transform);
				creator.m_toggleGamesNormal = Toggle("Normal", screen.transform, true);
				creator.m_toggleGamesKneeling = Toggle("Kneeling", screen.transform, false);
				creator.m_toggleGamesSitting = Toggle("Sitting", screen.transform, false);
				creator.m_interactableGamesKneeling = With<UIInteractable>("KneelingOn", screen.transform);
				creator.m_interactableGamesSitting = With<UIInteractable>("SittingOn", screen.transform);
				creator.m_interactablePlay = With<UIInteractable>("Play", screen.transform);
				screen.SetActive(true);
				Frames(2);
				Assert.False(creator.PlayListAvailable());
				Assert.NotEqual("unlocked", ran.text);
				Assert.False(profile.m_data.GetValue("ExercisePlayListCreationUnlocked", false));

				// Toggling the screen off and on runs the creator's activation check again, this
				// time with the cheat set.
				profile.m_settings.CheatUnlockAll = true;
				screen.SetActive(false);
				screen.SetActive(true);
				Assert.True(creator.PlayListAvailable());
				Assert.Equal("unlocked", ran.text);

				creator.StartPlaylist();	// no village tutorial seen yet: nothing to draw from, no play list
				Assert.False(Global.ms_doingPlayList);
				Assert.False(ExerciseManager.Instance.PlayListExists());
			}
		}
	}
}
