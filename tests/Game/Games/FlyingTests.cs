using System;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	[Collection("EngineHost")]
	public class FlyingTests
	{
		const float Step = FlyingScene.SecondsPerFrame;

		static FlyingScene Start(StartScene start, bool guest = false)
		{
			start.Boot();
			Global.ms_showResultsScreen = false;
			FlyingScene.Prepare(guest);
			var scene = new FlyingScene();
			scene.LoadAndPlayIntro();
			return scene;
		}

		// Steps frames, leaning to follow the line, until the condition holds
		static void FollowUntil(FlyingScene scene, Func<bool> condition, string what)
		{
			MiniGameScene.FramesUntil(condition, what, Step, scene.FollowLine);
		}

		static void Release()
		{
			Input.SetAxis("SensorTorsoCoronal", 0f);
		}

		[Fact]
		public void TheIntroStartsOnceTheLandscapeHasLoadedThenHandsTheCameraBackAndTheFlightBegins()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				FlyingScene.Prepare(false);
				var scene = new FlyingScene();
				Global.LoadLevel(ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f);
				MiniGameScene.FramesUntil(() => scene.m_player != null, "the game scene", Step);
				Assert.True(scene.m_player.IsInCutscene);

				// The landscape region loads, the scene begins and the player model plays the region's intro, filmed by its rig camera
				Animator model = scene.m_player.GetComponentInChildren<Animator>();
				MiniGameScene.FramesUntil(() => model.GetCurrentAnimatorStateInfo(0).IsName(FlyingScene.Intro), "the intro", Step);
				Assert.NotNull(InfiniteLandscapeManager.Instance.GetFirstPath());
				Frames(3, Step);
				Camera camera = scene.m_cameras.GetActiveCamera();
				Assert.Equal(model.transform.FindChildRecursive("Player_Rig:camera").position, camera.transform.position);
				Assert.False(scene.m_player.IsGameplayActive());
				Assert.NotEqual("GO", scene.m_introDone.text);

				// After the intro the camera tweens back to its place behind the player, and the flight goes along the path
				MiniGameScene.FramesUntil(scene.m_player.IsGameplayActive, "the end of the intro", Step);
				Assert.Equal("GO", scene.m_introDone.text);
				Assert.NotNull(camera.GetComponent<TweenPosition>());
				float pathT = scene.m_player.m_pathT;
				Frames(75, Step);	// the 2 s camera tween
				Assert.True(scene.m_player.m_pathT > pathT);
				Assert.Equal(Vector3.zero, camera.transform.localPosition);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LeaningSteersThePlayerByPositionAndGuestsByVelocity(bool guest)
		{
			using (var start = new StartScene())
			{
				var scene = Start(start, guest);
				try
				{
					// Leaning fully to one side takes the player to that side of its path, the movement bar shows it
					FlyingScene.Lean(1f);
					Frames(5, Step);
					float half = 0.5f * scene.m_gameplay.m_pathXsize;
					Assert.True(guest ? scene.Offset < half : scene.Offset > half);	// a guest drifts over, a player is taken there
					MiniGameScene.FramesUntil(() => scene.Offset > 0.9f * scene.m_gameplay.m_pathXsize, "the player at the side", Step);
					Assert.True(scene.m_bar.transform.localPosition.x > scene.m_barBackground.transform.localPosition.x);
					Assert.True(scene.Offset <= scene.m_gameplay.m_pathXsize + 0.01f);

					// Standing straight again: positional control brings the player back to the middle, velocity control keeps it there
					Release();
					Frames(50, Step);
					if (guest) Assert.True(scene.Offset > 0.9f * scene.m_gameplay.m_pathXsize);
					else Assert.True(Mathf.Abs(scene.Offset) < 0.5f);
				}
				finally
				{
					Release();
				}
			}
		}
	}
}
