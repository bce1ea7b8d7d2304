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
		static AchievementManager.Achievement Achievement(string saveID, string statistic, float value)
		{
			var achievement = new AchievementManager.Achievement { m_name = saveID.ToUpperInvariant(), m_saveID = saveID };
			int index = AchievementManager.Instance.Statistics.FindIndex(s => s.m_name == statistic);
			achievement.m_tests.Add(new AchievementManager.Test { m_statistic = index, m_value = value });
			return achievement;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]	// no achievements for guests
		public void ACompletedGameUnlocksItsAchievementFromTheRecordedStatistics(bool guest)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				if (!guest)
					save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);

				// The scene's achievement table (two categories, one chain each), its unlock popup label, a first-unlock trigger
				AchievementManager manager = AchievementManager.Instance;
				foreach (AchievementManager.Achievement achievement in new[] { Achievement("firstgame", "PlayCountCompletedGames", 1), Achievement("score1000", "MaxScore", 1000) })
				{
					var chain = new AchievementManager.AchievementChain();
					chain.Achievements.Add(achievement);
					var category = new AchievementManager.AchievementCategory();
					category.Chains.Add(chain);
					manager.m_achievementCategories.Add(category);
				}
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
				ActionListManager.Execute(allow);
				Frames(2);
				Assert.Equal(0, manager.NoofUnlockedAchievements);

				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				SaveSessionGame game = save.StartNewSessionGame();	// as the game records a finished one
				game.m_score = 500;
				game.m_endReason = SaveSessionGame.EndReason.Complete;
				save.EndSessionGame();
				Frames(3);

				Func<string, bool> unlocked = id => save.ActiveSaveProfile.m_achievementInfo.m_achievements.TryGetValue(id, out AchievementData data) && data.m_unlockTime > DateTime.MinValue;
				Assert.Equal(!guest, unlocked("firstgame"));
				Assert.False(unlocked("score1000"));
				Assert.Equal(guest ? 0 : 1, manager.NoofUnlockedAchievements);
				Assert.Equal(guest ? "" : "FIRSTGAME", manager.m_unlockLabel.text);
				Assert.Equal(guest ? "" : "first!", setText.m_label.text);
			}
		}
	}
}
