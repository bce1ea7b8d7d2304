using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Input from tilting the device, used when no sensors are worn: the sideways tilt drives X, the forward tilt Y,
	/// as a fraction of m_maxTilt (in g), and a shake along the screen's normal is a jump.
	/// </summary>
	[AddComponentMenu("ValedoHome/Input/TiltInputInterface")]
	public class TiltInputInterface : InputInterface
	{
		public float m_maxTilt = 0.5f;
		public float m_jumpAcceleration = 1.5f;

		public override float GetX(ExerciseManager.SensorInputAxis sensorInput)
		{
			// X is always clamped to -1..1; only Y lets the caller skip clamping.
			return GetValue(Input.acceleration.x, sensorInput, true);
		}

		public override float GetY(ExerciseManager.SensorInputAxis sensorInput, bool allowClamping)
		{
			return GetValue(Input.acceleration.y, sensorInput, allowClamping);
		}

		public override bool GetJumpDetected(bool up)
		{
			float z = Input.acceleration.z;
			// An up jump needs z at or below minus m_jumpAcceleration, a down jump z at or above
			// it.
			return up ? z <= -m_jumpAcceleration : z >= m_jumpAcceleration;
		}

		private float GetValue(float tilt, ExerciseManager.SensorInputAxis sensorInput, bool allowClamping)
		{
			// With m_maxTilt 0.5, a tilt of 0.25 g gives 0.5 and a full 1 g gives 2 before
			// clamping.
			float value = tilt / m_maxTilt;
			if(sensorInput.m_invert)
				value = -value;
			return allowClamping ? Mathf.Clamp(value, -1f, 1f) : value;
		}
	}
}
