/*
 * Builds the tower-stacking exercise scene in code and drives it with the engine host's frames and
 * the desktop sensor axes. TadasanaScene adds a profile, selects the Tadasana mode with the given
 * length and starts a session game. It then builds the session controller, HUD panel, height bar,
 * avatar, item dropper, follow camera and game mode manager under an inactive root, and activates
 * the root once everything is wired. The tests follow a game through the standing countdown, the
 * items dropping, the end of the game and the saved tower height. One test leans the trunk to fail
 * the countdown and watches the batteries run out one by one. Most private fields are set by name
 * through Set.
 */
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	// The "In-Game-Tadasana" scene: the game session controller, the tower game manager with its item dropper, the avatar and
	// the HUD (countdown, batteries, height bar), built as the scene holds them.
	sealed class TadasanaScene
	{
		/// <summary>
		/// Fields kept so the tests can poll the game's state, the countdown text and the camera's
		/// height.
		/// </summary>
		public GameplayManagerGeneric m_gameplay;
		public GameModeManager_Tadasana m_manager;
		public ItemDropper_Tadasana m_dropper;
		public Player_Tadasana m_player;
		public BoxCollider m_playerTop;
		public UILabel m_countDown;
		public TowerFollowCamera m_camera;

		/// <summary>
		/// Forwards to MiniGameScene's helper so the constructor can call With unqualified; this
		/// file statically imports only GameScene.
		/// </summary>
		static T With<T>(string name, Transform parent = null) where T : Component { return MiniGameScene.With<T>(name, parent); }

		static BoxCollider Box(GameObject go, Vector3 size) { BoxCollider box = go.AddComponent<BoxCollider>(); box.size = size; return box; }

		// A stackable item: a box with a model child, particles and a kinematic body.
		static TadasanaItem Item(string name, bool active)
		{
			GameObject go = Object(name, null, active);
			Object("Model", go.transform);
			Box(go, new Vector3(2f, 1f, 2f));
			go.AddComponent<ParticleSystem>();
			go.AddComponent<Rigidbody>();
			TadasanaItem item = go.AddComponent<TadasanaItem>();
			Set(item, "destroyHeight", -50f);
			Set(item, "dropSound", "drop");
			return item;
		}

		/// <summary>
		/// The minutes become the exercise length, which sets when the game completes.
		/// </summary>
		public TadasanaScene(int minutes)
		{
			SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialTadasana;
			ExerciseManager.Instance.CurrentExerciseLengthMinutes = minutes;
			SaveGameManager.Instance.StartNewSessionGame();

			// Everything is attached under an inactive root and activated together at the end, so
			// no component starts with an unset field.
			GameObject root = Object("Scene", null, false);
			m_gameplay = MiniGameScene.Session(root.transform);

			GUIPanel_Tadasana panel = With<GUIPanel_Tadasana>("GUIPanel", root.transform);
			m_countDown = With<UILabel>("CountDown", root.transform);
			Set(panel, "m_labelCountDown", m_countDown);
			Set(panel, "m_UIGridBatteryContainer", With<UIGrid>("Batteries", root.transform));
			// The battery template lives in the scene too; the tests count GUIbattery_Tadasana
			// components, expecting three shown once the template is hidden.
			Set(panel, "guiBatteryTemplate", With<GUIbattery_Tadasana>("Battery", root.transform));

			HeightBar bar = Object("HeightBar", root.transform, false).AddComponent<HeightBar>();
			Set(bar, "dashAmount", 10);
			Set(bar, "dashDistance", 5f);
			Set(bar, "protoEmptyDash", With<UISprite>("Empty", bar.transform).gameObject);
			Set(bar, "protoFullDash", With<UISprite>("Full", bar.transform).gameObject);
			Set(bar, "meterObject", Object("Meter", bar.transform).transform);
			Set(bar, "highscoreObject", Object("Highscore", bar.transform).transform);
			Set(bar, "meterText", With<UILabel>("MeterText", bar.transform));
			Set(bar, "highscoreText", With<UILabel>("HighscoreText", bar.transform));

			// The avatar: its animator, the shining robot material, the balance point and the camera placements
			GameObject avatar = Object("Player", root.transform);
			avatar.AddComponent<Animator>();
			SkinnedMeshRenderer robot = With<SkinnedMeshRenderer>("Robot", avatar.transform);
			robot.material = new Material(Shader.Find("Robot"));
			ConcentricPoint point = Object("ConcentricPoint", avatar.transform, false).AddComponent<ConcentricPoint>();
			Set(point, "outerMaterial", new Material(Shader.Find("Outer")));
			Set(point, "grayScaleEffects", new GrayscaleEffect[0]);
			Set(point, "range", 0.01f);
			Set(point, "clamp", 1f);
			point.gameObject.SetActive(true);
			m_player = avatar.AddComponent<Player_Tadasana>();
			Set(m_player, "robotRenderer", robot);
			Set(m_player, "m_concentricPoint", point);
			Set(m_player, "m_CameraTransform", Object("Camera", root.transform).transform);
			Set(m_player, "m_CameraTransforms", new[] { Object("CamStand", root.transform).transform, Object("CamFailed", root.transform).transform });
			Set(m_player, "angleAmplifier", 1f);
			// The hands collider at height 10 is where items land; the dropper is placed at the
			// same point below.
			m_playerTop = Box(Object("Hands", avatar.transform), new Vector3(2f, 1f, 2f));
			m_playerTop.transform.position = new Vector3(0f, 10f, 0f);
			TadasanaIKTarget ik = With<TadasanaIKTarget>("IK", avatar.transform);
			foreach (string bone in new[] { "leftHand", "leftElbow", "rightHand", "rightElbow" })
				Set(ik, bone, Object(bone, avatar.transform).transform);
			Set(ik, "torso", Box(Object("Torso", avatar.transform), Vector3.one));

			m_dropper = With<ItemDropper_Tadasana>("ItemDropper", root.transform);
			m_dropper.transform.position = m_playerTop.transform.position;
			Set(m_dropper, "m_obstacleObjects", new[] { Item("Crate", false).gameObject });
			Set(m_dropper, "m_PlayerTransform", m_playerTop);
			Set(m_dropper, "m_scorePerItem", 10);
			Set(m_dropper, "m_scoreFloaterLabel", With<UILabel>("ScoreFloater", root.transform));
			Set(m_dropper, "m_uiTracker", With<UITracking3DPoint>("Tracker", root.transform));
			Set(m_dropper, "ikTarget", ik);
			Set(m_dropper, "snitch", Object("Snitch", root.transform).transform);
			TadasanaItem first = Item("FirstItem", true);
			first.transform.parent = root.transform;
			Set(m_dropper, "firstItem", first);
			foreach (string particles in new[] { "m_dropParticles", "m_waterParticles", "m_groundParticles" })
				Set(m_dropper, particles, With<ParticleSystem>(particles, root.transform));
			m_camera = With<TowerFollowCamera>("TowerCamera", root.transform);
			// The camera starts at height 15; the first test checks that it rises above this as
			// the tower grows.
			m_camera.transform.position = new Vector3(0f, 15f, -20f);
			Set(m_camera, "m_Target", first.transform);
			Set(m_dropper, "highestFollowCamera", m_camera);

			m_manager = With<GameModeManager_Tadasana>("GameModeManager", root.transform);
			Set(m_manager, "m_heightBar", bar);
			Set(m_manager, "itemDropper", m_dropper);
			Set(m_manager, "tadasanaPlayer", m_player);
			Animator start = With<Animator>("StartAnimation", root.transform);
			// Disabled so the start animation plays no clip.
			start.enabled = false;
			Set(m_manager, "startAnimation", start);
			Set(m_manager, "cameraPivot", With<MoveToPoint>("CameraPivot", root.transform));
			Set(m_manager, "thresholds", new[] { 0.98f, 0.9f, 0.8f });
			root.SetActive(true);
		}

	}

	[Collection("EngineHost")]
	public class TadasanaTests
	{
		[Fact]
		public void StandingStillStacksTheTowerForTheGameLengthAndRecordsIt()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// Cleared first, so the assertion after the game proves the game itself asked for
				// the results screen.
				Global.ms_showResultsScreen = false;
				var scene = new TadasanaScene(1);
				SaveSessionGame game = SaveGameManager.Instance.CurrentSessionGame;

				// The countdown runs while the player stands still, then the items start dropping onto the tower
				MiniGameScene.FramesUntil(() => scene.m_countDown.text == "3", "the countdown");
				Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<GUIbattery_Tadasana>().Length);	// the batteries shown, the template hidden
				MiniGameScene.FramesUntil(() => scene.m_manager.IsCountDownCompleted, "the end of the countdown");
				Assert.True(scene.m_gameplay.HasGameStarted());
				// Each item is worth 10 (m_scorePerItem), so a score of 20 means two items are on
				// the tower.
				MiniGameScene.FramesUntil(() => game.m_gameScore >= 20, "two items on the tower");
				Assert.True(game.m_highestTower > 1f);
				Assert.True(scene.m_camera.transform.position.y > 15f);	// the camera climbs with the tower

				// After the game length the game completes and the session game is saved with its tower
				MiniGameScene.FramesUntil(scene.m_gameplay.HasGameFinished, "the end of the game");
				Assert.Equal(SaveSessionGame.EndReason.Complete, game.m_endReason);
				Assert.True(Global.ms_showResultsScreen);
				// The saved tower height must match what the manager reports.
				Assert.Equal(game.m_highestTower, scene.m_manager.GetHighestTower());
			}
		}
		[Fact]
		public void LeaningOutOfTheCentreStopsTheCountdownUntilThePlayerStandsStraightAgain()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// Twisting the trunk fully, before the scene is built, makes every countdown fail
				// until the axis is released.
				Input.SetAxis("SensorTorsoTransverse", 1f);	// twisted as far as the trunk goes
				try
				{
					var scene = new TadasanaScene(1);
					MiniGameScene.FramesUntil(scene.m_gameplay.HasGameStarted, "the start of the game");
					MiniGameScene.FramesUntil(() => !scene.m_manager.IsCountingDown, "the failed countdown");
					// The text is expected to stay at "5" when the countdown fails.
					Assert.Equal("5", scene.m_countDown.text);
					// Sixty frames of 0.05 s are three seconds of twisting, which is expected to
					// cost one of the three batteries.
					Frames(60, 0.05f);	// the twist held for three seconds costs one battery
					Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<GUIbattery_Tadasana>().Length);
					Assert.False(scene.m_manager.IsCountDownCompleted);
					Assert.Equal(0u, SaveGameManager.Instance.CurrentSessionGame.m_score);

					Input.SetAxis("SensorTorsoTransverse", 0f);
					MiniGameScene.FramesUntil(() => scene.m_manager.IsCountingDown, "the countdown to start again");
					Input.SetAxis("SensorTorsoTransverse", 1f);	// leaning again costs the next
					MiniGameScene.FramesUntil(() => !scene.m_manager.IsCountingDown, "the second failed countdown");
					// Twenty frames of 0.05 s are one second; by then the second battery is
					// expected to be gone, leaving one.
					Frames(20, 0.05f);
					Assert.Single(UnityEngine.Object.FindObjectsOfType<GUIbattery_Tadasana>());

					Input.SetAxis("SensorTorsoTransverse", 0f);
					MiniGameScene.FramesUntil(() => scene.m_manager.IsCountingDown, "the countdown to start again");
					MiniGameScene.FramesUntil(() => scene.m_manager.IsCountDownCompleted, "the end of the countdown");
				}
				finally
				{
					// The axis is reset even if an assertion fails, so later tests in the shared
					// engine host do not start twisted.
					Input.SetAxis("SensorTorsoTransverse", 0f);
				}
			}
		}
		[Fact]
		public void TheHeightBarShowsTheTowersHeightInMetres()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				var scene = new TadasanaScene(1);
				SaveSessionGame game = SaveGameManager.Instance.CurrentSessionGame;
				// Three items at 10 points each give a score of 30.
				MiniGameScene.FramesUntil(() => scene.m_manager.IsCountDownCompleted && game.m_gameScore >= 30, "three items on the tower");
				scene.m_dropper.StopSpawning();
				// Forty frames of 0.05 s give the last item two seconds to land before the height
				// is read.
				Frames(40, 0.05f);	// the last item lands

				// A minute's tower fills the bar's ten dashes at 60 items; the label gives the metres themselves
				UILabel meters = (UILabel)Get(UnityEngine.Object.FindObjectOfType<HeightBar>(), "meterText");
				Assert.True(game.m_highestTower >= 3f);
				// The label is expected to show the localized metres string for the highest tower
				// height rounded to a whole number.
				Assert.Equal(Localization.Localize("METERS_SHORT", Mathf.RoundToInt(game.m_highestTower)), meters.text);
			}
		}
	}
}
