/*
 * Runs image effects, motion helpers, camera shake, particle helpers and ribbons in the engine
 * host. Values handed to materials and shader globals are read back through reflection on the
 * host's fields. Value, ShaderGlobal and MainCamera are shared with MaterialTests through a static
 * import. Each test resets the engine host before and after itself, and tests that pause the game
 * undo the pause in a finally block, so a failed assertion doesn't leave later tests paused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Games;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.AV
{
	[Collection("EngineHost")]
	public class EffectsTests
	{
		// A value the code gave a material or a global shader property (Unity keeps them for the GPU; read back here).
		internal static object Value(Material material, string property) { return ((Dictionary<string, object>)Get(material, "m_values"))[property]; }
		/// <summary>
		/// Reads the private static table of global shader properties; it throws if the code never
		/// set the property.
		/// </summary>
		internal static object ShaderGlobal(string property)
		{
			var globals = (Dictionary<string, object>)typeof(Shader).GetField("s_globals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return globals[property];
		}

		/// <summary>
		/// Creates a camera tagged MainCamera at the given position.
		/// </summary>
		internal static Camera MainCamera(Vector3 position)
		{
			GameObject go = Object("Main Camera");
			go.tag = "MainCamera";
			go.transform.position = position;
			return go.AddComponent<Camera>();
		}

		[Fact]
		public void PausingFadesTheBlurAndVignetteInAndResumingFadesThemOutAndOff()
		{
			EngineHost.Reset();
			Camera camera = MainCamera(Vector3.zero);
			// The camera stays inactive while the blur is set up disabled and registered with
			// EffectEnableWhenPaused.
			camera.gameObject.SetActive(false);
			MainSceneDisableEffect blur = camera.gameObject.AddComponent<MainSceneDisableEffect>();
			blur.m_effectShader = Shader.Find("ValedoHome/ImageEffect/MainSceneDisable");
			blur.enabled = false;
			camera.gameObject.AddComponent<EffectEnableWhenPaused>().m_effects = new EffectBase[] { blur };
			camera.gameObject.SetActive(true);
			Frames(2);
			try
			{
				// Pausing is expected to enable the blur at once, then fade the vignette in:
				// partway after two short frames, and at 3 with blur size 2.5 after ten more.
				Global.Pause(true, true);
				Assert.True(blur.enabled);
				Frames(2, 0.05f);
				var material = (Material)Get(blur, "m_effectMaterial");
				Assert.InRange(material.GetFloat("_VignetteIntensity"), 0.1f, 2.9f);
				Frames(10, 0.05f);
				Assert.Equal(3f, material.GetFloat("_VignetteIntensity"), 3);
				Assert.Equal(2.5f, material.GetFloat("_BlurSize"), 3);

				// On resume the blur stays enabled while the vignette fades back out, and it is
				// switched off only once the fade has finished.
				Global.Pause(false, true);
				Frames(2, 0.05f);
				Assert.True(blur.enabled);
				Assert.InRange(material.GetFloat("_VignetteIntensity"), 0.1f, 2.9f);
				Frames(10, 0.05f);
				Assert.False(blur.enabled);
			}
			finally { Global.Pause(false, true); EngineHost.Reset(); }
		}

		[Fact]
		public void DecorativeImageEffectsFeedTheirSettingsToTheShaderOrSwitchOffWithoutImageEffects()
		{
			EngineHost.Reset();
			Camera camera = MainCamera(Vector3.zero);
			LightrayEffect rays = camera.gameObject.AddComponent<LightrayEffect>();
			UnderwaterEffect water = camera.gameObject.AddComponent<UnderwaterEffect>();
			Frames(2);
			var raysMaterial = (Material)Get(rays, "m_effectMaterial");
			Assert.Equal("ValedoHome/ImageEffect/Lightrays", raysMaterial.shader.name);
			// Value reads the vector exactly as the effect stored it on the material.
			Assert.Equal(new Vector4(0.3f, 0.3f, 0.75f, 0.35f), Value(raysMaterial, "_RayValues"));
			// The light-ray source texture is a quarter of the screen width (a shift right by 2);
			// for example, 1024 pixels gives 256.
			Assert.Equal(Screen.width >> 2, raysMaterial.GetTexture("_LightRaySource").width);
			var waterMaterial = (Material)Get(water, "m_effectMaterial");
			// The underwater amplitude is 5 percent of the screen width and height.
			Assert.Equal(new Vector4(0.05f * Screen.width, 0.05f * Screen.height, 0f, 0f), Value(waterMaterial, "_Amplitude"));

			EngineHost.Reset();
			// A static host flag, restored in finally; without image-effect support a new
			// light-ray effect is expected to disable itself within one frame.
			SystemInfo.supportsImageEffects = false;
			try
			{
				rays = MainCamera(Vector3.zero).gameObject.AddComponent<LightrayEffect>();
				Frames(1);
				Assert.False(rays.enabled);
			}
			finally { SystemInfo.supportsImageEffects = true; EngineHost.Reset(); }
		}

		[Fact]
		public void WaypointFollowerMovesAlongItsWaypointsAtItsSpeedAndStopsOrLoops()
		{
			EngineHost.Reset();
			Transform[] waypoints = { Object("A").transform, Object("B").transform, Object("C").transform };
			waypoints[0].position = new Vector3(0f, 0f, 10f);
			waypoints[1].position = new Vector3(10f, 0f, 10f);
			waypoints[2].position = new Vector3(10f, 0f, 0f);
			GameObject fish = Object("Fish", null, false);
			fish.transform.position = new Vector3(0f, 0f, 1f);
			WaypointFollower follower = fish.AddComponent<WaypointFollower>();
			// Waypoints run from A (0,0,10) to B (10,0,10) to C (10,0,0), and the fish starts at
			// (0,0,1) heading for A at 10 units per second.
			follower.m_waypoints = waypoints;
			follower.m_distancePerSecond = 10f;
			follower.m_turnDegreesPerSecond = 360f;
			fish.SetActive(true);

			// After 25 frames the fish has moved 5 units to z 6, which means half a second at 10
			// units per second, and it faces straight along +Z.
			Frames(25);
			Assert.True(Vector3.Distance(new Vector3(0f, 0f, 6f), fish.transform.position) < 0.01f);
			Assert.True(Vector3.Angle(Vector3.forward, fish.transform.forward) < 1f);
			// Ten paused frames must leave the fish where it was.
			Global.Pause(true, false);
			Frames(10);
			Global.Pause(false, false);
			Assert.True(Vector3.Distance(new Vector3(0f, 0f, 6f), fish.transform.position) < 0.01f);

			// Without looping, the fish stops exactly on C, facing -Z, which is the direction of
			// the B-to-C leg.
			Frames(200);
			Assert.Equal(waypoints[2].position, fish.transform.position);
			Assert.True(Vector3.Angle(Vector3.back, fish.transform.forward) < 1f);

			// With looping on, re-enabling restarts the path; 80 frames later the fish is expected
			// on the A-to-B leg at z 10, strictly between its ends.
			follower.m_loop = true;
			fish.SetActive(false);
			fish.SetActive(true);
			Frames(80);
			Assert.Equal(10f, fish.transform.position.z, 3);
			Assert.InRange(fish.transform.position.x, 0.1f, 9.9f);
			EngineHost.Reset();
		}

		[Fact]
		public void ScreenShakeJittersForItsDurationThenSettlesBackWhereItWas()
		{
			EngineHost.Reset();
			GameObject rig = Object("CameraRig");
			Transform cam = Object("Camera", rig.transform).transform;
			cam.localPosition = new Vector3(1f, 2f, 3f);
			ScreenShake shake = cam.gameObject.AddComponent<ScreenShake>();
			Frames(1);
			// After a timed shake the local position moves at least once in 25 frames, then
			// returns exactly to (1,2,3).
			shake.StartShake(2f, 0.5f);
			float furthest = 0f;
			for (int i = 0; i < 25; i++) { Frames(1); furthest = Math.Max(furthest, Vector3.Distance(cam.localPosition, new Vector3(1f, 2f, 3f))); }
			Assert.True(furthest > 0f);
			MiniGameScene.FramesUntil(() => cam.localPosition == new Vector3(1f, 2f, 3f), "the camera settling back");

			// The kick overload pushes the camera up by more than 0.5 within ten frames, then it
			// settles back exactly.
			shake.StartShake(new Vector3(0f, 10f, 0f), 0f, 0.5f);
			Frames(10);
			Assert.True(cam.localPosition.y > 2.5f);
			MiniGameScene.FramesUntil(() => cam.localPosition == new Vector3(1f, 2f, 3f), "the camera settling back after the kick");
			EngineHost.Reset();
		}

		[Fact]
		public void EffectHelpersScaleParticlesByIntensityPickMeshesAndClipsAndKillTheEffect()
		{
			EngineHost.Reset();
			GameObject burst = Object("Burst", null, false);
			EffectBase root = burst.AddComponent<EffectBase>();
			burst.AddComponent<ParticleSystem>().startLifetime = 2f;
			// The root's particles live 2 seconds, while KillAfterTime is set to 1 second.
			GameScene.Set(burst.AddComponent<KillAfterTime>(), "m_lifetime", 1f);
			GameObject sparksObject = Object("Sparks", burst.transform);
			ParticleSystem sparks = sparksObject.AddComponent<ParticleSystem>();
			ParticleEffect effect = sparksObject.AddComponent<ParticleEffect>();
			GameScene.Set(effect, "m_intensityControls", new ParticleEffect.ParticleIntensityControls
			{
				m_emissionRateCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f),
				m_size = true,
				m_sizeCurve = AnimationCurve.Linear(0f, 0.5f, 1f, 2f),
			});
			GameObject ring = Object("Ring", burst.transform);
			ring.AddComponent<MaintainInitialRotation>();
			Animation animation = ring.AddComponent<Animation>();
			animation.AddClip(new AnimationClip { name = "spin" }, "spin");
			animation.AddClip(new AnimationClip { name = "wobble" }, "wobble");
			ring.AddComponent<RandomLegacyAnimation>();
			burst.SetActive(true);

			// The SetEffectIntensity action drives the effect root; the particles follow their curves.
			root.SetEffectIntensityRecursive(0.5f);
			Assert.Equal(5f, sparks.emissionRate, 3);
			Assert.Equal(1.25f, sparks.startSize, 3);
			root.EnableEffectRecursive(false);
			Assert.False(sparks.enableEmission);

			// The parent turns 90 degrees, but MaintainInitialRotation keeps the ring at its
			// starting identity rotation, and RandomLegacyAnimation plays exactly one of the two
			// clips.
			burst.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			Frames(1);
			Assert.True(Quaternion.Angle(Quaternion.identity, ring.transform.rotation) < 0.01f);
			Assert.True(animation.IsPlaying("spin") != animation.IsPlaying("wobble"));

			// The burst is still alive after 60 frames and destroyed after 120, which Unity's
			// overloaded == reports as null.
			Frames(60);
			Assert.False(burst == null);
			Frames(60);
			Assert.True(burst == null);

			// Paired random meshes pick the same index.
			for (int n = 0; n < 6; n++)
			{
				Mesh[] rocks = { new Mesh(), new Mesh(), new Mesh() }, shadows = { new Mesh(), new Mesh(), new Mesh() };
				GameObject rock = Object("Rock", null, false), shadow = Object("Shadow", null, false);
				RandomMesh rockMesh = rock.AddComponent<RandomMesh>(), shadowMesh = shadow.AddComponent<RandomMesh>();
				rock.AddComponent<MeshFilter>();
				shadow.AddComponent<MeshFilter>();
				rockMesh.m_meshes = rocks;
				shadowMesh.m_meshes = shadows;
				rockMesh.m_pairedRandomMeshes = new[] { shadowMesh };
				rock.SetActive(true);
				shadow.SetActive(true);
				Frames(1);
				Assert.Equal(Array.IndexOf(rocks, rock.GetComponent<MeshFilter>().sharedMesh), Array.IndexOf(shadows, shadow.GetComponent<MeshFilter>().sharedMesh));
			}
			EngineHost.Reset();
		}

		[Fact]
		public void RibbonTrailsBehindItsMoverParticlesRunOnInRealTimeWhilePausedAndBurstsScale()
		{
			EngineHost.Reset();
			MainCamera(new Vector3(20f, 5f, 0f));
			GameObject snitch = Object("Snitch");
			GameObject ribbonObject = Object("Ribbon", snitch.transform, false);
			ribbonObject.AddComponent<MeshFilter>();
			ribbonObject.AddComponent<MeshRenderer>();
			RibbonEffect ribbon = ribbonObject.AddComponent<RibbonEffect>();
			ribbon.m_numOfDrawPoints = 20;
			ribbon.m_totalLength = 10f;
			ribbon.m_alphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			ribbon.m_widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			ribbon.m_secondsBetweenPointDecay = 1f;
			ribbonObject.SetActive(true);
			// The snitch moves one unit along Z each frame from 0 to 39, and the ribbon's 20
			// points trail behind it.
			for (int i = 0; i < 40; i++) { snitch.transform.position = new Vector3(0f, 0f, i); Frames(1); }
			Mesh mesh = ribbonObject.GetComponent<MeshFilter>().mesh;
			float minZ = mesh.vertices.Min(v => v.z), maxZ = mesh.vertices.Max(v => v.z);
			Assert.InRange(minZ, 19f, 29f);
			// The newest vertices sit at the snitch's last position, z 39, and the oldest lie
			// between z 19 and 29.
			Assert.InRange(maxZ, 39f, 39.01f);
			Assert.All(mesh.colors32, c => Assert.Equal(255, c.a));
			// Half intensity on the constant alpha curve brings every vertex alpha from 255 down
			// to 127 or 128.
			ribbon.SetEffectIntensityFromCurveRecursive(0.5f);
			Frames(1);
			Assert.All(mesh.colors32, c => Assert.InRange(c.a, 127, 128));
			// Once the effect is disabled the mesh is frozen, so moving the snitch leaves the
			// vertices unchanged.
			ribbon.EnableEffectRecursive(false);
			Vector3[] held = mesh.vertices;
			snitch.transform.position = new Vector3(0f, 0f, 50f);
			Frames(2);
			Assert.Equal(held, mesh.vertices);

			GameObject bubbles = Object("Bubbles", null, false);
			ParticleSystem particles = bubbles.AddComponent<ParticleSystem>();
			RealTimeParticleSystem realTime = bubbles.AddComponent<RealTimeParticleSystem>();
			bubbles.SetActive(true);
			try
			{
				// While paused, ten frames of 0.05 are expected to advance the particle time to
				// between 0.3 and 0.6 with the system still playing; on resume the real-time
				// component disables itself.
				Global.Pause(true, true);
				Frames(10, 0.05f);
				Assert.InRange(particles.time, 0.3f, 0.6f);
				Assert.True(particles.isPlaying);
				Global.Pause(false, true);
				Assert.False(realTime.enabled);
			}
			finally { Global.Pause(false, true); }

			ScalableParticleSystemBurst scalable = Object("Splash").AddComponent<ScalableParticleSystemBurst>();
			// The parameter type is a private nested type, so both the array and its single
			// element are built through reflection.
			Type parametersType = typeof(ScalableParticleSystemBurst).GetNestedType("ParticleSystemScaleParameters", BindingFlags.NonPublic);
			Array parameters = Array.CreateInstance(parametersType, 1);
			object splash = Activator.CreateInstance(parametersType);
			Set(splash, "particleSystem", scalable.gameObject.AddComponent<ParticleSystem>());
			Set(splash, "startScale", 0.5f);
			Set(splash, "maxBurstEmission", 10f);
			parameters.SetValue(splash, 0);
			Set(scalable, "m_particleSystemsToScale", parameters);
			// Two bursts at 0.2 and 0.75 with a starting scale of 0.5 and at most 10 per burst are
			// expected to leave five particles.
			scalable.Burst(0.2f);
			scalable.Burst(0.75f);
			Assert.Equal(5, scalable.GetComponent<ParticleSystem>().particleCount);
			EngineHost.Reset();
		}
	}
}
