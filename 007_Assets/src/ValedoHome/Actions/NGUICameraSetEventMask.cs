/*
 * Replaces the event receiver mask of an NGUI UICamera, the layer mask that decides which objects
 * that camera sends input events to.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/UI/NGUICameraSetEventMask")]
    public class NGUICameraSetEventMask : BaseAction
    {
        public UICamera m_camera;
        /// <summary>
        /// The default of -1 sets every bit, so all layers receive events.
        /// </summary>
        public LayerMask m_eventMask = -1;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            if(m_camera != null)
            {
                m_camera.eventReceiverMask = m_eventMask;
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUICameraSetEventMask action on \"{0}\" has no UICamera specified", this, base.gameObject.GetNameWithPath() );
            }

            return 0f;
        }
    }
}
