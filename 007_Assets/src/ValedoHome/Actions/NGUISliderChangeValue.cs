/*
 * Nudges an NGUI slider's value by a fixed delta each time the action runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/NGUISliderChangeValue")]
	public class NGUISliderChangeValue : BaseAction
	{
        public UISlider m_slider;
        public float m_delta;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            if (m_slider != null)
            {
                // The change is relative, so a negative delta moves the slider back: from 0.6 with
                // a delta of -0.2 it asks for 0.4.
                m_slider.value += m_delta;
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUISliderChangeValue action on \"{0}\" has no UISlider specified", this, base.gameObject.GetNameWithPath() );
            }

			return 0f;
		}
	}
}
