using UnityEngine;
using System;

// This script drives the movement of the avatar when doing Initial ROM
namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Global/RangeOfMotion/ROMAvatar")]
	public class ROMAvatar : MonoBehaviour 
	{
		/// <summary>
		/// Serializable so stage data can be edited in the inspector.
		/// </summary>
		[Serializable]
		public class ROMStageData
		{
			public ExerciseManager.SensorInputAxis m_sensorInput;
			public bool m_positive;
			public float m_yRotation;
		};
		
		[SerializeField] private ROMStageData	m_stageData;
		[SerializeField] private int[] 			m_averageOverDaysArray;
		
		private Animator 					m_playerAnimator;
		
		/// <summary>
		/// Both arrays are indexed by (int)m_sensorType and hold two entries, so sensor types must
		/// map to 0 and 1.
		/// </summary>
		private RangeOfMotion[]				m_playerAvatarArtificialRangeOfMotion;
		private RangeOfMotion[]				m_humanRangeOfMotionCurrent;
		
		private int 						m_averageOverDays = 7;
		private bool						m_romUpdateEnabled;

		/// <summary>
		/// When the script is started
		/// </summary>
		protected virtual void Awake()
		{
			m_playerAnimator				= gameObject.GetComponentInChildren<Animator>();
			
			m_playerAvatarArtificialRangeOfMotion	= new RangeOfMotion[2];
			for(int sensorTypeIndex = 0; sensorTypeIndex < m_playerAvatarArtificialRangeOfMotion.Length; ++sensorTypeIndex)
			{
				m_playerAvatarArtificialRangeOfMotion[sensorTypeIndex] = new RangeOfMotion();	
			}

			// Represents the maximum degrees the animations can flex/extend in each direction (estimate mathematical avatar can do, need to keep it in sync with the avatar)
			m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.x = 45.0f;
			// Sensor type 1's x axis is asymmetric (120 / -40). An angle of 60 normalises to 0.5,
			// and an angle of -20 also gives -0.5.
			m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.x = -45.0f;
			m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.y = 80.0f;
			m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.y = -80.0f;
			m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.z = 35.0f;
			m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.z = -35.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.x = 120.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.x = -40.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.y = 125.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.y = -125.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.z = 45.0f;
			m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.z = -45.0f;
			
			m_humanRangeOfMotionCurrent = new RangeOfMotion[2];
			for(int sensorTypeIndex = 0; sensorTypeIndex < m_humanRangeOfMotionCurrent.Length; ++sensorTypeIndex)
			{
				m_humanRangeOfMotionCurrent[sensorTypeIndex] = new RangeOfMotion();

				for(int sensorAxisIndex = 0; sensorAxisIndex < 3; ++sensorAxisIndex)
				{
					// Axes start at ±1 until a stage records them. SaveROM passes these values as
					// they stand for any axis no stage touched.
					m_humanRangeOfMotionCurrent[sensorTypeIndex].m_maxAngles[sensorAxisIndex] =  1.0f;
					m_humanRangeOfMotionCurrent[sensorTypeIndex].m_minAngles[sensorAxisIndex] = -1.0f;
				}
			}

			// Setup defaults so avatar responds normally even if stage isnt doing ROM
			m_humanRangeOfMotionCurrent[0].m_maxAngles.y =  45.0f;
			m_humanRangeOfMotionCurrent[0].m_minAngles.y = -45.0f;
			m_humanRangeOfMotionCurrent[1].m_minAngles.x = -10.0f;
		}
		
		/// <summary>
		/// Update every frame
		/// </summary>
		protected virtual void Update()
		{
			// Don't do anything if sensors are not enabled or available
			if(SensorManager.Instance == null || !SensorManager.Instance.AreSensorsActiveAndCalibrated(false))
			{
				return;
			}

			// Map input from the sensors to a percentage weighting on the animation
			SetAnimatorLayerWeights(1, GetNormalisedSensorAnimationWeight(SensorManager.Instance.m_torsoXAxis));
			SetAnimatorLayerWeights(3, GetNormalisedSensorAnimationWeight(SensorManager.Instance.m_torsoYAxis));
			SetAnimatorLayerWeights(5, -GetNormalisedSensorAnimationWeight(SensorManager.Instance.m_torsoZAxis));
			SetAnimatorLayerWeights(7, -GetNormalisedSensorAnimationWeight(SensorManager.Instance.m_pelvisXAxis));
			SetAnimatorLayerWeights(11, GetNormalisedSensorAnimationWeight(SensorManager.Instance.m_pelvisZAxis));

			// If the rom stage should be active
			if(m_romUpdateEnabled)
			{
				// Get the raw angle of this stage frrom the sensors
				float angle = SensorManager.Instance.GetRawAngle(m_stageData.m_sensorInput);
				int sensorTypeIndex = (int)m_stageData.m_sensorInput.m_sensorType;
				int sensorAxisIndex = (int)m_stageData.m_sensorInput.m_sensorAxis;
				
				// Update the current angle, if this is the max we just detected for this session
				if(m_stageData.m_positive)
				{
					// The stored value is replaced every frame while enabled. Clamping stops a
					// positive stage from storing a negative value: an angle of -5 stores 0.
					m_humanRangeOfMotionCurrent[sensorTypeIndex].m_maxAngles[sensorAxisIndex] = Mathf.Max(angle, 0.0f);
				}
				else
				{
					m_humanRangeOfMotionCurrent[sensorTypeIndex].m_minAngles[sensorAxisIndex] = Mathf.Min(angle, 0.0f);
				}
			}
		}
		
		/// <summary>
		/// Ranome Of Moition stage dictated whether we are updating the current value or not
		/// </summary>
		public void SetROMUpdateEnabled(bool enable)
		{
			m_romUpdateEnabled = enable;
		}
		
		/// <summary>
		/// Called by editor radio box settings
		/// </summary>
		public void AverageOverDaysChangedTo(int indexSelected)
		{
			// An index outside the array stores -1, which is then passed as the day count to
			// GetSensorROMMedian. Until this is called, the count is 7.
			m_averageOverDays = indexSelected < 0 || indexSelected >= m_averageOverDaysArray.Length ? -1 : m_averageOverDaysArray[indexSelected];
		}
		
		/// <summary>
		/// Gets the maximum angle recorded this session
		/// </summary>
		public float GetMaxAngle()
		{
			RangeOfMotion romInfo = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROMMax(m_stageData.m_sensorInput.m_sensorType);

			// If we are tracking a positive angle, use max, otherwise use min
			if(m_stageData.m_positive)
			{
				return romInfo.m_maxAngles[(int)m_stageData.m_sensorInput.m_sensorAxis];
			}
			else
			{
				return romInfo.m_minAngles[(int)m_stageData.m_sensorInput.m_sensorAxis];
			}
		}
		
		/// <summary>
		/// Gets the average angle recorded over the set number of days
		/// </summary>
		public float GetAverageAngle()
		{
			// x carries the negative-side value and y the positive-side value, matching the
			// min/max choice below.
			Vector2 romInfo = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROMMedian(m_stageData.m_sensorInput.m_sensorType, m_stageData.m_sensorInput.m_sensorAxis, m_averageOverDays);
			
			// If we are tracking a positive angle, use max, otherwise use min
			if(m_stageData.m_positive)
			{
				return romInfo.y;
			}
			else
			{
				return romInfo.x;
			}
		}

		/// <summary>
		/// Gets the angle recorded this session
		/// </summary>
		public float GetCurrentAngle()
		{
			// If we are tracking a positive angle, use max, otherwise use min
			if(m_stageData.m_positive)
			{
				return m_humanRangeOfMotionCurrent[(int)m_stageData.m_sensorInput.m_sensorType].m_maxAngles[(int)m_stageData.m_sensorInput.m_sensorAxis];
			}
			else
			{
				return m_humanRangeOfMotionCurrent[(int)m_stageData.m_sensorInput.m_sensorType].m_minAngles[(int)m_stageData.m_sensorInput.m_sensorAxis];
			}
		}

		// Get/Sets whether the current angle is valid based on velocity etc.
		public bool CurrentAngleValid { get; set; }
		
		/// <summary>
		/// Called by editor to setup the data for the stage we are updating for
		/// </summary>
		public void SetStageData(ROMStageData stageData)
		{
			m_stageData = stageData;
			// Needs Awake to have run so m_playerAnimator is set. Only the avatar's Y rotation is
			// set; X and Z are zeroed.
			m_playerAnimator.transform.localEulerAngles = new Vector3(0.0f, stageData.m_yRotation, 0.0f);
		}
		
		/// <summary>
		/// Save what we have recorded this session to the save game (repeated calls dont matter)
		/// </summary>
		public void SaveROM()
		{
			// Pass the range of motion info through to SensorManager to record and save
			SensorManager.Instance.SaveROM(m_humanRangeOfMotionCurrent[0], m_humanRangeOfMotionCurrent[1]);

			//Validate
			DebugHelpers.Log("Validating Profile: {0}", SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_playerName);
			// Set before the commit below so the flag is saved in the same commit.
			SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_validated = true;

			// Activation is logged only when the history holds exactly one entry.
			if (SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory.Count == 1)
			{
				SensorManager.Instance.LogSensorActivation();
			}

			// Commit
			SaveGameManager.Instance.CommitSaveGame();
		}
		
		/// <summary>
		/// Normalises the raw sensor data to -1 to +1 range using preset artificial range of motion values, which represent the degrees the animations can flex/extend in each direction
		/// </summary>
		private float GetNormalisedSensorAnimationWeight(ExerciseManager.SensorInputAxis axis)
		{
			// Get the raw angle from the sensors
    		float angle 		= SensorManager.Instance.GetRawAngle(axis);
			
			// Get the artificial range of motion that presents the degrees the animations can flex/extend in each direction (see above for how these are set)
			RangeOfMotion rangeOfMotion = m_playerAvatarArtificialRangeOfMotion[(int)axis.m_sensorType];
			int axisIndex = (int)axis.m_sensorAxis;
			
			// Determine the angle to divide by to normalise the value, switch to appropriate min or max angle
			var angleToDivideBy = (angle >= 0.0f ? rangeOfMotion.m_maxAngles[axisIndex] : -rangeOfMotion.m_minAngles[axisIndex]);
			
			// Normalise and assign value
			var normalisedAnimationDriverInput = angle /angleToDivideBy;
			// Angles beyond the avatar's range saturate. An angle of 90 on type 0 x gives 90 / 45
			// = 2, which is clamped to 1.
			return Mathf.Clamp(normalisedAnimationDriverInput, -1.0f, 1.0f);
		}
	
		/// <summary>
		/// Applies the animation weightings to the player animator
		/// </summary>
		private void SetAnimatorLayerWeights(int firstLayer, float weight)
		{	
			// Set the weightings on the right animation layers for this part of the skeleton
			if(weight >= 0.0f)
			{
				// A weight of exactly 0 takes this branch and zeroes both layers.
				m_playerAnimator.SetLayerWeight(firstLayer, 	weight);
				m_playerAnimator.SetLayerWeight(firstLayer + 1, 0.0f);
			}
			else
			{
				m_playerAnimator.SetLayerWeight(firstLayer, 	0.0f);
				m_playerAnimator.SetLayerWeight(firstLayer + 1, -weight);
			}
		}

		/// <summary>
		/// Used on ROM stages to simulate dummy 33% max angles for motion
		/// </summary>
		public void UseDummyData()
		{
			// Has effect only while ROM updating is enabled. While sensors are active, Update then
			// overwrites the stage's own axis on the next frame.
			if(m_romUpdateEnabled)
			{
				for(int sensorTypeIndex = 0; sensorTypeIndex < m_humanRangeOfMotionCurrent.Length; ++sensorTypeIndex)
				{	
					for(int sensorAxisIndex = 0; sensorAxisIndex < 3; ++sensorAxisIndex)
					{	
						m_humanRangeOfMotionCurrent[sensorTypeIndex].m_maxAngles[sensorAxisIndex] =  33.0f;
						m_humanRangeOfMotionCurrent[sensorTypeIndex].m_minAngles[sensorAxisIndex] = -33.0f;
					}
				}
			}
		}
	}
}
