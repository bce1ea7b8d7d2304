/*
 * Each frame asks SensorManager to write debug text of the chosen m_debugType into the assigned
 * labels. The frame is skipped when no labels are assigned or no manager exists.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Sensors/SensorDebugList")]
	
	
	public class SensorDebugList : MonoBehaviour
	{
		public SensorManager.DebugListType m_debugType;
		
		public UILabel[] m_labelArray;
		
		protected virtual void Update ()
		{
			if (m_labelArray == null || m_labelArray.Length == 0)
			{
				return;
			}
			
			if (SensorManager.Instance == null)
			{
				return; 
			}
			
			SensorManager.Instance.FillDebugLabels(m_debugType, m_labelArray);
		}
	}
}
