/*
 * Base power-up component. It holds a localization-key name and an image name, returns a default
 * priority of 1 and has an empty trigger.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpBase")]
    public class PowerUpBase : MonoBehaviour
    {
        [LocalizationKeyAttribute]
		public string m_name;
		public string m_image = string.Empty;

		public virtual float Priority()
        {
            return 1f;
        }

        public virtual void TriggerPowerUp()
        {
        }
    }
}
