/*
 * Checks that ending a completed session game turns its recorded statistics into saved achievement
 * unlocks, once for a named profile and once as a guest. The test boots the start scene and wires
 * the unlock popup labels and a first-unlock action list onto the achievement and rewards
 * managers. It then enables unlocks through an action list, starts and ends one game, and inspects
 * the profile, the popup texts and the reward state.
 */
using System;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class AchievementTests
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]	// no achievements for guests
		public void ACompletedGameUnlocksItsAchievementFromTheRecordedStatistics(bool guest)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				// When guest is true no profile is added, so the active profile stays the trial
				// one and every expectation below flips to nothing unlocked and empty labels.
				if (!guest)
					save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);

				// The achievement table and rewards that "Global Initialisation" holds; the scene's unlock popup labels, a first-unlock trigger
				AchievementManager manager = AchievementManager.Instance;
				RewardsManager rewards = RewardsManager.Instance;
				// The rewards label is a non-public field, so it is set by name here and read back
				// by name through Get when the reward text is checked.
				Set(rewards, "m_unlockedRewardLabel", Object("RewardLabel").AddComponent<UILabel>());
				manager.m_unlockLabel = Object("UnlockLabel").AddComponent<UILabel>();
				GameObject firstList = Object("FirstUnlockActions");
				NGUILabelSetText setText = firstList.AddComponent<NGUILabelSetText>();
				setText.m_label = Object("Hint").AddComponent<UILabel>();
				setText.m_text = "first!";
				OnEventPerformActions trigger = Object("Trigger").AddComponent<OnEventPerformActions>();
				trigger.m_eventType = OnEventPerformActions.PerformEvent.OnFirstAchievementUnlocked;
				trigger.m_actionListObject = firstList;
				GameObject allow = Object("AllowUnlocks");
				allow.AddComponent<AllowAchievementUnlocks>().m_allow = true;
				// Unlocks stay off until this action list has run; the two frames let it finish
				// before the unlocked count is checked as zero.
				ActionListManager.Execute(allow);
				Frames(2);
				Assert.Equal(0, manager.NoofUnlockedAchievements);

				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				SaveSessionGame game = save.StartNewSessionGame();	// as the game records a finished one
				game.m_score = 500;
				game.m_endReason = SaveSessionGame.EndReason.Complete;
				save.EndSessionGame();
				// Three frames give the managers time to evaluate the ended game and fill the
				// popup labels.
				Frames(3);

				// The first game and exercise are unlocked and saved (not the score of 1000), the popup names the first; the first
				// reward (one unlock) is shown and taken
				Func<string, bool> unlocked = id => save.ActiveSaveProfile.m_achievementInfo.m_achievements.TryGetValue(id, out AchievementData data) && data.m_unlockTime > DateTime.MinValue;
				Assert.Equal(!guest, unlocked("achievement_games1"));
				Assert.Equal(!guest, unlocked("achievement_exercises1"));
				Assert.False(unlocked("achievement_score1"));
				Assert.Equal(guest ? 0 : 2, manager.NoofUnlockedAchievements);
				Assert.Equal(guest ? "" : "First game", manager.m_unlockLabel.text);
				Assert.Equal(guest ? "" : "first!", setText.m_label.text);
				Assert.Equal(guest ? "" : "You earned a new hat!", ((UILabel)Get(rewards, "m_unlockedRewardLabel")).text);
				// The guest run has nothing to unlock or take, so it ends here.
				if (guest) return;
				rewards.UnlockDisplayedReward();
				Assert.True(rewards.IsUnlocked("reward1"));
				// Two achievements unlocked, yet reward2 is still unavailable after reward1 is
				// taken.
				Assert.False(rewards.IsAvailable("reward2"));
			}
		}
	}
}
