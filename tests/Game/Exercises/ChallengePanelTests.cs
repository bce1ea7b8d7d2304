/*
 * Tests the challenge panel of the exercise set-up screen and the foot stand of an exercise group.
 * Panel builds an ExerciseChallengePopulator and fills its non-public references by field name
 * with labels, sprites and objects under the screen's root. It also points the populator at the
 * SetupScreen's difficulty, mode and length populators. The main test completes challenges one
 * after another, reopening the screen after each, and reads the description labels to follow which
 * challenge the panel offers next.
 */
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Exercises
{
	[Collection("EngineHost")]
	public class ChallengePanelTests
	{
		// The challenge panel of the set-up screen, over the screen's difficulty, length and mode choices
		sealed class Panel
		{
			public SetupScreen m_screen = new SetupScreen();
			public ExerciseChallengePopulator m_panel;
			public GameObject m_available;
			public UILabel m_description, m_lockedDescription;

			public Panel()
			{
				Transform root = m_screen.m_root.transform;
				// Open activates this object only after every reference below is in place.
				m_panel = Object("ChallengePanel", root, false).AddComponent<ExerciseChallengePopulator>();
				m_available = Object("Available", root);
				m_description = Label("Description");
				m_lockedDescription = Label("LockedDescription");
				Set(m_panel, "challengeAvailableRoot", m_available);
				Set(m_panel, "challengeUnavailableRoot", Object("Unavailable", root));
				Set(m_panel, "challengeTitleLabel", Label("Title"));
				Set(m_panel, "challengeDescriptionLabel", m_description);
				Set(m_panel, "challengeCompletedIcon", Object("Completed", root).AddComponent<UISprite>());
				Set(m_panel, "challengeNewIcon", Object("New", root).AddComponent<UISprite>());
				Set(m_panel, "challengeAcceptButton", Object("Accept", root));
				Set(m_panel, "challengeDeselectedBackground", Object("Deselected", root).AddComponent<UISprite>());
				Set(m_panel, "challengeSelectedBackground", Object("Selected", root).AddComponent<UISprite>());
				// An empty array leaves the panel no coloured widgets to tint.
				Set(m_panel, "colouredWidgets", new ChallengePopulatorColouredWidget[0]);
				Set(m_panel, "challengeNotAssigned", Label("NotAssigned"));
				Set(m_panel, "challengeLocked", Label("Locked"));
				Set(m_panel, "challengeLockedDescriptionLabel", m_lockedDescription);
				Set(m_panel, "gameDifficultyPopulator", m_screen.m_difficulty);
				Set(m_panel, "gameModePopulator", m_screen.m_mode);
				Set(m_panel, "gameLengthPopulator", m_screen.m_length);
				Set(m_panel, "startGameSessionButton", Object("Start", root));
			}

			/// <summary>
			/// Labels are parented under the screen root, so they switch on and off with the
			/// screen.
			/// </summary>
			UILabel Label(string name) { return Object(name, m_screen.m_root.transform).AddComponent<UILabel>(); }

			public void Open()
			{
				// The root comes first: the panel's object sits under it, so it is active in the
				// hierarchy only once both are switched on.
				m_screen.m_root.SetActive(true);
				m_panel.gameObject.SetActive(true);
			}
		}

		// From the start: a path exercise's set-up screen offers the challenge of its level 1; done, the screen opens at level 2 with
		// its challenge, level 3 locked; level 1 then offers the group's other level-1 challenges, then its replay challenges.
		[Fact]
		public void APathExerciseOffersItsLevelsChallengesInTurnThenReplayChallenges()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				ExerciseSetupTests.FlexionLateralModes(ExerciseManager.Instance);
				var panel = new Panel();
				panel.Open();
				NGUIChoice level = panel.m_screen.m_difficulty.DifficultyChoice;
				string replay = " Replay a challenge you have completed";
				// Accepted, played and met, as the flying game checks it each frame; the screen opens again
				void Done()
				{
					panel.m_panel.OnChallengeAcceptButton();
					SaveSessionGame game = SaveGameManager.Instance.StartNewSessionGame();
					// Setting the time on the line to the 30-second maximum meets the level-1
					// challenge, which the assertion confirms through the completion check the
					// game uses.
					game.m_timeOnLineSeconds = game.m_maximumTimeOnLineSeconds = 30f;
					ExerciseManager manager = ExerciseManager.Instance;
					Assert.True(manager.CheckChallengeForCompletion(game.m_challenge, 1, manager.CurrentExerciseMode, manager.CurrentExerciseGroup, manager.CurrentExerciseGroupData()));
					game.m_endReason = SaveSessionGame.EndReason.Complete;
					SaveGameManager.Instance.EndSessionGame();
					// Closing and reopening the root makes the screen repopulate for the progress
					// just saved.
					panel.m_screen.m_root.SetActive(false);
					panel.Open();
				}

				Assert.Equal("Fly along the line for 30 seconds", panel.m_description.text);
				Assert.True(panel.m_available.activeSelf);
				Done();
				// After the first completion the difficulty choice has moved to index 1, that is
				// level 2, whose challenge asks for 45 seconds.
				Assert.Equal(1, level.value);
				Assert.Equal("Fly along the line for 45 seconds", panel.m_description.text);
				level.value = 2;
				// Index 2 is level 3, still locked until level 2's challenge is done.
				Assert.Equal("Complete the challenge of level 2 first", panel.m_lockedDescription.text);
				level.value = 0;
				// Back at index 0 the panel offers a level-1 challenge of another mode, with the
				// replay suffix appended.
				Assert.Equal("Fly along the line for 30 seconds" + replay, panel.m_description.text);	// the second precision mode's
				Done();
				level.value = 0;
				Assert.Equal("Stay on the line for 10 seconds without a break" + replay, panel.m_description.text);
				Done();
				level.value = 0;
				// Once the level-1 mode challenges are used up, the replay challenge may be either
				// of two, so both descriptions are accepted.
				Assert.Contains(panel.m_description.text, new[] { "Score 1000 points" + replay, "Reach a combo of x2" + replay });
				Assert.True(ExerciseManager.Instance.CurrentExerciseChallenge().IsReplayChallenge);
			}
		}

		[Fact]
		public void AGroupWithoutFootStandOverridesIsPlayedStandingNormally()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				// A starting difficulty of 3 on the session game does not change the result: the
				// group's foot stand still reads Normal.
				SaveGameManager.Instance.StartNewSessionGame().m_startingDifficulty = 3;
				Assert.Equal(ValedoHome.Challenge.ChallengeFootStandType.Normal, ExerciseManager.Instance.CurrentExerciseGroupData().GetFootStand());
			}
		}
	}
}
