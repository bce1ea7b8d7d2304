/*
 * Each frame, while SensorManager reports that the sensors are truly in use, copies the chosen
 * sensor's orientation onto this object's rotation. Otherwise the rotation is left unchanged.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Generic/Sensors/SensorDrivenObject")]
	
	
	public class SensorDrivenObject : MonoBehaviour
	{
		[SerializeField]
		private ExerciseManager.SensorType m_sensorType;
		
		protected virtual void Update ()
		{
			if (SensorManager.Instance != null && SensorManager.Instance.AreSensorsTrulyBeingUsed())
			{
				base.transform.rotation = SensorManager.Instance.GetSensorOrientation(this.m_sensorType);
			}
		}
	}
}
