using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Input from the two sensors: the angle of an axis as a fraction of the player's in-game range of motion
	/// (-1 at the minimum, 1 at the maximum).
	/// </summary>
	[AddComponentMenu("ValedoHome/Input/SensorsInputInterface")]
	public class SensorsInputInterface : InputInterface
	{
		public override float GetX(ExerciseManager.SensorInputAxis sensorInput)
		{
			// Horizontal input is always clamped to -1..1.
			return GetValue(sensorInput, true);
		}

		public override float GetY(ExerciseManager.SensorInputAxis sensorInput, bool allowClamping)
		{
			return GetValue(sensorInput, allowClamping);
		}

		public override bool GetJumpDetected(bool up)
		{
			return SensorManager.Instance.GetJumpDetected(up);
		}

		private float GetValue(ExerciseManager.SensorInputAxis sensorInput, bool allowClamping)
		{
			float angle = SensorManager.Instance.GetROMAngle(sensorInput);
			RangeOfMotion rom = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROM(sensorInput.m_sensorType, true);
			// Positive angles scale by the axis maximum and negative ones by the negated minimum,
			// so both sides map to 0..1. For example, a minimum of -40 and an angle of -20 give
			// -20 / 40 = -0.5.
			float limit = (angle >= 0f) ? rom.m_maxAngles[(int)sensorInput.m_sensorAxis] : -rom.m_minAngles[(int)sensorInput.m_sensorAxis];
			// A limit of zero or less gives 0 rather than a division by it.
			float value = (limit > 0f) ? angle / limit : 0f;
			if(sensorInput.m_invert)
				value = -value;
			return allowClamping ? Mathf.Clamp(value, -1f, 1f) : value;
		}
	}
}
