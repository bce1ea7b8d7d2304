/*
 * Polls ShouldBeActive every frame and, on a change, claims or releases the manager's shared popup
 * and runs this trigger's own enable or disable actions. Releasing also disables the component, so
 * a trigger shows its popup at most once unless it is enabled again. While active, it keeps
 * m_uiPanel over the tracked point by converting screen pixels to panel units.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("")] // Hiding this base script from the Component/Add menu
    public class InGameTutorialPopupTriggerBase : MonoBehaviour
    {
        [SerializeField]
        protected UIPanel m_uiPanel;
        [SerializeField]
        protected GameObject m_enableActions;
        [SerializeField]
        protected GameObject m_disableActions;
        protected bool m_active = false;
        [SerializeField]
        protected Vector3 m_offset3D = Vector3.zero;
        [SerializeField]
        protected Vector2 m_offset2D = Vector2.zero;

        private const float PANEL_XRES = 1024f;
        private const float PANEL_YRES = 768f;

        protected virtual void OnDisable()
        {
            DeactivatePopup();
        }

        protected virtual void Update()
        {
            // ActivatePopup uses the manager without a null check, so this early return is what
            // guards it.
            if (InGameTutorialManager.Instance == null)
                return;

            bool active = ShouldBeActive();
            if (active != m_active)
            {
                if (active)
                    ActivatePopup();
                else
                    DeactivatePopup();

                // Set after the call so that DeactivatePopup still sees m_active as true and
                // passes its guard.
                m_active = active;
            }

            if (m_active && m_uiPanel != null)
            {
                Vector2 pos = Camera.main.WorldToScreenPoint(transform.position + m_offset3D);
                // Maps pixels to a 2048 by 1536 panel centred on zero: on a 1920-wide screen, x =
                // 960 gives 960 * 2048 / 1920 - 1024 = 0, the centre.
                pos.x = (pos.x * PANEL_XRES * 2f / Screen.width) - PANEL_XRES + m_offset2D.x;
                pos.y = (pos.y * PANEL_YRES * 2f / Screen.height) - PANEL_YRES + m_offset2D.y;
                m_uiPanel.transform.localPosition = pos;
            }
        }

        public virtual bool ShouldBeActive()
        {
            return false;
        }

        public virtual string GetLocalisationKey()
        {
            return string.Empty;
        }

        void ActivatePopup()
        {
            if (!InGameTutorialManager.Instance.ActivatePopup(this))
                return;
            ActionListManager.Execute(m_enableActions, false, false);
        }

        void DeactivatePopup()
        {
            if (!m_active)
                return;

            enabled = false;
            if (InGameTutorialManager.Instance != null)
                InGameTutorialManager.Instance.DeactivatePopup(this);
            ActionListManager.Execute(m_disableActions, false, false);
        }
    }
}
