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
			public GameObject m_available, m_unavailable, m_accept, m_start, m_locked;
			public UILabel m_description, m_lockedDescription;

			public Panel()
			{
				Transform root = m_screen.m_root.transform;
				m_panel = Object("ChallengePanel", root, false).AddComponent<ExerciseChallengePopulator>();
				m_available = Object("Available", root);
				m_unavailable = Object("Unavailable", root);
				m_accept = Object("Accept", root);
				m_start = Object("Start", root);
				m_description = Label("Description");
				m_lockedDescription = Label("LockedDescription");
				UILabel locked = Label("Locked");
				m_locked = locked.gameObject;
				Set(m_panel, "challengeAvailableRoot", m_available);
				Set(m_panel, "challengeUnavailableRoot", m_unavailable);
				Set(m_panel, "challengeTitleLabel", Label("Title"));
				Set(m_panel, "challengeDescriptionLabel", m_description);
				Set(m_panel, "challengeCompletedIcon", Object("Completed", root).AddComponent<UISprite>());
				Set(m_panel, "challengeNewIcon", Object("New", root).AddComponent<UISprite>());
				Set(m_panel, "challengeAcceptButton", m_accept);
				Set(m_panel, "challengeDeselectedBackground", Object("Deselected", root).AddComponent<UISprite>());
				Set(m_panel, "challengeSelectedBackground", Object("Selected", root).AddComponent<UISprite>());
				Set(m_panel, "colouredWidgets", new ChallengePopulatorColouredWidget[0]);
				Set(m_panel, "challengeNotAssigned", Label("NotAssigned"));
				Set(m_panel, "challengeLocked", locked);
				Set(m_panel, "challengeLockedDescriptionLabel", m_lockedDescription);
				Set(m_panel, "gameDifficultyPopulator", m_screen.m_difficulty);
				Set(m_panel, "gameModePopulator", m_screen.m_mode);
				Set(m_panel, "gameLengthPopulator", m_screen.m_length);
				Set(m_panel, "startGameSessionButton", m_start);
			}

			UILabel Label(string name) { return Object(name, m_screen.m_root.transform).AddComponent<UILabel>(); }

			public void Open()
			{
				m_screen.m_root.SetActive(true);
				m_panel.gameObject.SetActive(true);
			}
		}

		// A precision challenge of FlexionLateralPrecision1 for levels 1 to 3: score 50, play at least 5 minutes, feet together
		static Challenge Challenge()
		{
			ChallengeManager.Instance.AddNewChallenge();
			Challenge challenge = ChallengeManager.Instance.GetChallengeByIndex(ChallengeManager.Instance.GetChallengeCount() - 1);
			Set(challenge, "m_description", "CHALLENGE_MPI_DESCRIPTION");
			Set(challenge, "m_conditionVariable", "m_score");
			Set(challenge, "m_conditionValueType", ValedoHome.Challenge.ChallengeValueType.Fixed);
			Set(challenge, "m_fixedValue", 50f);
			Set(challenge, "m_requiredExerciseTime", 5);
			Set(challenge, "m_requiredExerciseMode", ValedoHome.Challenge.ChallengeExerciseMode.Precision);
			Set(challenge, "m_requiredFootStand", ValedoHome.Challenge.ChallengeFootStandType.Together);
			var reference = new ChallengeReference();
			Set(reference, "m_identifier", challenge.Identifier);
			Set(ExerciseManager.Instance.ExerciseModeData(ExerciseManager.ExerciseMode.FlexionLateralPrecision1).m_progressionChallenges, "m_progressionChallenges", new[] { reference, reference, reference });
			return challenge;
		}

		[Fact]
		public void TheChallengeOfTheLevelIsShownAcceptingItSetsItsLengthAndALaterLevelIsLocked()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				ExerciseSetupTests.FlexionLateralModes(ExerciseManager.Instance);
				Challenge challenge = Challenge();
				var panel = new Panel();
				panel.Open();
				Frames(1);

				Assert.True(panel.m_available.activeSelf);
				Assert.False(panel.m_unavailable.activeSelf);
				Assert.Equal("Beat your best movement score in 50 Stand with your feet together (at least 5 min)", panel.m_description.text);
				Assert.True(panel.m_accept.activeSelf);	// 4 minutes chosen: too short for it
				Assert.Null(ExerciseManager.Instance.CurrentExerciseChallenge());

				panel.m_panel.OnChallengeAcceptButton();
				Assert.Equal(5, ExerciseManager.Instance.CurrentExerciseLengthMinutes);
				Assert.False(panel.m_accept.activeSelf);
				Assert.Same(challenge, ExerciseManager.Instance.CurrentExerciseChallenge());
				Assert.True(panel.m_start.activeSelf);

				panel.m_screen.m_difficulty.DifficultyChoice.value = 2;	// level 3: not reached yet
				Assert.False(panel.m_available.activeSelf);
				Assert.True(panel.m_locked.activeSelf);
				Assert.Equal("Complete the challenge of level 2 first", panel.m_lockedDescription.text);
				Assert.False(panel.m_start.activeSelf);
			}
		}

		[Fact]
		public void AGroupWithoutFootStandOverridesIsPlayedStandingNormally()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				SaveGameManager.Instance.StartNewSessionGame().m_startingDifficulty = 3;
				Assert.Equal(ValedoHome.Challenge.ChallengeFootStandType.Normal, ExerciseManager.Instance.CurrentExerciseGroupData().GetFootStand());
			}
		}
	}
}
