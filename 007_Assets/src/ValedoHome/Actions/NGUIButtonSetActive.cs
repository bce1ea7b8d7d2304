/*
 * Turns a chosen UIInteractable on or off through its SetActive method and completes instantly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/UI/NGUIButtonSetActive")]
    public class NGUIButtonSetActive : BaseAction
    {
        public UIInteractable m_interactable;
        public bool m_setActive = true;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            // A missing reference is only logged as a warning, with this object's hierarchy path,
            // and the action still returns zero so the action list keeps running.
            if(m_interactable != null)
            {
                m_interactable.SetActive(m_setActive);
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUIButtonSetActive action on \"{0}\" has no UIInteractable specified", this, base.gameObject.GetNameWithPath() );
            }

            return 0f;
        }
    }
}
