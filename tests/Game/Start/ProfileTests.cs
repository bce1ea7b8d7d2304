/*
 * Tests that profiles are written to PlayerPrefs and read back after StartScene.Boot restarts the
 * game on the same data folder, and how culling and deleting change the list. Each test changes
 * profiles, runs frames so saving can happen, boots again and re-reads SaveGameManager.Instance,
 * which must be fetched again because a boot replaces it.
 */
using System;
using UnityEngine;
using ValedoHome;
using Xunit;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class ProfileTests
	{
		/// <summary>
		/// Every profile gets the same birth date and gender so read-back values can be compared;
		/// validated decides whether CullInvalidProfiles removes it.
		/// </summary>
		static SaveProfileBasicInfo Person(string name, bool validated)
		{
			return new SaveProfileBasicInfo { m_playerName = name, m_dateOfBirth = new DateTime(1970, 5, 17), m_gender = SaveProfileBasicInfo.Gender.Female, m_validated = validated };
		}

		[Fact]
		public void ProfilesAreSavedToPlayerPrefsAndReadBackOnTheNextStart()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				// A fresh boot starts with only the guest profile.
				Assert.True(save.ActiveSaveProfileIsTrialUser);

				save.AddNewProfile(Person("Anna", true), string.Empty);
				SaveProfile anna = save.ActiveSaveProfile;
				anna.m_settings.m_musicVol = 0.25f;
				anna.m_data.SetValue("tutorialSeen", "yes");
				anna.m_exercises.SetExerciseDifficulty(ExerciseManager.ExerciseMode.FlexionLateralPrecision1, 3);
				anna.m_romInfo.SetROM(new RangeOfMotion { m_maxAngles = new SerializableVector3(10f, 20f, 30f) }, new RangeOfMotion());
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				// The session game takes its name from CurrentExerciseMode, set just before; the
				// asserts after the restart check both the score and that name.
				save.StartNewSessionGame().m_score = 1234;
				save.EndSessionGame();
				GameScene.Frames(2);
				save.AddNewProfile(Person("Ben", false), string.Empty);
				GameScene.Frames(2);

				Assert.True(scene.Logged("GoogleAnalyticsV3 event: Profile / Created"));
				// One key per saved profile (three: the guest and the two added) besides the list
				// and the sensor and alert data.
				foreach (string key in new[] { "saveProfileList", "saveProfile-1", "saveProfile-2", "saveProfileBasic-2", "saveProfile-3", "SavedSensorData", "SavedAlertData" })
					Assert.True(PlayerPrefs.HasKey(key), key);

				// After the restart the last added profile is the active one; index 1 holds the
				// profile added first after the guest.
				scene.Boot();
				save = SaveGameManager.Instance;
				Assert.Equal(3, save.NoofProfiles);
				Assert.Equal("Ben", save.ActiveSaveProfile.m_basicInfo.m_playerName);
				save.SetActiveProfileIndex(1);
				anna = save.ActiveSaveProfile;
				Assert.Equal("Anna", anna.m_basicInfo.m_playerName);
				Assert.Equal(new DateTime(1970, 5, 17), anna.m_basicInfo.m_dateOfBirth);
				Assert.Equal(0.25f, anna.m_settings.m_musicVol);
				Assert.Equal("yes", anna.m_data.GetValue("tutorialSeen", "no"));
				Assert.Equal(3, anna.m_exercises.GetExerciseDifficulty(ExerciseManager.ExerciseMode.FlexionLateralPrecision1));
				// The range set as SetROM's first argument comes back as the pelvis range in the
				// first history entry.
				Assert.Equal(20f, anna.m_romInfo.m_romHistory[0].m_pelvisROM.m_maxAngles.y);
				SaveSessionGame game = anna.m_sessions.Find(s => s.m_sessionGames.Count > 0).m_sessionGames[0];
				Assert.Equal(1234u, game.m_score);
				Assert.Equal("FlexionLateralPrecision1", game.m_gameName);

				// Ben was never validated (no range of motion taken): culled; deleting Anna leaves the guest.
				save.CullInvalidProfiles();
				Assert.Equal(2, save.NoofProfiles);
				save.DeleteProfile(1);
				Assert.Equal(1, save.NoofProfiles);
				Assert.True(save.ActiveSaveProfileIsTrialUser);
				GameScene.Frames(2);
				// Once only one profile is left, the key for the second slot is gone from
				// PlayerPrefs after saving runs.
				Assert.False(PlayerPrefs.HasKey("saveProfile-2"));
			}
		}

		[Fact]
		public void CullingAnEarlierProfileKeepsTheActiveProfileAndItsSaves()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				save.AddNewProfile(Person("Anna", false), string.Empty);
				save.AddNewProfile(Person("Ben", true), string.Empty);
				save.ActiveSaveProfile.m_settings.m_musicVol = 0.25f;
				GameScene.Frames(2);

				// Anna was never validated: culled; Ben stays the active profile.
				save.CullInvalidProfiles();
				// Culling the earlier profile shifts the later one from index 2 to 1, and the
				// active index follows it.
				Assert.Equal(1, save.ActiveProfileIndex);
				// CommitSaveGame writes the change; the restart then checks that the active
				// profile and its music volume survived.
				save.CommitSaveGame();
				GameScene.Frames(2);

				scene.Boot();
				save = SaveGameManager.Instance;
				Assert.Equal("Ben", save.ActiveSaveProfile.m_basicInfo.m_playerName);
				Assert.Equal(0.25f, save.ActiveSaveProfile.m_settings.m_musicVol);
			}
		}

		[Fact]
		public void GuestStaysAGuestWithoutAnalytics()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				save.ActiveSaveProfile.m_settings.m_sfxVol = 0.1f;
				save.CommitSaveGame();
				GameScene.Frames(2);
				scene.Boot();

				save = SaveGameManager.Instance;
				Assert.Equal(1, save.NoofProfiles);
				Assert.True(save.ActiveSaveProfileIsTrialUser);
				Assert.Equal(0.1f, save.ActiveSaveProfile.m_settings.m_sfxVol);
				// The guest counts as no valid profile, logs no profile analytics event and
				// replaces the command string with "Guest".
				Assert.Equal(0, save.NoofValidProfiles());
				Assert.False(scene.Logged("GoogleAnalyticsV3 event: Profile"));
				Assert.Equal("Guest", Global.ReplaceCommandStrings("%activeprofilenamewithguest%"));
			}
		}
	}
}
