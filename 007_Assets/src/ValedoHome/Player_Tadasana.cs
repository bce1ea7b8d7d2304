/*
 * Drives the player avatar from torso and pelvis sensor angles during the Tadasana mode. In each
 * active frame, UpdateAngles turns six raw axis angles into weights in [-1, 1] against a fixed
 * avatar range of motion. UpdateAvatar then splits each weight across a pair of animator layers.
 * Until the countdown completes, UpdateCountdown reports one failure per off-centre stretch and
 * restarts the countdown once the player is centred. The camera pose follows the current phase,
 * and a shader value on the robot material is faded for the perfect effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	[RequireComponent(typeof(Animator))]
	public class Player_Tadasana : MonoBehaviour
	{
		// Clamps the max ROM to 1.25 * Configured Pathway Windows
		private const float MAX_ROM_ANGLE_CLIPPED_MULTIPLIER = 1.25f;

		/// <summary>
		/// The values index m_CameraTransforms in EnterPhase, so that array needs one entry per
		/// phase.
		/// </summary>
		private enum TadasanaPhase
		{
			StandStill = 0,
			Failed,
		}

		/// <summary>
		/// Indexes m_currentAnglesNormalized; UpdateAvatar maps the entries in this order to the
		/// layer pairs starting at 1, 3, 5, 7, 9 and 11.
		/// </summary>
		private enum AngleType
		{
			TorsoSagittal = 0,
			TorsoCoronal,
			TorsoTransverse,
			PelvisSagittal,
			PelvisCoronal,
			PelvisTransverse,
		};

		private int m_triggersHit = 0;
		private TadasanaPhase m_currentPhase;

		[SerializeField]
		private UILabel m_labelScore;

		private Vector3 m_startPosition;
		private Quaternion m_startRotation;

		[SerializeField]
		private Transform m_CameraTransform;

		[SerializeField]
		private Transform[] m_CameraTransforms;

		[SerializeField]
		private ConcentricPoint m_concentricPoint;

		[SerializeField]
		private SkinnedMeshRenderer robotRenderer;
		private Animator m_animator = new Animator ();
		/// <summary>
		/// GetNormalisedSensorAnimationWeight picks index 0 or 1 from an axis's m_sensorType; the
		/// angles set in Awake are the ones that map to a full weight of ±1.
		/// </summary>
		private RangeOfMotion[] m_playerAvatarArtificialRangeOfMotion = new RangeOfMotion[2];
		/// <summary>
		/// Sensor reference ranges, index 1 for the torso and 0 for the pelvis as UpdateAngles uses
		/// them, widened by 1.25 before clamping.
		/// </summary>
		private RangeOfMotion[] m_sensorRangeOfMotion = new RangeOfMotion[2];
		/// <summary>
		/// The latest weights in [-1, 1], one per AngleType, written by UpdateAngles and read by
		/// UpdateAvatar and UpdateCountdown.
		/// </summary>
		private float[] m_currentAnglesNormalized = new float[6];
		private string m_prevTriggerName = string.Empty;
		/// <summary>
		/// Starts true so that the first off-centre countdown frame reports a failure; it is
		/// cleared after reporting and set again once every weight is back within ±0.6.
		/// </summary>
		private bool playerWasRecentered = true;

		[SerializeField]
		private float angleAmplifier;

		void Awake()
		{
			// initialize player ROM

			for (int i = 0; i < m_playerAvatarArtificialRangeOfMotion.Length; ++i) 
			{
				m_playerAvatarArtificialRangeOfMotion[i] = new RangeOfMotion();
			}


			// On each of x, y and z the avatar reaches full weight at these angles, e.g. index 0
			// on x gives 1 at 45 degrees and -1 at -45.
			m_playerAvatarArtificialRangeOfMotion [0].m_maxAngles.x = 45.0f;
			m_playerAvatarArtificialRangeOfMotion [0].m_minAngles.x = -45.0f;
			m_playerAvatarArtificialRangeOfMotion [0].m_maxAngles.y = 80f;
			m_playerAvatarArtificialRangeOfMotion [0].m_minAngles.y = -80f;
			m_playerAvatarArtificialRangeOfMotion [0].m_maxAngles.z = 35f;
			m_playerAvatarArtificialRangeOfMotion [0].m_minAngles.z = -35f;

			// Index 1 is asymmetric on x: 60 degrees gives 60/120 = 0.5, while -20 gives -20/40 =
			// -0.5.
			m_playerAvatarArtificialRangeOfMotion [1].m_maxAngles.x = 120f;
			m_playerAvatarArtificialRangeOfMotion [1].m_minAngles.x = -40f;
			m_playerAvatarArtificialRangeOfMotion [1].m_maxAngles.y = 125f;
			m_playerAvatarArtificialRangeOfMotion [1].m_minAngles.y = -125f;
			m_playerAvatarArtificialRangeOfMotion [1].m_maxAngles.z = 45f;
			m_playerAvatarArtificialRangeOfMotion [1].m_minAngles.z = -45f;

			// initialize sensor reference ROM
			for (int i = 0; i < m_sensorRangeOfMotion.Length; ++i) 
			{
				m_sensorRangeOfMotion[i] = new RangeOfMotion();
			}

			m_sensorRangeOfMotion [0].m_maxAngles.x = 20.0f;
			m_sensorRangeOfMotion [0].m_minAngles.x = -20.0f;
			m_sensorRangeOfMotion [0].m_maxAngles.y = 20f;
			m_sensorRangeOfMotion [0].m_minAngles.y = -20f;
			m_sensorRangeOfMotion [0].m_maxAngles.z = 20f;
			m_sensorRangeOfMotion [0].m_minAngles.z = -20f;

			// ROM angles for Torso
			m_sensorRangeOfMotion [1].m_maxAngles.x = 60.0f;
			m_sensorRangeOfMotion [1].m_minAngles.x = -10.0f;
			m_sensorRangeOfMotion [1].m_maxAngles.y = 50f;
			m_sensorRangeOfMotion [1].m_minAngles.y = -50f;
			m_sensorRangeOfMotion [1].m_maxAngles.z = 30f;
			m_sensorRangeOfMotion [1].m_minAngles.z = -30f;

			m_animator = GetComponent<Animator>();
		}

		// Use this for initialization
		void Start()
		{
			UpdateUI ();
			EnterPhase(TadasanaPhase.StandStill);

			// The countdown starts at once, and UpdateCountdown starts it again whenever it is not
			// running while the player is centred.
			ManagerBehaviour<ValedoHome.GameModeManager_Tadasana>.Instance.StartCountDown ();
		}

		// Update is called once per frame
		void Update()
		{
			// Angles, avatar and countdown stay frozen while paused, during the intro, and outside
			// active gameplay.
			if (Global.IsPaused()) 
			{
				return;
			}

			if (GameplayManagerGeneric.Instance.IsIntroPlaying ())
			{
				return;
			}

			if (!GameplayManagerGeneric.Instance.HasGameStarted() || GameplayManagerGeneric.Instance.HasGameFinished() || !GameplayManagerGeneric.Instance.IsGameplayActive()) 
			{
				return;
			}

			UpdateAngles ();
			UpdateAvatar ();

			if(!ManagerBehaviour<GameModeManager_Tadasana>.Instance.IsCountDownCompleted)
				UpdateCountdown ();

		}
		private void UpdateAngles()
		{
			// for each sensor take the raw angles and clip them to the sensor ROM * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER to determine
			// a max range to which to compare updated values to produce normalized weights. I.e. take a value within the sensor ROM
			// and scale that value based on the neutral position of the players current ROM

			float[] rawAngles = new float[6];
			rawAngles[(int)AngleType.TorsoSagittal] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Torso);
			rawAngles[(int)AngleType.TorsoCoronal] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Coronal, ExerciseManager.SensorType.Torso);
			rawAngles[(int)AngleType.TorsoTransverse] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Transverse, ExerciseManager.SensorType.Torso);

			rawAngles[(int)AngleType.PelvisSagittal] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Pelvis);
			rawAngles[(int)AngleType.PelvisCoronal] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Coronal, ExerciseManager.SensorType.Pelvis);
			rawAngles[(int)AngleType.PelvisTransverse] = SensorManager.Instance.GetRawAngle (ExerciseManager.SensorAxisType.Transverse, ExerciseManager.SensorType.Pelvis);

			float[] angles = new float[6];
			RangeOfMotion refRom;

			refRom = m_sensorRangeOfMotion[1];
			angles[(int)AngleType.TorsoSagittal] = Mathf.Clamp(rawAngles[(int)AngleType.TorsoSagittal], refRom.m_minAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
			angles[(int)AngleType.TorsoCoronal] = Mathf.Clamp(rawAngles[(int)AngleType.TorsoCoronal], refRom.m_minAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
			angles[(int)AngleType.TorsoTransverse] = Mathf.Clamp(rawAngles[(int)AngleType.TorsoTransverse], refRom.m_minAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);

			refRom = m_sensorRangeOfMotion[0];
			angles[(int)AngleType.PelvisSagittal] = Mathf.Clamp(rawAngles[(int)AngleType.PelvisSagittal], refRom.m_minAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
			angles[(int)AngleType.PelvisCoronal] = Mathf.Clamp(rawAngles[(int)AngleType.PelvisCoronal], refRom.m_minAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
			angles[(int)AngleType.PelvisTransverse] = Mathf.Clamp(rawAngles[(int)AngleType.PelvisTransverse], refRom.m_minAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, refRom.m_maxAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);

			// Each weight is read from the axis configured on SensorManager and negated, except
			// pelvis coronal, which keeps its sign.
			m_currentAnglesNormalized [(int)AngleType.TorsoSagittal] = -GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoXAxis), SensorManager.Instance.m_torsoXAxis);
			m_currentAnglesNormalized [(int)AngleType.TorsoCoronal] = -GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoYAxis), SensorManager.Instance.m_torsoYAxis);
			m_currentAnglesNormalized [(int)AngleType.TorsoTransverse] = -GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoZAxis), SensorManager.Instance.m_torsoZAxis);
			m_currentAnglesNormalized [(int)AngleType.PelvisSagittal] = -GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisXAxis), SensorManager.Instance.m_pelvisXAxis);
			m_currentAnglesNormalized [(int)AngleType.PelvisCoronal] = GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisYAxis), SensorManager.Instance.m_pelvisYAxis);
			m_currentAnglesNormalized [(int)AngleType.PelvisTransverse] = -GetNormalisedSensorAnimationWeight(
				SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisZAxis), SensorManager.Instance.m_pelvisZAxis);

			// The concentric point gets the raw torso Z and X axis angles, in that order, without
			// normalisation.
			m_concentricPoint.SetPoint (SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoZAxis), SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoXAxis));
		}

		private void UpdateAvatar()
		{
			// Torso sagittal is negated again here, undoing the negation in UpdateAngles, so its
			// layers see the weight's original sign.
			SetAnimatorLayerWeights (m_animator, 1, -m_currentAnglesNormalized[(int)AngleType.TorsoSagittal] * angleAmplifier);
			SetAnimatorLayerWeights (m_animator, 3, m_currentAnglesNormalized[(int)AngleType.TorsoCoronal] * angleAmplifier);
			SetAnimatorLayerWeights (m_animator, 5, m_currentAnglesNormalized[(int)AngleType.TorsoTransverse] * angleAmplifier);
			SetAnimatorLayerWeights (m_animator, 7, m_currentAnglesNormalized[(int)AngleType.PelvisSagittal] * angleAmplifier);
			SetAnimatorLayerWeights (m_animator, 9, m_currentAnglesNormalized[(int)AngleType.PelvisCoronal] * angleAmplifier);
			SetAnimatorLayerWeights (m_animator, 11, m_currentAnglesNormalized[(int)AngleType.PelvisTransverse] * angleAmplifier);
		}

		/// <summary>
		/// Returns on the first weight outside ±0.6, so the countdown is only started again on
		/// frames where all six weights lie within that band.
		/// </summary>
		private void UpdateCountdown(){
			// check if angles are centered
			for (int i = 0; i < m_currentAnglesNormalized.Length; i++) {
				if (m_currentAnglesNormalized [i] > 0.6f || m_currentAnglesNormalized [i] < -0.6f) {
					if (playerWasRecentered) {
						ManagerBehaviour<GameModeManager_Tadasana>.Instance.PlayerFailedCountdown ();
						playerWasRecentered = false;
					}
					return;
				}
			}
			playerWasRecentered = true;


			if (!ManagerBehaviour<GameModeManager_Tadasana>.Instance.IsCountingDown) {
				ManagerBehaviour<GameModeManager_Tadasana>.Instance.StartCountDown ();
			}
		}

		private void UpdateUI()
		{
			StartCoroutine(UpdateUIRoutine());
		}

		/// <summary>
		/// Waits 0.1 s and then calls UpdateUI, which starts a new copy of this routine, so the
		/// refresh repeats until the coroutines on this object are stopped.
		/// </summary>
		private IEnumerator UpdateUIRoutine()
		{
			yield return new WaitForSeconds(0.1f);

			UpdateUI();

		}

		// Converts raw sensor readings to normalized weights (between -1 and 1);
		private float GetNormalisedSensorAnimationWeight(float rawAngle, ExerciseManager.SensorInputAxis axis)
		{
			// m_sensorType picks the avatar range (0 or 1), and m_sensorAxis picks its x, y or z
			// component.
			RangeOfMotion artificalRom = m_playerAvatarArtificialRangeOfMotion[(int)axis.m_sensorType];
			int angleIndex = (int)axis.m_sensorAxis;

			// Positive angles are divided by the max and negative ones by the negated min, so both
			// sides have positive denominators, e.g. -40 against a min of -80 gives -0.5.
			float refAngle = rawAngle >= 0.0f ? artificalRom.m_maxAngles[angleIndex] : -artificalRom.m_minAngles[angleIndex];

			float normAngle = rawAngle / refAngle;
			// Angles beyond the range saturate, e.g. 90 against a max of 45 gives 2, which is
			// clamped to 1.
			return Mathf.Clamp(normAngle, -1.0f, 1.0f);
		}


		/// <summary>
		/// Splits a signed weight across two layers: a positive weight goes to firstLayer and a
		/// negative one, as its magnitude, to firstLayer + 1, with the other layer set to 0; e.g.
		/// -0.3 gives 0 and 0.3.
		/// </summary>
		private void SetAnimatorLayerWeights(Animator animator, int firstLayer, float weight)
		{
			bool isPositive = weight >= 0.0f;
			if (animator == null)
				return;

			animator.SetLayerWeight (firstLayer, isPositive ? weight : 0.0f);
			animator.SetLayerWeight (firstLayer+1, isPositive ? 0.0f : -weight);

			return;
		}
			

		/// <summary>
		/// Records the last trigger's name; a Barriers-layer trigger is recorded even when its name
		/// repeats, while any other repeat returns early.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == LayerMask.NameToLayer("Barriers"))
			{
			}
			else if (other.gameObject.name == m_prevTriggerName)
				return;

			m_prevTriggerName = other.gameObject.name;
		}

		private void ShowScore()
		{
			if (m_labelScore == null)
				return;

			float duration = 0.0f;
			string score = string.Empty;

			m_labelScore.text = score;
		}

		public void SetSensitivity(float value)
		{
			angleAmplifier = value;
		}

		/// <summary>
		/// Moves the camera to the pose stored for the phase, using the enum value as the index
		/// into m_CameraTransforms.
		/// </summary>
		private void EnterPhase (TadasanaPhase tadasanaPhase)
		{
			m_currentPhase = tadasanaPhase;
			m_CameraTransform.localPosition = m_CameraTransforms[(int)tadasanaPhase].localPosition;
			m_CameraTransform.localRotation = m_CameraTransforms[(int)tadasanaPhase].localRotation;
		}

		/// <summary>
		/// StopAllCoroutines also halts the UI refresh loop and any earlier fade, so only the new
		/// fade runs afterwards.
		/// </summary>
		internal void StopPerfectEffects()
		{
			StopAllCoroutines();
			StartCoroutine(AnimateEffect(0.0f));
		}

		internal void StartPerfectEffects()
		{
			StopAllCoroutines();
			StartCoroutine(AnimateEffect(0.2f));
		}

		/// <summary>
		/// Fades _ShineStrength from its current value to p over about one second; time advances
		/// inside the Lerp call, so the first frame already uses one frame's progress.
		/// </summary>
		IEnumerator AnimateEffect(float p)
		{
			float start = robotRenderer.material.GetFloat("_ShineStrength");
			float time = 0.0f;
			while(time < 1.0f)
			{
				robotRenderer.material.SetFloat("_ShineStrength", Mathf.Lerp(start, p, time+=Time.deltaTime));
				yield return new WaitForEndOfFrame();
			}
		}
	}
}
