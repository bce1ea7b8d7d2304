/*
 * Checks components that change materials, shader globals and renderers in the engine host. The
 * areas are world curvature and fog settings, a sky dome that follows the camera, texture
 * flipbooks and atlases, camera-facing and fading helpers, render-queue offsets, delayed
 * renderers, and material swaps driven by game events or the profile's snitch house height.
 * WithMaterial gives each test a renderer with its own material, and the two game-event tests boot
 * the start scene inside a using block to get a profile and a running game.
 */
using System;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Games;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.AV.EffectsTests;

namespace Valedo.Tests.Game.AV
{
	[Collection("EngineHost")]
	public class MaterialTests
	{
		/// <summary>
		/// Each call makes a new material with the diffuse shader, so tests can check swaps by
		/// reference.
		/// </summary>
		static Renderer WithMaterial(string name, Texture texture = null)
		{
			MeshRenderer renderer = Object(name).AddComponent<MeshRenderer>();
			renderer.sharedMaterial = new Material(Shader.Find("ValedoHome/Diffuse")) { mainTexture = texture };
			return renderer;
		}

		[Fact]
		public void RenderSettingsCurveTheWorldBeforeCullingAndTheSkyDomeFollowsTheCamera()
		{
			EngineHost.Reset();
			// Fog starts on so that the assertion below can show GameRenderSettings turning it
			// off.
			RenderSettings.fog = true;
			Camera camera = MainCamera(new Vector3(5f, 2f, 30f));
			camera.backgroundColor = new Color(0.2f, 0.4f, 0.8f, 1f);
			// The camera stays inactive while the render values are set: a fog ramp texture and a
			// cull distance of 150 for layer 8.
			camera.gameObject.SetActive(false);
			GameRenderSettings settings = camera.gameObject.AddComponent<GameRenderSettings>();
			Texture2D ramp = new Texture2D(4, 1);
			settings.m_renderValues.m_fogRampTexture = ramp;
			settings.m_renderValues.m_layerCullDistances[8] = 150f;
			camera.gameObject.SetActive(true);

			GameObject sky = Object("SkyDome", null, false);
			sky.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
			Renderer dome = WithMaterial("Dome");
			dome.transform.parent = sky.transform;
			SkyDome skyDome = sky.AddComponent<SkyDome>();
			skyDome.m_offsetFromCamera = new Vector3(0f, -10f, 0f);
			skyDome.m_hasTint = true;
			sky.SetActive(true);
			Frames(1);

			Assert.Same(settings, GameRenderSettings.Current);
			// After one frame the settings are current, their values sit in the shader globals,
			// and the layer cull distance has been copied onto the camera.
			Assert.Equal(0.356f, (float)ShaderGlobal("_CurveZStart"));
			Assert.Equal(-200f, (float)ShaderGlobal("_CurveAmount"));
			Assert.Equal(1f, (float)ShaderGlobal("_CustomFogEnabled"));
			Assert.Same(ramp, ShaderGlobal("_CustomFogRamp"));
			Assert.False(RenderSettings.fog);
			Assert.Equal(150f, camera.layerCullDistances[8]);

			// New values reach the shaders once marked dirty.
			settings.m_renderValues.m_curveAmount = -50f;
			Frames(1);
			Assert.Equal(-200f, (float)ShaderGlobal("_CurveAmount"));
			settings.MarkDirty();
			Frames(1);
			Assert.Equal(-50f, (float)ShaderGlobal("_CurveAmount"));

			// The sky moves to the camera plus its offset: (-3, 1, 80) + (0, -10, 0) = (-3, -9,
			// 80). It keeps its starting 30 degree turn even though its rotation was reset, and
			// its tint follows the camera's background colour.
			camera.transform.position = new Vector3(-3f, 1f, 80f);
			camera.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			sky.transform.rotation = Quaternion.identity;
			Frames(1);
			Assert.Equal(new Vector3(-3f, -9f, 80f), sky.transform.position);
			Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 30f, 0f), sky.transform.rotation) < 0.01f);
			Assert.Equal(camera.backgroundColor, dome.material.GetColor("_Color"));
			EngineHost.Reset();
		}

		[Fact]
		public void AnimatedMaterialsStepThroughTheirFramesAndPutTheOriginalsBack()
		{
			EngineHost.Reset();
			Texture2D original = new Texture2D(8, 8);
			Texture2D[] frames = { new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8) };
			Renderer waterfall = WithMaterial("Waterfall", original);
			waterfall.gameObject.SetActive(false);
			AnimatedMaterialTexture flipbook = waterfall.gameObject.AddComponent<AnimatedMaterialTexture>();
			// Three textures at 10 fps; each loop pass below advances two frames of 0.05, which is
			// one tenth of a second and so one animation frame.
			flipbook.m_frames = frames;
			flipbook.m_fps = 10f;
			Renderer fire = WithMaterial("Fire");
			fire.gameObject.SetActive(false);
			AnimatedTPageMaterialTexture atlas = fire.gameObject.AddComponent<AnimatedTPageMaterialTexture>();
			// A 2 by 2 atlas, so the texture scale is 0.5 on both axes.
			atlas.m_xTiles = atlas.m_yTiles = 2;
			atlas.m_fps = 10f;
			Projector projector = Object("Shadow").AddComponent<Projector>();
			projector.material = new Material(Shader.Find("Projector"));
			projector.material.SetTexture("_ShadowTex", original);
			projector.gameObject.SetActive(false);
			projector.gameObject.AddComponent<AnimatedProjectorTexture>().m_frames = frames;
			GameObject sea = Object("Sea", null, false);
			AnimateMaterialCaustics caustics = sea.AddComponent<AnimateMaterialCaustics>();
			caustics.m_frames = frames;
			caustics.m_rotationAngles = new Vector3(90f, 0f, 0f);
			caustics.m_fps = 10f;
			sea.AddComponent<MaterialCausticsWobble>().m_wobbleAmplitudeX = 0.5f;
			foreach (GameObject go in new[] { waterfall.gameObject, fire.gameObject, projector.gameObject, sea })
				go.SetActive(true);

			Material water = waterfall.sharedMaterial, flames = fire.sharedMaterial;
			// Tile order: top row left to right, then bottom row.
			Vector2[] offsets = { new Vector2(0f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0f), new Vector2(0.5f, 0f) };
			Frames(1, 0.05f);
			for (int i = 0; i < 4; i++)
			{
				// The flipbook and the caustics cycle through the three textures (i % 3), while
				// the atlas cycles through its four tiles.
				Assert.Same(frames[i % 3], water.mainTexture);
				Assert.Same(frames[i % 3], ShaderGlobal("_CausticTex"));
				Assert.Equal(new Vector2(0.5f, 0.5f), flames.mainTextureScale);
				Assert.Equal(offsets[i], flames.mainTextureOffset);
				Frames(2, 0.05f);
			}
			// The 90 degree turn about X makes the caustic matrix send +Z almost straight down.
			Assert.True(((Matrix4x4)ShaderGlobal("_CausticMatrix")).MultiplyVector(Vector3.forward).y < -0.99f);
			Assert.Equal(new Vector4(0.5f, 0.2f, 2f, 2f), (Vector4)ShaderGlobal("_CausticWobbleAmplitudeFrequency"));
			Assert.Contains(projector.material.GetTexture("_ShadowTex"), frames);

			// Disabling the atlas puts the texture scale and offset back to 1 and 0.
			fire.gameObject.SetActive(false);
			Assert.Equal(Vector2.one, flames.mainTextureScale);
			Assert.Equal(Vector2.zero, flames.mainTextureOffset);
			// After destruction, the flipbook and the projector put their original textures back
			// within a frame.
			UnityEngine.Object.Destroy(waterfall.gameObject);
			UnityEngine.Object.Destroy(projector.gameObject);
			Frames(1);
			Assert.Same(original, water.mainTexture);
			Assert.Same(original, projector.material.GetTexture("_ShadowTex"));
			EngineHost.Reset();
		}

		[Fact]
		public void LookHelpersFaceTheCameraFadeNearItOffsetQueuesShowLateAndFollowTheMaterial()
		{
			EngineHost.Reset();
			Camera camera = MainCamera(new Vector3(0f, 0f, -10f));
			GameObject sign = Object("Sign");
			sign.transform.position = new Vector3(3f, 0f, 0f);
			sign.AddComponent<CameraFacingBillboard>();
			Frames(1);
			// The billboard faces opposite to the camera's forward: -Z while the camera looks
			// along +Z, and -X once the camera turns to look along +X.
			Assert.True(Vector3.Angle(Vector3.back, sign.transform.forward) < 0.01f);
			camera.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			Frames(1);
			Assert.True(Vector3.Angle(Vector3.left, sign.transform.forward) < 0.01f);

			Renderer plant = WithMaterial("Plant");
			// The plant is 2 units from the camera, so it gets the fade shader at half alpha; at
			// 12 units it goes back to the diffuse shader at full alpha.
			plant.transform.position = new Vector3(0f, 0f, -8f);
			Shader fade = Shader.Find("ValedoHome/Fade");
			plant.gameObject.AddComponent<FadeMaterialNearCamera>().m_fadeShader = fade;
			Frames(1);
			Assert.Same(fade, plant.material.shader);
			Assert.Equal(0.5f, plant.material.GetColor("_Color").a, 3);
			camera.transform.position = new Vector3(0f, 0f, -20f);
			Frames(1);
			Assert.Equal("ValedoHome/Diffuse", plant.material.shader.name);
			Assert.Equal(1f, plant.material.GetColor("_Color").a);

			MeshRenderer glass = Object("Glass", null, false).AddComponent<MeshRenderer>();
			Material clear = new Material(Shader.Find("A")) { renderQueue = 3000 }, frame = new Material(Shader.Find("B"));
			glass.sharedMaterials = new[] { clear, frame };
			glass.gameObject.AddComponent<MaterialRenderQueueOffset>().m_queueOffset = 5;
			glass.gameObject.SetActive(true);
			Frames(1);
			// Both materials get the offset of 5 (3000 to 3005 and 2000 to 2005), but on copies:
			// the original clear material keeps 3000.
			Assert.Equal(new[] { 3005, 2005 }, Array.ConvertAll(glass.sharedMaterials, m => m.renderQueue));
			Assert.Equal(3000, clear.renderQueue);

			Renderer late = WithMaterial("Late");
			late.enabled = false;
			EnableRenderer show = late.gameObject.AddComponent<EnableRenderer>();
			show.m_Renderer = late;
			// A delay of 3 leaves the renderer off after two frames and turns it on with the
			// third.
			show.m_FrameDelay = 3;
			Frames(2);
			Assert.False(late.enabled);
			Frames(1);
			Assert.True(late.enabled);

			Renderer halo = WithMaterial("Halo");
			halo.material.color = new Color(1f, 1f, 1f, 0.5f);
			GameObject motes = Object("Motes", null, false);
			ParticleSystem particles = motes.AddComponent<ParticleSystem>();
			MaterialBasedParticleChanger changer = motes.AddComponent<MaterialBasedParticleChanger>();
			Set(changer, "m_MeshRenderer", halo);
			Set(changer, "m_MaxEmissionRate", 40);
			Set(changer, "m_MinSpeed", 1f);
			Set(changer, "m_MaxSpeed", 3f);
			motes.SetActive(true);
			Frames(2);
			// The halo's alpha of 0.5 scales both outputs: emission 0.5 * 40 = 20, and speed 1 +
			// 0.5 * (3 - 1) = 2.
			Assert.Equal(20f, particles.emissionRate);
			Assert.Equal(2f, particles.startSpeed);
			EngineHost.Reset();
		}

		[Fact]
		public void AnItemDroppingOnTheTowerTriggersTheAnimationAndSwapsTheMaterial()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				// Builds a Tadasana game at difficulty 1, whose dropper raises the events both
				// listeners subscribe to.
				var scene = new TadasanaScene(1);
				GameObject splash = Object("Splash", null, false);
				Animator animator = splash.AddComponent<Animator>();
				TriggerOnEvent trigger = splash.AddComponent<TriggerOnEvent>();
				Set(trigger, "listenTo", scene.m_dropper);
				Set(trigger, "trigger", "splash");
				Renderer tower = WithMaterial("TowerLights");
				Material lit = new Material(Shader.Find("Lit"));
				SwapMaterialForEvent swap = splash.AddComponent<SwapMaterialForEvent>();
				Set(swap, "m_listenTo", scene.m_dropper);
				Set(swap, "m_renderers", new[] { tower });
				Set(swap, "m_eventMaterial", lit);
				splash.SetActive(true);
				Frames(2);
				Assert.False(animator.GetBool("splash"));
				Assert.NotSame(lit, tower.sharedMaterial);

				// The components wait until a score of 10 shows that an item has landed, then the
				// animator's splash flag is set and the tower wears the lit material.
				MiniGameScene.FramesUntil(() => SaveGameManager.Instance.CurrentSessionGame.m_gameScore >= 10, "an item dropped on the tower");
				Assert.True(animator.GetBool("splash"));
				Assert.Same(lit, tower.sharedMaterial);
			}
		}

		[Fact]
		public void TheSnitchWearsTheSkinOfItsHouseHeight()
		{
			using (var start = new StartScene())
			{
				start.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				// House height 3 is expected to select skins[2], the third skin.
				SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetHouseHeight(ExerciseManager.ExerciseGroup.SpecialSnitchGame, 3);
				Material[] skins = new Material[5];
				for (int i = 0; i < 5; i++) skins[i] = new Material(Shader.Find("Skin" + i));
				Renderer body = WithMaterial("Body");
				GameObject snitch = Object("Snitch", null, false);
				SnitchMaterialChanger changer = snitch.AddComponent<SnitchMaterialChanger>();
				changer.m_skins = skins;
				// The null entry has to be skipped without error for the test to reach its
				// assertion.
				changer.m_renderers = new[] { body, null };
				snitch.SetActive(true);
				Frames(1);
				Assert.Same(skins[2], body.sharedMaterial);
			}
		}
	}
}
