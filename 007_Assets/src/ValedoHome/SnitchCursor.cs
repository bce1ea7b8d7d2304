/*
 * Shows whether the cursor is on its target by toggling two optional display objects and by fading
 * its glow material between the off and on colours.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/SnitchGame/SnitchCursor")]
    public class SnitchCursor : MonoBehaviour
    {
        public GameObject m_target;
        public GameObject m_onTargetDisplay;
        public GameObject m_offTargetDisplay;
        public MeshRenderer m_glow;

        private bool m_onTarget = false;

        private float m_glowAmount = 0.0f;

        public float m_timeToGlow = 0.25f;

        public Color m_onTargetGlowColour;
        public Color m_offTargetGlowColour;

        public void SetOnTarget(bool onTarget)
        {
            m_onTarget = onTarget;
            if (m_onTargetDisplay != null)
            {
                m_onTargetDisplay.SetActive(onTarget);
            }

            if (m_offTargetDisplay != null)
            {
                m_offTargetDisplay.SetActive(!onTarget);
            }
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            // The glow moves toward 1 or 0 at a rate that covers the full range in m_timeToGlow
            // seconds, 0.25 s by default. At 0.01 or less it snaps instead, which keeps the
            // division away from zero.
            if (m_timeToGlow > 0.01f)
            {
                m_glowAmount = Mathf.Clamp01(m_glowAmount + ((m_onTarget) ? 1 : -1) * Time.deltaTime / m_timeToGlow);
            }
            else
            {
                m_glowAmount = m_onTarget ? 1.0f : 0.0f;
            }
            if (m_glow != null)
            {
                // Blends the two colours by the glow amount.
                Color col = m_onTargetGlowColour * m_glowAmount + m_offTargetGlowColour * (1-m_glowAmount);
                m_glow.material.SetColor("_Color", col);
            }
        }
    }
}
