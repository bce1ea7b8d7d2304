/*
 * Toggles an NGUI panel's widgetsAreStatic flag and completes instantly; a missing panel is only
 * logged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/UI/NGUIPanelSetStatic")]
    public class NGUIPanelSetStatic : BaseAction
    {
        [SerializeField] private UIPanel m_panel;
        /// <summary>
        /// This is the value written to widgetsAreStatic. It defaults to false, so an unconfigured
        /// action clears the flag.
        /// </summary>
        [SerializeField] private bool m_static;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            if(m_panel != null)
            {
                m_panel.widgetsAreStatic = m_static;
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUIPanelSetStatic action on \"{0}\" has no UIPanel specified", this, base.gameObject.GetNameWithPath() );
            }

            return 0f;
        }
    }
}
