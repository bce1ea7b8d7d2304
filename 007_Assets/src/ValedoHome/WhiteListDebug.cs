/*
 * Shows the preferred sensors' Bluetooth IDs in a fixed set of labels, fetching the list again
 * every frame so changes appear at once.
 */
using UnityEngine;

namespace ValedoHome
{
    public class WhiteListDebug : MonoBehaviour
    {
    
    
        [SerializeField]
        private UILabel[] m_labels;

        private SaveGameManager m_saveGameManager;
        private SavedSensorData.SensorData[] m_sensorData;
   
        private void Start()
        {
            m_saveGameManager = SaveGameManager.Instance;
        }

        private void Update()
        {
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            m_sensorData = m_saveGameManager.SensorData.GetPreferredSensors();
        
            // Labels match sensors by index: with three labels and two sensors the third label is
            // blank, and sensors past the label count are not shown.
            for (int a = 0; a < m_labels.Length; a++)
            {
                if (a < m_sensorData.Length)
                {
                    m_labels[a].text = m_sensorData[a].m_blueToothID;
                }
                else
                {
                    m_labels[a].text = string.Empty;
                }
            }
        }
    }
}
