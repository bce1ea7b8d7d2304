/*
 * Tests small pieces of the booted Start scene: the active-profile name label, a cheat action that
 * must survive a restart, the screen fade's timing and callback, and the on-screen logger's line
 * cap. Each test boots a fresh StartScene on its own data folder, builds the component under test
 * inactive so its fields can be wired first, then steps frames to let it run.
 */
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class ProfileDisplayTests
	{
		/// <summary>
		/// Builds a new label display on each call, so it reads the profile state at that moment.
		/// The object starts inactive so m_activeProfileName is assigned before activation; one
		/// frame then lets the component write the label, which is returned.
		/// </summary>
		static UILabel NameDisplay()
		{
			GameObject go = Object("ActiveProfileName", null, false);
			ActiveProfileNameDisplay display = go.AddComponent<ActiveProfileNameDisplay>();
			display.m_activeProfileName = Object("Name").AddComponent<UILabel>();
			go.SetActive(true);
			Frames(1);
			return display.m_activeProfileName;
		}

		[Fact]
		public void ActiveProfileNameShowsTheGuestPromptOrThePlayer()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				// With only the guest profile the label shows the prompt; comparing against
				// Localization.Localize keeps the test independent of the text language.
				Assert.Equal(Localization.Localize("PROFILE_SWITCHTOSENSORS"), NameDisplay().text);
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna" }, string.Empty);
				Assert.Equal("Anna", NameDisplay().text);
			}
		}

		[Fact]
		public void CheatUnlockAllExercisesIsSaved()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				GameObject list = Object("Cheat");
				list.AddComponent<CheatUnlockAllExercises>();
				// The second Boot restarts on the same data folder, so the assertion reads the
				// flag loaded back from saved data, not the in-memory value.
				ActionListManager.Execute(list, true, true);
				Frames(3);
				scene.Boot();
				Assert.True(SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll);
			}
		}

		[Fact]
		public void ScreenFadeReachesItsAlphaThenCallsBack()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				UIPanel panel = GameObject.Find("ScreenFade").GetComponent<UIPanel>();
				// 150 frames of 0.02 s give 3 s for the fade run at boot to reach alpha 0.
				Frames(150, 0.02f);
				Assert.Equal(0f, panel.alpha);
				float done = -1f;
				// The callback stores the alpha it reports, or -2 if aborted; -1 means it has not
				// run yet.
				ScreenFade.StartFade(1f, 0f, 0.5f, (alpha, aborted) => done = aborted ? -2f : alpha);
				Frames(10, 0.02f);
				Assert.True(panel.alpha > 0f && panel.alpha < 1f);
				Assert.Equal(-1f, done);
				// 10 frames (0.2 s) leave the fade part way with no callback; 40 more (1 s in all)
				// bring alpha to 1 and the callback reports 1.
				Frames(40, 0.02f);
				Assert.Equal(1f, panel.alpha);
				Assert.Equal(1f, done);
			}
		}

		[Fact]
		public void ScreenLoggerKeepsTheLatestLines()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				ScreenLogger logger = GameObject.Find("ScreenLogger").GetComponent<ScreenLogger>();
				// With the cap set to 2, three messages leave only the last two: the oldest line
				// is dropped.
				Set(logger, "amountOfLogs", 2);
				Debug.Log("one");
				Debug.Log("two");
				Debug.Log("three");
				Assert.Equal(new List<string> { "two", "three" }, (List<string>)Get(logger, "logStack"));
			}
		}
	}
}
