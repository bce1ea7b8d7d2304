using System;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Range of motion display - updates a marker and label to display the angle that the filled amount represents
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(UISprite))]
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportRangeOfMotionDisplay")]
    public class ReportRangeOfMotionDisplay : MonoBehaviour
    {
        /// <summary>
        /// The marker transform to update - it will be rotated around the z axis
        /// </summary>
        public Transform    m_markerTransform;

        /// <summary>
        /// The textual display of the angle
        /// </summary>
        public UILabel      m_label;

        private UISprite    m_uiSprite;

        protected virtual void OnEnable()
        {
            m_uiSprite = GetComponent<UISprite>();
        }

        protected virtual void Update()
        {
            // Only filled sprites are handled; other sprite types leave the marker and label
            // untouched.
            if (m_uiSprite == null || m_uiSprite.type != UISprite.Type.Filled)
                return;

            // A fillAmount of 0.25 gives 90 degrees, shown with one decimal as "90.0º". Because of
            // ExecuteInEditMode this also runs in the editor.
            float filledAngle = m_uiSprite.fillAmount * 360.0f;
            if (m_markerTransform != null)
            {
                Vector3 euler = m_markerTransform.localEulerAngles;
                if (euler.z != filledAngle)
                {
                    euler.z = filledAngle;
                    m_markerTransform.localEulerAngles = euler;
                }
            }
            if (m_label != null)
            {
                m_label.text = String.Format("{0:n1}º", filledAngle);
            }
        }
    }
}
