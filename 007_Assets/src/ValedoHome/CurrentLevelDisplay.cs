using UnityEngine;
namespace ValedoHome
{
    // Display current Difficulty Level in World for Game Screens
    [AddComponentMenu("ValedoHome/Gameplay/NewGameCommon/CurrentLevelDisplay")]
    [RequireComponent(typeof(UILabel))]
    public class CurrentLevelDisplay : MonoBehaviour
    {

        private UILabel m_label;
        /// <summary>
        /// -1 until Start reads the real difficulty.
        /// </summary>
        private int m_difficulty = -1;
        // Use this for initialization
        protected virtual void Start()
        {
            //Cache UI Label
            m_label = GetComponent<UILabel>();
            //Get current difficulty
            m_difficulty = GameplayManagerGeneric.Instance.CurrentDifficulty();
            //Set label to current difficulty
            m_label.text = m_difficulty.ToString("0");
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            //If difficulty changes during game, update label
            int diff = GameplayManagerGeneric.Instance.CurrentDifficulty();

            // The label is rewritten only when the value changes, not every frame, so there is no
            // string allocation or label update while it is stable.
            if (diff != m_difficulty)
            {
                m_difficulty = diff;
                m_label.text = m_difficulty.ToString("0");
            }
        }
    }
}
