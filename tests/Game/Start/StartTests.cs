/*
 * Tests the host entry point: Program.Main boots the game to PressStart, creates the singletons,
 * runs a set number of frames and then requests quit. A second test checks that a GlobalLoader in
 * a later scene leaves the existing singletons in place and removes itself.
 */
using UnityEngine;
using ValedoHome;
using Xunit;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class StartTests
	{
		[Fact]
		public void HostBootsTheGameToPressStartAndRunsItsFrames()
		{
			using (var scene = new StartScene())
			{
				// Main boots by itself, so the engine and the loaded flag are reset here instead
				// of through scene.Boot.
				EngineHost.Reset();
				Global.ms_gameLoaded = false;
				// Runs 30 frames on the scene's data folder; return code 0, a quit request and a
				// PlayerPrefs.txt in that folder are expected.
				int rc = ValedoHome.Host.Program.Main(new[] { "--frames", "30", "--data", scene.m_data });

				Assert.Equal(0, rc);
				Assert.Equal("PressStart", Application.loadedLevelName);
				Assert.True(scene.Logged("Loading level PressStart"));
				Assert.NotNull(SaveGameManager.Instance);
				Assert.NotNull(ExerciseManager.Instance);
				Assert.NotNull(DeviceManager.Instance);
				Assert.NotNull(AnalyticsManager.Instance);
				Assert.NotNull(AndroidBackButton.Instance);
				Assert.NotNull(SensorManager.Instance);
				Assert.NotNull(InputManager.Instance);
				Assert.True(EngineHost.QuitRequested);
				Assert.True(System.IO.File.Exists(System.IO.Path.Combine(scene.m_data, "PlayerPrefs.txt")));
			}
		}

		[Fact]
		public void GlobalLoaderInAnotherSceneLoadsTheSingletonsOnlyOnce()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				// The registered scene creates a GlobalLoader; after loading it the same
				// SaveGameManager remains and the loader object no longer exists.
				EngineHost.RegisterScene("Frontend", () => new GameObject("GlobalLoader").AddComponent<GlobalLoader>());
				SaveGameManager first = SaveGameManager.Instance;
				Application.LoadLevel("Frontend");
				GameScene.Frames(3);

				Assert.Equal("Frontend", Application.loadedLevelName);
				Assert.Same(first, SaveGameManager.Instance);
				Assert.Null(GameObject.Find("GlobalLoader"));
			}
		}
	}
}
