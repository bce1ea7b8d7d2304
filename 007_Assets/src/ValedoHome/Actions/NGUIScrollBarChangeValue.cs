/*
 * Nudges an NGUI scroll bar's value by a fixed delta each time the action runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/NGUIScrollBarChangeValue")]
	public class NGUIScrollBarChangeValue : BaseAction
	{
        public UIScrollBar m_scrollBar;
        public float m_delta;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            if (m_scrollBar != null)
            {
                // The change is relative, so repeated runs accumulate: a delta of 0.1 run twice
                // from 0.5 asks for 0.7.
                m_scrollBar.value += m_delta;
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUIScrollBarChangeValue action on \"{0}\" has no UIScrollBar specified", this, base.gameObject.GetNameWithPath() );
            }

			return 0f;
		}
	}
}
