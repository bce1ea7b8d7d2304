/*
 * Poses a tutorial character to mirror the current exercise. Start reads the exercise group data
 * once to choose props (hip bar, tablet, chair), set up one or two animation clips, parent the
 * camera to a joint and set up foot-stance IK. For most exercise types, Update then sets the
 * clips' normalized time directly instead of letting them play. During a lead-in countdown that
 * time comes from the remaining lead-in; afterwards it comes from the player's position on its
 * path, mapped through each clip's negative, middle and positive times.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/TutorialHumanAvatar")]
	public class TutorialHumanAvatar : MonoBehaviour
	{
		public GameObject m_3DObject;
		public Transform[] m_cameraAttachObjects = new Transform[4];
		public Attachment m_chair;
		public GameObject m_hipBar;
		public GameObject m_tablet;
		public float m_animBlendTime = 0.5f;
		private Animation m_animation;
		private ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;

		private AnimationClip m_animClip1;
		private string m_animName1 = string.Empty;
		private float m_animMidTime1 = 0.5f;
		private float m_animNegTime1 = 0.25f;
		private float m_animPosTime1 = 0.75f;

		private AnimationClip m_animClip2;
		private string m_animName2 = string.Empty;
		private float m_animMidTime2 = 0.5f;
		private float m_animNegTime2 = 0.25f;
		private float m_animPosTime2 = 0.75f;

		private float m_initialLeadInTime = -1f;

		Challenge.ChallengeFootStandType stance = Challenge.ChallengeFootStandType.Normal;

		[SerializeField]
		private GameObject m_IKLimbRightLeg;
		[SerializeField]
		private GameObject m_IKLimbLeftLeg;
		[SerializeField]
		private Animator m_IKLimbAnimator;
		[SerializeField]
		private AnimationSync m_animationSync;

		protected virtual void Start()
		{
			m_animation = m_3DObject.GetComponent<Animation>();

			m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();

			// Only show the large hip rotation bar if the character is being moved by the hips
			if (m_hipBar != null)
			{
				if (ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Special)
				{
					m_hipBar.SetActive(false);
				}
				else
				{
					ExerciseManager.SensorInputAxis xAxis = m_exerciseGroupData.m_sensorInputX;
					ExerciseManager.SensorInputAxis yAxis = m_exerciseGroupData.m_sensorInputY;
					// sideMode is true when the camera is not Side and topDown is true when it is
					// not TopDown, so the bar shows when the pelvis sensor drives x outside side
					// view or y outside top-down view.
					var sideMode = (m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.Side);
					var topDown = (m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.TopDown);

					if ((sideMode && xAxis.m_sensorType == ExerciseManager.SensorType.Pelvis) || (topDown && yAxis.m_sensorType == ExerciseManager.SensorType.Pelvis))
						m_hipBar.SetActive(true);
					else
						m_hipBar.SetActive(false);
				}
			}

			if (m_tablet != null)
			{
				if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat || ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
				{
					m_tablet.SetActive(true);
				}
				else
				{
					m_tablet.SetActive(false);
				}
			}

			if (m_chair != null)
			{
				m_chair.SetEnableState(ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Sitting);
			}

			m_animClip1 = m_exerciseGroupData.GetTutorialAnimClip(0);
			m_animName1 = m_animClip1 != null ? m_animClip1.name : string.Empty;
			if (m_animClip1 != null)
			{
				// Clip 1 sits on layer 0 as the base pose; clip 2, if present, is added on layer 1
				// with additive blending on top of it.
				m_animation[m_animName1].enabled = true;
				m_animation[m_animName1].layer = 0;
			}
			m_exerciseGroupData.GetTutorialAnimTimes(0, out m_animMidTime1, out m_animNegTime1, out m_animPosTime1);
			if (m_exerciseGroupData.IsCustomGameType() == false)
			{
				if (m_animClip1 != null && ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat)
				{
					// Speed 0 freezes the clip so that Update can set its time directly;
					// SpecialMiniSquat instead plays at half speed, and Update leaves it alone.
					m_animation[m_animName1].speed = 0.5f;
				}
				else if (m_animClip1 != null)
				{
					m_animation[m_animName1].speed = 0f;
				}

				m_animClip2 = m_exerciseGroupData.GetTutorialAnimClip(1);

				if (m_animClip2 != null)
				{
					m_animName2 = m_animClip2 != null ? m_animClip2.name : string.Empty;
					m_animation[m_animName2].enabled = true;
					m_animation[m_animName2].speed = 0f;
					m_animation[m_animName2].layer = 1;
					m_animation[m_animName2].blendMode = AnimationBlendMode.Additive;
					m_exerciseGroupData.GetTutorialAnimTimes(1, out m_animMidTime2, out m_animNegTime2, out m_animPosTime2);
				}
			}

			// move the camera to attach to the correct joint
			int camIndex = m_exerciseGroupData.m_tutorialAvatarCameraIndex;
			// An index past the end of the array, or an empty slot, leaves the camera where it is.
			Transform cameraParent = camIndex >= m_cameraAttachObjects.Length ? null : m_cameraAttachObjects[camIndex];
			if (cameraParent != null)
			{
				var cam = gameObject.GetComponentInChildren<Camera>(true);
				if (cam != null)
				{
					cam.transform.parent = cameraParent;
					cam.transform.localPosition = Vector3.zero;
					cam.transform.localRotation = Quaternion.identity;
				}
			}

			m_animation.Stop();
			m_3DObject.transform.localPosition = new Vector3(0f, m_exerciseGroupData.m_tutorialYOffset, 0f);

			stance = ExerciseManager.Instance.CurrentExerciseGroupData().GetFootStand();
			// When the group's stance is Normal, the current challenge's required stance is used
			// instead, if there is a challenge.
			if (stance == Challenge.ChallengeFootStandType.Normal && ExerciseManager.Instance.CurrentExerciseChallenge() != null)
			{
				stance = ExerciseManager.Instance.CurrentExerciseChallenge().RequiredFootStand;
			}

			if (stance != Challenge.ChallengeFootStandType.Normal)
			{
				if (m_IKLimbRightLeg != null)
				{
					// Clearing the parent stops the IK legs from moving with this hierarchy, and
					// the animator trigger is named after the stance enum value.
					m_IKLimbRightLeg.transform.parent = null;
				}

				if (m_IKLimbLeftLeg != null)
				{
					m_IKLimbLeftLeg.transform.parent = null;
				}

				if (m_IKLimbAnimator != null)
				{
					m_IKLimbAnimator.enabled = true;
					m_IKLimbAnimator.SetTrigger(stance.ToString());
				}
			}
			else
			{
				if (m_IKLimbRightLeg != null)
				{
					// With a Normal stance the IK legs are destroyed and m_animationSync is
					// switched off, and OnEnable sends no trigger.
					Destroy(m_IKLimbRightLeg);
				}

				if (m_IKLimbLeftLeg != null)
				{
					Destroy(m_IKLimbLeftLeg);
				}

				m_animationSync.enabled = false;
			}
		}

		protected virtual void OnEnable()
		{
			// OnEnable runs before Start on the first enable, while stance is still Normal, so
			// this re-sends the trigger only on later re-enables.
			if (stance != Challenge.ChallengeFootStandType.Normal)
			{
				if (m_IKLimbAnimator != null)
				{
					m_IKLimbAnimator.SetTrigger(stance.ToString());
				}
			}
		}

		protected virtual void Update()
		{
			// Clips are restarted whenever they stop playing, so their normalized time can be set
			// each frame; StopSameLayer leaves the other layer running.
			if (m_animClip1 != null && !m_animation.IsPlaying(m_animName1))
				m_animation.Play(m_animName1, PlayMode.StopSameLayer);

			if (m_animClip2 != null && !m_animation.IsPlaying(m_animName2))
				m_animation.Play(m_animName2, PlayMode.StopSameLayer);

			if (m_exerciseGroupData.IsCustomGameType() == false && ExerciseManager.Instance.CurrentExerciseGroup != ExerciseManager.ExerciseGroup.SpecialMiniSquat)
			{
				// Stays at -1 without a gameplay manager or player, or during a cutscene, which
				// selects the path-driven branch below.
				float leadInTime = -1f;
				if (GameplayManager.Instance != null && Player.Instance != null && !Player.Instance.IsInCutscene)
				{
					GameplayManager.Instance.GetTimeLeftWithLeadIn(out leadInTime);
				}
				if (leadInTime > 0f)
				{
					// The first positive reading is kept as the full lead-in length for the rest
					// of this component's life.
					if (m_initialLeadInTime < 0f)
						m_initialLeadInTime = leadInTime;

					float half = m_initialLeadInTime * 0.5f;

					// when there is a lead-in timer, show the warm up animation during the first half, and show the tutorial animation during the second half
					float norm1 = 0f;
					float norm2 = 0f;

					if (m_animClip2 != null && !string.IsNullOrEmpty(m_animName2))
					{
						if (leadInTime < half)
						{
							// Example with a 10 s lead-in: at 7.5 s left, clip 1 is at 0.5 and
							// clip 2 at 0; at 2.5 s left, clip 1 is back at 0 and clip 2 at 0.5.
							norm2 = Mathf.Clamp01((half - leadInTime) / half);
						}
						else
						{
							norm1 = 1f - Mathf.Clamp01((leadInTime - half) / half);
						}
						m_animation[m_animName2].normalizedTime = norm2;
					}
					else
					{
						// With only clip 1, Repeat sweeps it from 0 to 1 once in each half: at 7.5
						// s and at 2.5 s of a 10 s lead-in, it sits at 0.5.
						norm1 = 1f - Mathf.Repeat((leadInTime - half) / half, 1f);
					}

					if (m_animClip1 != null && !string.IsNullOrEmpty(m_animName1))
					{
						m_animation[m_animName1].normalizedTime = norm1;
					}
				}
				else
				{
					// play the animations normally
					Player player = Player.Instance;
					GameplayManager manager = GameplayManager.Instance;
					Vector2 pos = new Vector2(0f, 0f);
					if (player != null && player.m_path != null && manager != null)
					{
						pos = player.m_path.Get2DPoint(player.m_pathT);
						// Dividing by the path sizes scales the point relative to the path's
						// extent, and pelvis exercises flip each axis when the profile asks for
						// inversion and sensors are really in use.
						pos.x = pos.x / manager.m_pathXsize;
						pos.y = pos.y / manager.m_pathYsize;

						if (SensorManager.Instance.AreSensorsTrulyBeingUsed() && ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Pelvis)
						{
							if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisX)
								pos.x = -pos.x;
							if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisY)
								pos.y = -pos.y;
						}
					}

					{
						if (m_animClip1 != null && !string.IsNullOrEmpty(m_animName1))
						{
							// A side camera drives clip 1 by y and other modes by x. Lerp clamps v
							// to 0..1, so with mid 0.5, positive 0.75 and negative 0.25, v = 0.5
							// gives 0.625 and v = -0.5 gives 0.375.
							float v = m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.Side ? pos.x : pos.y;
							if (v > 0f)
							{
								m_animation[m_animName1].normalizedTime = Mathf.Lerp(m_animMidTime1, m_animPosTime1, v);
							}
							else
							{
								m_animation[m_animName1].normalizedTime = Mathf.Lerp(m_animMidTime1, m_animNegTime1, -v);
							}
						}
						if (m_animClip2 != null && !string.IsNullOrEmpty(m_animName2))
						{
							if (pos.y > 0f)
							{
								m_animation[m_animName2].normalizedTime = Mathf.Lerp(m_animMidTime2, m_animPosTime2, pos.y);
							}
							else
							{
								m_animation[m_animName2].normalizedTime = Mathf.Lerp(m_animMidTime2, m_animNegTime2, -pos.y);
							}
						}
					}
				}
			}
		}
	}
}
