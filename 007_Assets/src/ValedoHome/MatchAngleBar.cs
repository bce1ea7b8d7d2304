/*
 * Draws a radial gauge for one tested axis from three sprite sets: desired markers rotated to the
 * target angle, a maximum-range fill set once per pose, and current fills recoloured every frame.
 * Show empties the current fill and activates the object, and Hide deactivates it. Angles are
 * clamped to 0..180 and fills are a share of a full turn, so 90 fills 0.25.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/MatchGame/MatchAngleBar")]
    [ExecuteInEditMode]
    public class MatchAngleBar : MonoBehaviour
    {
        public UISprite[] m_current;
        public UISprite[] m_desired;
        public UISprite[] m_maxRom;

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show(float desiredAngle, float maxROMAngle)
        {
            for (int i = 0; i < m_current.Length; ++i)
            {
                UISprite sprite = m_current[i];
                if (sprite == null)
                {
                    continue;
                }

                sprite.fillAmount = 0.0f;
            }

            for (int i = 0; i < m_desired.Length; ++i)
            {
                UISprite sprite = m_desired[i];
                if (sprite == null)
                {
                    continue;
                }

                Vector3 desiredLocalRotation = sprite.transform.localEulerAngles;
                // Markers whose sprite has invert set rotate the other way; the transform is
                // written only when the rotation actually changes.
                float localZ = Mathf.Clamp(desiredAngle, 0.0f, 180.0f) * (sprite.invert ? -1.0f : 1.0f);
                if (desiredLocalRotation.z != localZ)
                {
                    desiredLocalRotation.z = localZ;
                    sprite.transform.localEulerAngles = desiredLocalRotation;   
                }
            }

            for (int i = 0; i < m_maxRom.Length; ++i)
            {
                UISprite sprite = m_maxRom[i];
                if (sprite == null)
                {
                    continue;
                }

                sprite.fillAmount = Mathf.Clamp(maxROMAngle, 0.0f, 180.0f) / 360.0f;
            }

            gameObject.SetActive(true);
        }

        public void UpdateCurrent(float currentAngle, Color barColour)
        {
            for (int i = 0; i < m_current.Length; ++i)
            {
                UISprite sprite = m_current[i];
                if (sprite == null)
                {
                    continue;
                }

                // Uses the same angle-to-fill mapping as the maximum-range fill, so the two line
                // up; e.g. 45 fills 0.125.
                sprite.fillAmount = Mathf.Clamp(currentAngle, 0.0f, 180.0f) / 360.0f;
                sprite.color = barColour;
            }
        }
    }
}
