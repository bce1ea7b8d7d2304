/*
 * Tests the exercise set-up screen's difficulty, length and mode choices, its explorer speech
 * bubble and the start action. SetupScreen builds three NGUIChoice objects with their populators
 * under an inactive root. AddSpeechBubble adds a bubble that runs an action list after a delay.
 * Tests activate the root so the populators fill their choices, then drive the choices and check
 * the exercise manager and save profile. FlexionLateralModes is shared with the challenge panel
 * tests, so both see the same mode gating.
 */
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Exercises
{
	// The exercise set-up screen: difficulty, length and mode choices and the explorer's speech bubble
	sealed class SetupScreen
	{
		/// <summary>
		/// The root starts inactive so every populator is added before anything populates.
		/// </summary>
		public GameObject m_root = Object("ExerciseSetup", null, false);
		public GameDifficultyPopulator m_difficulty;
		public GameLengthPopulator m_length;
		public GameModePopulator m_mode;
		public UILabel m_lengthTitle, m_bubble, m_hint;
		public GameObject m_lengthIcon;

		public SetupScreen()
		{
			m_difficulty = Choice("Difficulty").AddComponent<GameDifficultyPopulator>();
			GameObject length = Choice("Length");
			m_lengthTitle = Object("LengthTitle", m_root.transform).AddComponent<UILabel>();
			m_lengthIcon = Object("LengthIcon", m_root.transform);
			m_length = length.AddComponent<GameLengthPopulator>();
			// The title's localizer and the icon object let the length populator change the title
			// and show or hide the icon per game, as TheLengthChoiceFollowsTheGame checks.
			m_length.m_uiLocalize = m_lengthTitle.gameObject.AddComponent<UILocalize>();
			m_length.m_uiSprite = m_lengthIcon;
			m_mode = Choice("Mode").AddComponent<GameModePopulator>();
		}

		public void AddSpeechBubble(float delaySeconds)
		{
			m_bubble = Object("Bubble", m_root.transform).AddComponent<UILabel>();
			m_hint = Object("Hint", m_root.transform).AddComponent<UILabel>();
			GameObject actions = Object("SwitchToModeText");
			NGUILabelSetText say = actions.AddComponent<NGUILabelSetText>();
			say.m_label = m_hint;
			say.m_text = "mode text";
			ExplorerSpeechBubble bubble = m_bubble.gameObject.AddComponent<ExplorerSpeechBubble>();
			bubble.m_helpKey = "TIP_ANY";
			bubble.m_modeTextDelayTime = delaySeconds;
			bubble.m_switchToModeTextActions = actions;
			// The mode choice is the bubble's one notifier.
			bubble.m_notifiers = new[] { m_mode.GetComponent<NGUIChoice>() };
		}

		GameObject Choice(string name)
		{
			GameObject go = Object(name, m_root.transform);
			go.AddComponent<NGUIChoice>();
			return go;
		}

		/// <summary>
		/// Reads the choice texts from the NGUIChoice that Choice added on the populator's object.
		/// </summary>
		public static List<string> Choices(Component populator) { return populator.GetComponent<NGUIChoice>().choices; }
	}

	[Collection("EngineHost")]
	public class ExerciseSetupTests
	{
		internal static void FlexionLateralModes(ExerciseManager manager)
		{
			// Gates STA2 behind a minimum difficulty of 3 and makes PRE1 current, so levels 1 and
			// 2 hide one mode.
			manager.ExerciseModeData(ExerciseManager.ExerciseMode.FlexionLateralStable2).m_minimumDifficulty = 3;
			manager.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
		}

		[Fact]
		public void TheSetupChoicesOfferLevelsLengthsAndModesAndSetTheGameToPlay()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				ExerciseManager manager = ExerciseManager.Instance;
				FlexionLateralModes(manager);
				var screen = new SetupScreen();
				screen.AddSpeechBubble(1f);
				screen.m_root.SetActive(true);
				screen.m_mode.PopulateMenu(1);	// as the challenge panel does for the chosen level
				Frames(1);

				Assert.Equal(new[] { "Level 1", "Level 2", "Level 3", "Level 4", "Level 5" }, SetupScreen.Choices(screen.m_difficulty));
				// Value 0 is Level 1, the first choice.
				Assert.Equal(0, screen.m_difficulty.DifficultyChoice.value);
				Assert.Equal(new[] { "2 min", "3 min", "4 min", "5 min", "6 min" }, SetupScreen.Choices(screen.m_length));
				// The length starts at 4 minutes, the middle of the 2 to 6 choices.
				Assert.Equal("4", screen.m_length.Choice());
				Assert.Equal("Minutes", screen.m_lengthTitle.text);
				Assert.Equal(new[] { "EXERCISEMODENAME_PRE1", "EXERCISEMODENAME_PRE2", "EXERCISEMODENAME_STA1" }, SetupScreen.Choices(screen.m_mode));	// STA2 from level 3 on
				Assert.Equal("Move a little every day.", screen.m_bubble.text);

				// Index 2 is Level 3, stored for the current mode as difficulty 3, the index plus
				// one.
				screen.m_difficulty.DifficultyChoice.value = 2;
				Assert.Equal(3, save.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.ExerciseMode.FlexionLateralPrecision1));
				screen.m_mode.PopulateMenu(3);
				// Repopulating for level 3 adds STA2 as the fourth entry, which index 3 selects.
				screen.m_mode.SetValue(3);
				Assert.Equal(ExerciseManager.ExerciseMode.FlexionLateralStable2, manager.CurrentExerciseMode);
				Assert.Equal("EXERCISEMODENAME_STA2", screen.m_mode.Choice());
				// SetValue takes the length in minutes, 6, rather than an index into the five
				// choices.
				screen.m_length.SetValue(6);
				Assert.Equal(6, manager.CurrentExerciseLengthMinutes);

				Assert.Equal(string.Empty, screen.m_hint.text);
				Frames(60);	// the bubble turns to the mode's text after its delay
				Assert.Equal("mode text", screen.m_hint.text);

				// The Start button's list records the session game with these choices and loads the group's scene
				bool loaded = false;
				// The registered callback records the scene load, so loaded turns true when the
				// In-Game scene is requested.
				EngineHost.RegisterScene("In-Game", () => loaded = true);
				GameObject startList = Object("StartActions");
				startList.AddComponent<StartCurrentExercise>();
				ActionListManager.Execute(startList);
				Assert.Equal("FlexionLateralStable2", save.CurrentSessionGame.m_gameName);
				// Six minutes are recorded as 6 × 60 = 360 seconds.
				Assert.Equal(360f, save.CurrentSessionGame.m_selectedLengthSeconds);
				Frames(100);
				Assert.True(loaded);
				// Both the difficulty and the preferred difficulty of STA2 end at 3, the level
				// chosen above.
				Assert.Equal(3, save.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.ExerciseMode.FlexionLateralStable2));
				Assert.Equal(3, save.ActiveSaveProfile.m_exercises.GetExercisePreferredDifficulty(ExerciseManager.ExerciseMode.FlexionLateralStable2));
			}
		}

		[Fact]
		public void AGuestIsOfferedOnlyTheGroupsFirstMode()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				// With no profile added, the active profile is the trial one.
				Assert.True(SaveGameManager.Instance.ActiveSaveProfileIsTrialUser);
				FlexionLateralModes(ExerciseManager.Instance);
				var screen = new SetupScreen();
				screen.m_root.SetActive(true);
				// Even at level 5, where STA2's minimum of 3 is met, the guest gets just the first
				// mode.
				screen.m_mode.PopulateMenu(5);
				Assert.Equal(new[] { "EXERCISEMODENAME_PRE1" }, SetupScreen.Choices(screen.m_mode));
			}
		}

		// The match game counts moves (5 to 25 in fives), Tadasana stands 1 to 5 minutes
		[Theory]
		[InlineData(ExerciseManager.ExerciseMode.SpecialMatchGame1, "5 moves", "25 moves", 5, "Number of moves", false)]
		[InlineData(ExerciseManager.ExerciseMode.SpecialTadasana, "1 min", "5 min", 5, "Minutes", true)]
		public void TheLengthChoiceFollowsTheGame(ExerciseManager.ExerciseMode mode, string first, string last, int count, string title, bool icon)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				ExerciseManager.Instance.CurrentExerciseMode = mode;
				var screen = new SetupScreen();
				screen.m_root.SetActive(true);
				List<string> lengths = SetupScreen.Choices(screen.m_length);
				Assert.Equal(count, lengths.Count);
				Assert.Equal(first, lengths[0]);
				Assert.Equal(last, lengths[count - 1]);
				Assert.Equal(title, screen.m_lengthTitle.text);
				Assert.Equal(icon, screen.m_lengthIcon.activeSelf);

				// Index 2 is the third choice: 15 moves in the match game, 3 minutes for Tadasana.
				screen.m_length.LengthChoice.value = 2;
				if (mode == ExerciseManager.ExerciseMode.SpecialMatchGame1)
					Assert.Equal(15, ExerciseManager.Instance.CurrentExerciseMovementCount);
				else
					Assert.Equal(3, ExerciseManager.Instance.CurrentExerciseLengthMinutes);
			}
		}

		[Fact]
		public void ALevelThatHidesAnEarlierModeKeepsTheChosenMode()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				ExerciseManager manager = ExerciseManager.Instance;
				// Here PRE2 is gated at level 3 instead, so dropping to level 1 removes a mode
				// listed before the chosen one.
				manager.ExerciseModeData(ExerciseManager.ExerciseMode.FlexionLateralPrecision2).m_minimumDifficulty = 3;
				manager.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				var screen = new SetupScreen();
				screen.m_root.SetActive(true);
				screen.m_mode.PopulateMenu(3);
				// At level 3 the modes are PRE1, PRE2, STA1 and STA2, so index 2 is STA1.
				screen.m_mode.SetValue(2);
				Assert.Equal(ExerciseManager.ExerciseMode.FlexionLateralStable1, manager.CurrentExerciseMode);

				screen.m_mode.PopulateMenu(1);	// PRE2 from level 3 on
				Assert.Equal(new[] { "EXERCISEMODENAME_PRE1", "EXERCISEMODENAME_STA1", "EXERCISEMODENAME_STA2" }, SetupScreen.Choices(screen.m_mode));
				// The selection follows STA1 to its new index 1 instead of staying at index 2,
				// which would now be STA2.
				Assert.Equal("EXERCISEMODENAME_STA1", screen.m_mode.Choice());
				Assert.Equal(ExerciseManager.ExerciseMode.FlexionLateralStable1, manager.CurrentExerciseMode);
			}
		}
	}
}
