/*
 * An instant point bonus. When m_useCombo is set, the label shows m_score multiplied by the
 * player's current combo count. GiveOneOffScore receives the plain m_score together with the combo
 * flag.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpPoints")]
    public class PowerUpPoints : PowerUpBase
    {
        public UILabel m_label;
        public int m_score = 1000;
        public bool m_useCombo = true;
        // Use this for initialization
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        public override float Priority()
        {
            return 1f;
        }
        public override void TriggerPowerUp()
        {
            Player player = Player.Instance;
            int finalScore = m_score;
            if (m_useCombo)
            {
                int combo;
                float mult;
                player.GetCombo(out combo, out mult);
                // Only the combo count feeds the label. For example, 1000 with combo 3 shows
                // "+3000".
                finalScore = finalScore * combo;
            }
            m_label.text = "+"+finalScore;
            player.GiveOneOffScore(m_score, m_useCombo, false, false);
        }
    }
}
