/*
 * Tests the results-screen components against session games saved earlier in the same run. Each
 * test boots the start scene, adds a validated profile, records games through Played, then builds
 * only the components it checks, wires their fields while their objects are inactive, and
 * activates them. The first test mixes modes and adds a quit game, so the highscore, accuracy
 * bars, best accuracy and mode high score each show which games they count. The second test ends
 * on a quit game. The third checks that a met progression challenge raises the mode's difficulty
 * on leaving for the village.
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
	// The results screen after a game: the played-game labels, the highscore display, the statistic strings, the accuracy
	// bar chart, the best-accuracy bar and the mode's high score, built as the screen holds them (inactive until shown).
	[Collection("EngineHost")]
	public class ResultsScreenTests
	{
		/// <summary>
		/// The mode every counted game is played in; the tests compare the latest game only with
		/// earlier games of this mode.
		/// </summary>
		const ExerciseManager.ExerciseMode Mode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;

		// A game played to its end (or quit), with the score and accuracy it recorded.
		static SaveSessionGame Played(ExerciseManager.ExerciseMode mode, uint score, float accuracy, SaveSessionGame.EndReason end = SaveSessionGame.EndReason.Complete)
		{
			// The mode is set before the session game is started, so the new game is recorded
			// under it; swapping these two lines would file the game under the previous mode.
			ExerciseManager.Instance.CurrentExerciseMode = mode;
			SaveSessionGame game = SaveGameManager.Instance.StartNewSessionGame();
			// Score, accuracy and end reason are written straight into the returned game after it
			// is started, as if it had just been played; the end reason defaults to Complete.
			game.m_score = score;
			game.m_sensorAccuracy = accuracy;
			game.m_endReason = end;
			return game;
		}

		static GameObject Shown(string name, Transform parent) { return Object(name, parent); }

		[Fact]
		public void TheResultsScreenShowsTheGameJustPlayedAgainstTheEarlierGamesOfItsMode()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// A profile must exist before StartNewSessionGame is called, because the games are
				// saved into it.
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				// Three minutes feeds both the "3 min" length labels and the "Target: 03:00" goal
				// string asserted below.
				ExerciseManager.Instance.CurrentExerciseLengthMinutes = 3;
				Played(Mode, 300, 0.4f);
				Played(Mode, 500, 0.6f);
				Played(ExerciseManager.ExerciseMode.SpecialSnitchGame4, 900, 0.9f);	// another mode
				Played(Mode, 2000, 1f, SaveSessionGame.EndReason.Quit);				// quit: not counted
				Played(Mode, 700, 0.8f);

				// The screen stays inactive while its children are wired, so no component starts
				// before its fields are set; everything starts at once when the screen is
				// activated.
				GameObject screen = Object("Results", null, false);
				ResultsDataPopulator played = With<ResultsDataPopulator>("Played", screen.transform);
				// The populator's label and display fields are set by name through Set, which
				// reaches fields the test cannot assign directly.
				foreach (string label in new[] { "labelPlayedDifficultyLevel", "labelPlayedExerciseMode", "labelPlayedExerciseLength" })
					Set(played, label, With<UILabel>(label, screen.transform));
				foreach (string display in new[] { "challengeCompleted", "challengeFailed", "noChallenge", "confetti" })
					Set(played, display, Object(display, screen.transform, false));

				ScoreResultLabel highscore = With<ScoreResultLabel>("Highscore", screen.transform);
				highscore.m_newHighscoreDisplay = Object("NewHighscore", screen.transform, false);
				highscore.m_noHighscoreDisplay = Object("NoHighscore", screen.transform);
				highscore.m_highscoreLabel = With<UILabel>("HighscoreValue", screen.transform);
				highscore.m_highScoreActions = Object("HighscoreActions", screen.transform);
				// The highscore's action object carries an action that writes "new highscore" into
				// the Cheer label; CheckScoreResult below is expected to run it.
				NGUILabelSetText cheer = highscore.m_highScoreActions.AddComponent<NGUILabelSetText>();
				cheer.m_label = With<UILabel>("Cheer", screen.transform);
				cheer.m_text = "new highscore";

				// Each statistic label is created inactive, given its statistic component and only
				// then activated, so the statistic is chosen before the component first runs.
				UILabel score = Object("Score", screen.transform, false).AddComponent<UILabel>();
				score.gameObject.AddComponent<SessionGameStatisticString>().m_statistic = SessionGameStatisticString.Statistic.Score;
				score.gameObject.SetActive(true);
				UILabel length = Object("Length", screen.transform, false).AddComponent<UILabel>();
				length.gameObject.AddComponent<SessionGameStatisticString>().m_statistic = SessionGameStatisticString.Statistic.Time;
				length.gameObject.SetActive(true);
				UILabel target = Object("Target", screen.transform, false).AddComponent<UILabel>();
				target.gameObject.AddComponent<SessionGameTimeString>().m_key = "GOAL_TARGET_DURATION";
				target.gameObject.SetActive(true);

				SensorStatisticGraph graph = Object("AccuracyGraph", screen.transform, false).AddComponent<SensorStatisticGraph>();
				graph.m_label = With<UILabel>("AccuracyValue", graph.transform);
				graph.m_arrowUp = Object("Up", graph.transform);
				graph.m_arrowDown = Object("Down", graph.transform);
				graph.m_stars = new[] { With<UISprite>("Bar0", graph.transform), With<UISprite>("Bar1", graph.transform), With<UISprite>("Bar2", graph.transform) };
				graph.gameObject.SetActive(true);

				BestSensorStatistic best = Object("BestAccuracy", screen.transform, false).AddComponent<BestSensorStatistic>();
				best.m_label = With<UILabel>("BestLabel", best.transform);
				best.filledSprite = With<UISprite>("BestFill", best.transform);
				best.gameObject.SetActive(true);
				UILabel modeHighScore = Object("ModeHighScore", screen.transform, false).AddComponent<UILabel>();
				modeHighScore.gameObject.AddComponent<ModeHighScore>();
				modeHighScore.gameObject.SetActive(true);

				screen.SetActive(true);
				// Thirty frames give the screen's components time to fill in their labels and bar
				// heights before the assertions.
				Frames(30);

				// No difficulty was set, so the test expects the first level; there is no
				// challenge either, so the no-challenge display and the confetti are on.
				Assert.Equal("Level 1", ((UILabel)Get(played, "labelPlayedDifficultyLevel")).text);
				Assert.Equal("3 min", ((UILabel)Get(played, "labelPlayedExerciseLength")).text);
				Assert.True(((GameObject)Get(played, "noChallenge")).activeSelf);
				Assert.False(((GameObject)Get(played, "challengeFailed")).activeSelf);
				Assert.True(((GameObject)Get(played, "confetti")).activeSelf);

				// 700 beats the 500 of the earlier games of this mode (the other mode's and the quit game's don't count)
				Assert.True(highscore.m_newHighscoreDisplay.activeSelf);
				// The counted earlier scores are 300 and 500; 900 belongs to another mode and 2000
				// to a quit game, so 700 is the new best.
				Assert.False(highscore.m_noHighscoreDisplay.activeSelf);
				// Run by hand here, then two frames let the action list set the cheer text.
				highscore.CheckScoreResult();
				Frames(2);
				Assert.Equal("new highscore", cheer.m_label.text);
				Assert.Equal("700", score.text);
				Assert.Equal("3 min", length.text);
				Assert.Equal("Target: 03:00", target.text);

				// The bars: 40, 60 and now 80 percent, the last the highest; accuracy went up
				Assert.Equal("80", graph.m_label.text);
				Assert.True(graph.m_arrowUp.activeSelf);
				Assert.False(graph.m_arrowDown.activeSelf);
				// Heights are rounded to two decimals to absorb float noise; the expected heights
				// rise by 0.4 for each 0.2 of accuracy (0.85, 1.25, 1.65 for 0.4, 0.6, 0.8).
				Assert.Equal(new[] { 0.85f, 1.25f, 1.65f }, System.Array.ConvertAll(graph.m_stars, s => (float)System.Math.Round(s.transform.localScale.y, 2)));
				// Only the latest bar, the highest, is checked for the highlight colour.
				Assert.Equal(new Color(0.9f, 0.5f, 0.12f), graph.m_stars[2].color);

				// The best counted accuracy is 0.8: the 0.9 belongs to the other mode and the 1.0
				// to the quit game.
				Assert.Equal(0.8f, best.filledSprite.fillAmount, 3);
				Assert.Equal("700", modeHighScore.text);
			}
		}

		[Fact]
		public void AQuitGameIsNoHighscoreAndTheScreenShowsTheBestCompletedScore()
		{
			// Here the latest game, scored 900, was quit, so only the completed 500 counts.
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				Played(Mode, 500, 0.6f);
				Played(Mode, 900, 0.8f, SaveSessionGame.EndReason.Quit);

				ScoreResultLabel highscore = Object("Highscore", null, false).AddComponent<ScoreResultLabel>();
				highscore.m_newHighscoreDisplay = Object("NewHighscore", highscore.transform, false);
				highscore.m_noHighscoreDisplay = Object("NoHighscore", highscore.transform, false);
				highscore.m_highscoreLabel = With<UILabel>("HighscoreValue", highscore.transform);
				// The assertions follow activation without a frame step, so the displays and label
				// are expected to be set as soon as the component is enabled.
				highscore.gameObject.SetActive(true);

				Assert.False(highscore.m_newHighscoreDisplay.activeSelf);
				Assert.True(highscore.m_noHighscoreDisplay.activeSelf);
				Assert.Equal("500", highscore.m_highscoreLabel.text);
			}
		}
		[Fact]
		public void AProgressionChallengeMetRaisesTheModesLevelOnTheWayBackToTheVillage()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				// The game is given a starting difficulty of 1 and level 1's progression
				// challenge, marked as just completed.
				SaveSessionGame game = Played(Mode, 700, 0.8f);
				game.m_startingDifficulty = 1;
				ValedoHome.Challenge challenge = ExerciseManager.Instance.CurrentExerciseModeData().m_progressionChallenges.GetProgressionChallenge(1);
				challenge.IsJustCompleted = true;	// as the game's completion check leaves it
				game.m_challenge = challenge;

				GameObject screen = Object("Results", null, false);
				ResultsDataPopulator played = With<ResultsDataPopulator>("Played", screen.transform);
				foreach (string label in new[] { "labelPlayedDifficultyLevel", "labelPlayedExerciseMode", "labelPlayedExerciseLength" })
					Set(played, label, With<UILabel>(label, screen.transform));
				foreach (string display in new[] { "challengeCompleted", "challengeFailed", "noChallenge", "confetti" })
					Set(played, display, Object(display, screen.transform, false));
				// Only the populator is built here; activating the screen should show the
				// challenge-completed display.
				screen.SetActive(true);
				Assert.True(((GameObject)Get(played, "challengeCompleted")).activeSelf);

				// Leaving for the village is where the met challenge is expected to raise the
				// mode's saved difficulty from 1 to 2.
				played.OnVillageButton();
				Assert.Equal(2, SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(Mode));
			}
		}
	}
}
