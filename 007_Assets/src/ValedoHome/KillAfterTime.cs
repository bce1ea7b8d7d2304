/*
 * Destroys its GameObject after a delay. When an attached particle system has a longer start
 * lifetime, the delay is stretched to cover it.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/3DEffects/KillAfterTime")]
    public class KillAfterTime : MonoBehaviour
    {
        [SerializeField]
        private float m_lifetime = 1.0f;

        protected virtual void Start()
        {
            ParticleSystem ps = GetComponent<ParticleSystem>();
            if(ps)
            {
                m_lifetime = Mathf.Max(m_lifetime, ps.startLifetime);
            }

            // KillMe is invoked by name, so renaming that method stops the timer.
            Invoke("KillMe", m_lifetime);
        }

        private void KillMe()
        {
            Destroy(gameObject);
        }
    }
}
