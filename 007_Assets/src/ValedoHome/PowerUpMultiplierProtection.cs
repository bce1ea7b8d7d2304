/*
 * Protects the player's multiplier for a fixed 15 s. The trigger stores the player, turns
 * protection on, shows the timer and records Time.time. Each Update either ends the power-up once
 * that time plus the duration has passed, or refreshes the countdown text. Awake keeps Update from
 * running until the trigger has assigned m_player.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpMultiplierProtection")]
    public class PowerUpMultiplierProtection : PowerUpBase
    {
        float m_triggeredTime = 0;
        /// <summary>
        /// Fixed and not exposed in the inspector.
        /// </summary>
        float m_duration = 15f;
        Player m_player;

        // Use this for initialization
        protected virtual void Awake()
        {
            this.enabled = false;
        }
		
        public override float Priority()
        {
			return Mathf.Clamp01((GameplayManager.Instance.GetTimeLeft() - 30f)/ 30f);
        }

        void EnablePowerUpTimer(bool enable)
        {
            if (m_player.m_powerUpTimerParent != null)
            {
                m_player.m_powerUpTimerParent.SetActive(enable);
            }
        }

        void FinishPowerup()
        {
            this.enabled = false;
            m_player.SetMultiplierProtected(false);
            EnablePowerUpTimer(false);
        }

        void ContinuePowerup()
        {
            if (m_player.m_powerUpTimer != null)
            {
                // Example: triggered at 100 s, at 106.5 s the text reads "8.50".
                m_player.m_powerUpTimer.text = (m_duration - (Time.time - m_triggeredTime)).ToString("0.00");
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (Time.time > (m_triggeredTime + m_duration))
            {
                FinishPowerup();
            }
            else
            {
                ContinuePowerup();
            }
        }

		public override void TriggerPowerUp()
		{
			base.TriggerPowerUp();
			m_player = Player.Instance;
			this.enabled = true;
			EnablePowerUpTimer(true);
			// Triggering again restarts the 15 s from the current time.
			m_triggeredTime = Time.time;
			m_player.SetMultiplierProtected(true);
		}
    }
}
