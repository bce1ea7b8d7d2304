/*
 * Tests the off-screen demonstration avatar's tutorial playback and the display of its chair and
 * hip bar. Avatar builds an inactive rig: a model holding named one-second clips, a chair, tablet,
 * hip bar, camera and one object per camera point. Each test fills in exercise group data and
 * activates the rig. It then checks which parts show, where the camera is attached and the
 * playback speed of each clip.
 */
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Exercises
{
	[Collection("EngineHost")]
	public class OffscreenAvatarTests
	{
		// The demonstration avatar as its prefab holds it: a model with its clips, chair, tablet, hip bar, camera and camera points.
		sealed class Avatar
		{
			public GameObject m_root = Object("Avatar", null, false);
			public OffscreenHumanAvatar m_avatar;
			public Animation m_animation;
			public Camera m_camera;

			public Avatar(OffscreenHumanAvatar.Mode mode, params string[] clips)
			{
				m_avatar = m_root.AddComponent<OffscreenHumanAvatar>();
				m_avatar.m_mode = mode;
				m_avatar.m_3DObject = Object("Model", m_root.transform);
				m_animation = m_avatar.m_3DObject.AddComponent<Animation>();
				foreach (string clip in clips)
					m_animation.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
				m_avatar.m_chair = Object("Chair", m_root.transform).AddComponent<Attachment>();
				m_avatar.m_tablet = Object("Tablet", m_root.transform);
				m_avatar.m_hipBar = Object("HipBar", m_root.transform);
				m_camera = Object("Camera", m_root.transform).AddComponent<Camera>();
				// Fills every slot of the avatar's camera-point array, at whatever length the
				// component gives it, so the index a group picks resolves to an object.
				for (int i = 0; i < m_avatar.m_tutorialAttachCameraPoints.Length; i++)
					m_avatar.m_tutorialAttachCameraPoints[i] = Object("CameraPoint" + i, m_root.transform).transform;
			}

			/// <summary>
			/// Zero stands for a clip that is not playing, so one call tells stopped, forwards (1)
			/// and reversed (-1) apart.
			/// </summary>
			public float Speed(string clip) { return m_animation.IsPlaying(clip) ? m_animation[clip].speed : 0f; }
		}

		[Fact]
		public void TheTutorialAvatarPlaysTheGroupsClipsInPingPongAndShowsTheChairForSitting()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.SittingTwistPrecision1;
				ExerciseManager.ExerciseGroupTableEntry group = ExerciseManager.Instance.CurrentExerciseGroupData();
				group.m_sceneName = "Tutorial_SittingTwist";	// a custom game: its own tutorial clips
				group.m_tutorialAnims = new[] { new AnimationClip { name = "twistLeft", length = 1f }, new AnimationClip { name = "twistRight", length = 1f } };
				group.m_tutorialAnimsPingpong = true;
				// Camera index 2 picks the third camera point, which must become the camera's
				// parent.
				group.m_tutorialAvatarCameraIndex = 2;
				// The Y offset moves the model down by 0.5 in local space.
				group.m_tutorialYOffset = -0.5f;

				var avatar = new Avatar(OffscreenHumanAvatar.Mode.Tutorial, "twistLeft", "twistRight");
				avatar.m_root.SetActive(true);
				Frames(1);

				// A sitting group shows the chair and the hip bar and hides the tablet.
				Assert.True(avatar.m_avatar.m_chair.gameObject.activeSelf);
				Assert.True(avatar.m_avatar.m_hipBar.activeSelf);
				Assert.False(avatar.m_avatar.m_tablet.activeSelf);
				Assert.Same(avatar.m_avatar.m_tutorialAttachCameraPoints[2], avatar.m_camera.transform.parent);
				Assert.Equal(-0.5f, avatar.m_avatar.m_3DObject.transform.localPosition.y, 3);
				Assert.Equal(1f, avatar.Speed("twistLeft"));

				// Worked: 30 frames of 0.04 s make 1.2 s, past the end of the one-second clip.
				Frames(30, 0.04f);	// the first clip ends: played back in reverse
				Assert.Equal(-1f, avatar.Speed("twistLeft"));
				// Another 1.2 s ends the reversed pass; twistLeft stops and twistRight starts.
				Frames(30, 0.04f);	// and then the next clip, forwards
				Assert.Equal(1f, avatar.Speed("twistRight"));
				Assert.Equal(0f, avatar.Speed("twistLeft"));
			}
		}

		// The plan's information popup hands the avatar a group: the hip bar shows when a shown axis comes from the pelvis
		// sensor (top-down games use x, side games y), the chair only for sitting groups.
		[Theory]
		[InlineData(ExerciseManager.ExerciseGroup.PelvisLateralTilt, ExerciseManager.CameraModeType.TopDown, ExerciseManager.SensorType.Pelvis, ExerciseManager.SensorType.Torso, true)]
		[InlineData(ExerciseManager.ExerciseGroup.PelvisLateralTilt, ExerciseManager.CameraModeType.Side, ExerciseManager.SensorType.Pelvis, ExerciseManager.SensorType.Torso, false)]
		[InlineData(ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.CameraModeType.Side, ExerciseManager.SensorType.Torso, ExerciseManager.SensorType.Pelvis, true)]
		[InlineData(ExerciseManager.ExerciseGroup.TwistTorso, ExerciseManager.CameraModeType.Combined, ExerciseManager.SensorType.Torso, ExerciseManager.SensorType.Differential, false)]
		public void TheHipBarShowsForPelvisAxesOfTheGivenGroup(ExerciseManager.ExerciseGroup groupName, ExerciseManager.CameraModeType camera, ExerciseManager.SensorType x, ExerciseManager.SensorType y, bool hipBar)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				ExerciseManager.ExerciseGroupTableEntry group = ExerciseManager.Instance.ExerciseGroupData(groupName);
				group.m_sceneName = "In-Game";
				group.m_cameraMode = camera;
				group.m_sensorInputX.m_sensorType = x;
				group.m_sensorInputY.m_sensorType = y;
				// Fixed mode with no clips: this avatar takes its group from SetExerciseGroupData,
				// not from the current exercise.
				var avatar = new Avatar(OffscreenHumanAvatar.Mode.Fixed);
				avatar.m_root.SetActive(true);
				Frames(1);

				avatar.m_avatar.SetExerciseGroupData(group);
				Frames(1);
				// Row by row: top-down reads x, so pelvis on x shows the bar; side reads y, so
				// torso on y hides it; pelvis on y in side view shows it; combined with torso and
				// differential shows none.
				Assert.Equal(hipBar, avatar.m_avatar.m_hipBar.activeSelf);
				// Neither group is set up here as sitting, so the chair stays hidden in every row.
				Assert.False(avatar.m_avatar.m_chair.gameObject.activeSelf);
			}
		}
	}
}
