/*
 * Builds the cloud backup screen by hand and checks its back ends and the save blob. On the
 * desktop it logs in and backs up through a debug back end. On Android without a sign-in it
 * reports the login failure and then the not-logged-in error. A serialised blob of all profiles is
 * restored after those profiles are deleted, and a truncated blob is refused.
 */
using System;
using System.IO;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class CloudBackupTests
	{
		// The cloud screen as the scene holds it: its buttons, labels and busy graphics.
		static CloudBackupManager Screen(out UILabel error, out UILabel success, out UIInteractable logout)
		{
			GameObject go = Object("CloudBackup", null, false);
			CloudBackupManager cloud = go.AddComponent<CloudBackupManager>();
			// The busy graphics type is private and nested, so it is found by name with non-public
			// binding flags and created through Activator with a non-public constructor allowed;
			// each of its three action-list holders is made the same way.
			Type busy = typeof(CloudBackupManager).GetNestedType("CloudBackupBusyGraphics", System.Reflection.BindingFlags.NonPublic);
			Set(cloud, "m_busyGraphics", Activator.CreateInstance(busy, true));
			foreach (string list in new[] { "m_loggingIn", "m_backingUp", "m_restoring" })
				Set(Get(cloud, "m_busyGraphics"), list, Activator.CreateInstance(busy.GetNestedType("BusyGraphicsActionLists"), true));
			cloud.m_loginButton = Object("Login").AddComponent<UIInteractable>();
			cloud.m_logoutButton = logout = Object("Logout").AddComponent<UIInteractable>();
			cloud.m_errorLabel = error = Object("Error").AddComponent<UILabel>();
			cloud.m_successLabel = success = Object("Success").AddComponent<UILabel>();
			// The object was created inactive so that the fields are in place before activation
			// runs the component's start-up code.
			go.SetActive(true);
			return cloud;
		}

		[Fact]
		public void DesktopUsesTheDebugBackEnd()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				CloudBackupManager cloud = Screen(out UILabel error, out UILabel success, out UIInteractable logout);
				cloud.LoginCloud();
				cloud.BackupToCloud();

				// The debug back end reports through the log, so success is read from the logged
				// lines and from the localised success text.
				Assert.True(scene.Logged("Debug DebugCloudBackup: Logged in!"));
				Assert.True(scene.Logged("Debug DebugCloudBackup: Backed up!"));
				Assert.True(logout.gameObject.activeSelf);
				Assert.Equal(Localization.Localize("CLOUD_BACKUPSUCCESS"), success.text);
			}
		}

		[Fact]
		public void AndroidGooglePlayNotSignedInShowsTheFailure()
		{
			using (var scene = new StartScene())
			{
				scene.Boot(RuntimePlatform.Android);
				CloudBackupManager cloud = Screen(out UILabel error, out UILabel success, out UIInteractable logout);
				cloud.LoginCloud();
				Assert.Equal(Localization.Localize("CLOUD_ERRORMESSAGE_LOGINFAILED"), error.text);
				cloud.BackupToCloud();
				// Backing up after the failed login replaces the error text with the not-logged-in
				// message, and the logout button stays hidden.
				Assert.Equal(Localization.Localize("CLOUD_ERRORMESSAGE_NOTLOGGEDIN"), error.text);
				Assert.False(logout.gameObject.activeSelf);
			}
		}

		[Fact]
		public void AllProfilesRoundTripThroughTheBackupBlob()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				SaveGameManager save = SaveGameManager.Instance;
				save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				Frames(2);
				save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Ben", m_validated = true }, string.Empty);
				save.ActiveSaveProfile.m_settings.m_musicVol = 0.75f;
				save.AlertData.m_viewedIDs.Add(42);
				var blob = new MemoryStream();
				save.SerializeAllData(new BinaryWriter(blob));

				save.DeleteProfile(2);
				save.DeleteProfile(1);
				save.AlertData.m_viewedIDs.Clear();
				Frames(2);
				// Boot leaves one profile, so adding two makes three; deleting both added profiles
				// leaves one before the blob is restored.
				Assert.Equal(1, save.NoofProfiles);

				blob.Position = 0;
				Assert.True(save.DeserializeAllData(new BinaryReader(blob)));
				// Restoring brings back all three profiles, the active profile's music volume and
				// the viewed alert id, with the last added profile active again and the first
				// added one at index 1.
				Assert.Equal(3, save.NoofProfiles);
				Assert.Equal("Ben", save.ActiveSaveProfile.m_basicInfo.m_playerName);
				Assert.Equal(0.75f, save.ActiveSaveProfile.m_settings.m_musicVol);
				Assert.Equal("Anna", save.GetProfileBasicInfo(1).m_playerName);
				Assert.Contains(42L, save.AlertData.m_viewedIDs);

				// The stream is cut down to a single written int, which DeserializeAllData rejects
				// by returning false.
				blob.SetLength(0);
				new BinaryWriter(blob).Write(2);
				blob.Position = 0;
				Assert.False(save.DeserializeAllData(new BinaryReader(blob)));
			}
		}
	}
}
