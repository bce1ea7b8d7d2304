/*
 * An instant power-up that adds a fuel change of 100 to the player. Awake disables the component
 * because there is no per-frame work.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpIncreaseCombo")]
    public class PowerUpIncreaseCombo : PowerUpBase
    {
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        public override float Priority()
        {
            // Priority is 0 at 30 s left or less, 0.5 at 45 s and 1 from 60 s on.
            return Mathf.Clamp01((GameplayManager.Instance.GetTimeLeft() - 30f)/ 30f);
        }

        public override void TriggerPowerUp()
        {
            base.TriggerPowerUp();
            Player player = Player.Instance;
            player.AddFuelChange(100f);
        }
    }
}
