/*
 * Holds a rune's target point and renderers. GameModeManagerTwist measures cursor distance to
 * m_target and sets scale and glow colour on the renderers. SetOnTarget toggles the optional on
 * and off displays.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/SnitchGame/SnitchRune")]
    public class SnitchRune : MonoBehaviour
    {
        public GameObject m_target;
        public GameObject m_onTargetDisplay;
        public GameObject m_offTargetDisplay;
        public MeshRenderer m_render;
        public MeshRenderer m_glowRender;

        public void SetOnTarget(bool onTarget)
        {
            if (m_onTargetDisplay != null)
            {
                m_onTargetDisplay.SetActive(onTarget);
            }
            if (m_offTargetDisplay != null)
            {
                m_offTargetDisplay.SetActive(!onTarget);
            }
        }
    }
}
