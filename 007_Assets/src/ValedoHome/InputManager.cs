/*
 * Routes axis and jump queries to one of two input interfaces through a static instance set in
 * Awake. It starts on the sensor interface. On Android and iOS, each frame picks the tilt
 * interface whenever the sensors are not both active and calibrated, and the sensor interface
 * otherwise, so callers never choose the source themselves.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/InputManager")]
	public class InputManager : MonoBehaviour
	{

		public InputInterface m_sensorsInterface;
		public InputInterface m_tiltInterface;

		static private InputManager ms_instance = null;
		static public InputManager Instance
		{
			get
			{
				return ms_instance;
			}
		}

		protected virtual void Awake()
		{
			ms_instance = this;
			
			m_currentInputInterface = m_sensorsInterface;
		}


		protected virtual void Update()
		{
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// Check if user has removed sensors.
				m_currentInputInterface = !SensorManager.Instance.AreSensorsActiveAndCalibrated(true) ? m_tiltInterface : m_sensorsInterface; 
			}
		}

		public float GetX(ExerciseManager.SensorInputAxis sensorInput)
		{
			return m_currentInputInterface.GetX(sensorInput);
		}

		public float GetY(ExerciseManager.SensorInputAxis sensorInput, bool allowClamping)
		{	
			return m_currentInputInterface.GetY(sensorInput, allowClamping);
		}
		
		public bool GetJumpDetected(bool up)
		{
			return m_currentInputInterface.GetJumpDetected(up);
		}


		/// <summary>
		/// Null until Awake runs, so queries must come after it.
		/// </summary>
		InputInterface m_currentInputInterface;
	}
}
