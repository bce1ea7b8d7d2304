/*
 * Shows live sensor angles on screen. Every frame the component walks its inspector-configured
 * entries. Each entry reads the raw and range-of-motion angle for its axis from the sensor manager
 * singleton and writes them into its pair of labels.
 */
using UnityEngine;

namespace ValedoHome
{
    public class SensorAnglesDebug : MonoBehaviour
    {
       
       
        [System.Serializable]
        private class SensorAngleDebug
        {
            [SerializeField]
            private ExerciseManager.SensorInputAxis m_axis;
            [SerializeField]
            private UILabel m_leftLabel;
            [SerializeField]
            private UILabel m_rightLabel;
            public float GetRawValue()
            {
                return SensorManager.Instance.GetRawAngle(m_axis);
            }
            public float GetROMValue()
            {
                return SensorManager.Instance.GetROMAngle(m_axis); 
            }

            /// <summary>
            /// This is a plain method, not a Unity message, because this class is not a
            /// MonoBehaviour, so it runs only when the outer loop calls it. The format keeps three
            /// decimals, so 12.3456 shows as 12.346.
            /// </summary>
            public void Update()
            {
                m_leftLabel.text = GetRawValue().ToString("0.000");
                m_rightLabel.text = GetROMValue().ToString("0.000");
            }
        }
        
        
        
        [SerializeField]
        private SensorAngleDebug[] sensorAngleDebuggers;

        private SensorManager m_sensorManager;

        private SensorManager Sensors
        {
            get { return m_sensorManager; }
        }
        private void Start()
        {
            m_sensorManager = SensorManager.Instance;

        }

        private void Update()
        {
            UpdateAngleLabels();
        }

        private void UpdateAngleLabels()
        {
            for (int a = 0; a < sensorAngleDebuggers.Length; a++)
            {
                sensorAngleDebuggers[a].Update();
            }
      
        }
    }

}
