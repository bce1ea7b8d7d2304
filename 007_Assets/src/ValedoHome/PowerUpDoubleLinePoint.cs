/*
 * A timed score multiplier. Awake disables the component, so Update runs only after TriggerPowerUp
 * enables it. The trigger sets the player's score speed multiplier and shows the timer UI. Update
 * then counts elapsed time, drains the fill bar and updates the countdown text. Once m_maxTime has
 * passed, it restores a multiplier of 1, hides the UI and disables itself.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpDoubleLinePoint")]
    public class PowerUpDoubleLinePoint : PowerUpBase
    {
        float m_triggeredTime = 0;
        public float m_maxTime = 5.0f;
        public float m_scoreMult = 2.0f;
        // Use this for initialization
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        /// <summary>
        /// Priority is 0 in fuel-hoop modes. Otherwise it is 1 only when the remaining game time is
        /// strictly greater than m_maxTime.
        /// </summary>
        public override float Priority()
        {
            if (ExerciseManager.Instance.CurrentExerciseModeData().m_useFuelHoops)
            {
                return 0f;
            }
            if (GameplayManager.Instance.GetTimeLeft() > m_maxTime)
            {
                return 1f;
            }
            return 0f;
        }
        public override void TriggerPowerUp()
        {
            base.TriggerPowerUp();
            this.enabled = true;
            // Triggering again while active restarts the countdown from the full duration.
            m_triggeredTime = 0;

            Player player = Player.Instance;
            player.SetScoreSpeedMult(m_scoreMult);

            if (player.m_speedScoreTimer != null)
            {
                player.m_speedScoreTimer.gameObject.SetActive(true);
                player.m_speedScoreTimer.fillAmount = 1.0f;
            }
            if (player.m_powerUpTimerParent != null)
            {
                player.m_powerUpTimerParent.SetActive(true);
            }
            if (player.m_powerUpTimer != null)
            {
                // At trigger time this shows the full duration, such as "5.00" with the default.
                player.m_powerUpTimer.text = (m_maxTime - m_triggeredTime).ToString("0.00");
            }
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            Player player = Player.Instance;
            m_triggeredTime += Time.deltaTime;
            // The comparison is strict, and the last frame clamps the elapsed time before cleanup.
            if (m_triggeredTime > m_maxTime)
            {
                m_triggeredTime = m_maxTime;
                this.enabled = false;
                player.SetScoreSpeedMult(1.0f);
                if (player.m_speedScoreTimer != null)
                {
                    player.m_speedScoreTimer.gameObject.SetActive(false);
                }
                if (player.m_powerUpTimerParent != null)
                {
                    player.m_powerUpTimerParent.SetActive(false);
                }
            }
            else
            {
                if (player.m_speedScoreTimer != null)
                {
                    // Example with m_maxTime 5: after 2 s, t is 0.4, the fill is 0.6 and the text
                    // reads "3.00".
                    float t = m_triggeredTime / m_maxTime;
                    player.m_speedScoreTimer.fillAmount = (1.0f - t);
                }
                if (player.m_powerUpTimer != null)
                {
                    player.m_powerUpTimer.text = (m_maxTime - m_triggeredTime).ToString("0.00");
                }
            }
        }
    }
}
