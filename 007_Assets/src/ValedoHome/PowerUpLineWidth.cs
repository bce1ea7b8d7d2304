/*
 * Multiplies the line width for m_maxTime seconds. The width ramps up over m_fadeUp, holds, then
 * ramps back to 1 over m_fadeDown, and the component disables itself at the end. The countdown UI
 * shows only during the main duration.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpLineWidth")]
    public class PowerUpLineWidth : PowerUpBase
    {
        float m_triggeredTime = 0;
        public float m_maxTime = 20.0f;
        public float m_widthMult = 2.0f;
        public float m_fadeDown = 1.0f;
        public float m_fadeUp = 0.5f;
        // Use this for initialization
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        /// <summary>
        /// Returns 1 only when the whole duration plus the fade-down fits strictly inside the
        /// remaining game time, and only outside fuel-hoop modes.
        /// </summary>
        public override float Priority()
        {
            if (ExerciseManager.Instance.CurrentExerciseModeData().m_useFuelHoops)
            {
                return 0f;
            }
            if (GameplayManager.Instance.GetTimeLeft() > m_maxTime+m_fadeDown)
            {
                return 1f;
            }
            return 0f;
        }
        public override void TriggerPowerUp()
        {
            base.TriggerPowerUp();
            this.enabled = true;
            m_triggeredTime = 0;

            Player player = Player.Instance;
            // With a positive fade-up, the width starts at 1 and Update ramps it up. Otherwise it
            // jumps straight to m_widthMult.
            player.SetLineWidthMult(m_fadeUp > 0f ? 1f : m_widthMult);

            if (player.m_powerUpTimerParent != null)
            {
                player.m_powerUpTimerParent.SetActive(true);
            }
            if (player.m_powerUpTimer != null)
            {
                player.m_powerUpTimer.text = m_maxTime.ToString("0.00");
            }
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            Player player = Player.Instance;
            m_triggeredTime += Time.deltaTime;

            // End of the fade-down phase: the width is back to 1 and per-frame work stops.
            if (m_triggeredTime > m_maxTime+m_fadeDown)
            {
                m_triggeredTime = m_maxTime;
                this.enabled = false;
                player.SetLineWidthMult(1f);
                if (player.m_powerUpTimerParent != null)
                {
                    player.m_powerUpTimerParent.SetActive(false);
                }
            }
            else if (m_triggeredTime > m_maxTime)
            {
                // t falls from 1 to 0 over the fade-down. With the defaults at 20.25 s, t is 1 -
                // 0.25 = 0.75, so the multiplier is 1.75.
                float t = 1f+(m_maxTime-m_triggeredTime)/m_fadeDown;
                player.SetLineWidthMult(1.0f + ((m_widthMult-1f) * t));
                if (player.m_powerUpTimerParent != null)
                {
                    player.m_powerUpTimerParent.SetActive(false);
                }
            }
            else
            {
                if (player.m_powerUpTimer != null)
                {
                    player.m_powerUpTimer.text = (m_maxTime - m_triggeredTime).ToString("0.00");
                }
                float t;
                if (m_triggeredTime < m_fadeUp)
                {
                    // t rises from 0 to 1 over the fade-up. With the defaults at 0.25 s, t is 0.5,
                    // so the multiplier is 1.5.
                    t = 1f - (m_fadeUp - m_triggeredTime) / m_fadeUp;
                    player.SetLineWidthMult(1.0f + ((m_widthMult-1f) * t));
                }
            }
        }
    }
}
