using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// A source of the player's input that the InputManager reads: the axes of an exercise and the jump.
	/// </summary>
	public abstract class InputInterface : MonoBehaviour
	{
		public abstract float GetX(ExerciseManager.SensorInputAxis sensorInput);

		/// <summary>
		/// Unlike GetX, the caller chooses per call whether Y may be clamped.
		/// </summary>
		public abstract float GetY(ExerciseManager.SensorInputAxis sensorInput, bool allowClamping);

		public abstract bool GetJumpDetected(bool up);
	}
}
