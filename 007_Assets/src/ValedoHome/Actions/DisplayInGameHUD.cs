/*
 * Broadcasts an OnDisplayInGameHUD message through Global with the show flag and the inspector-set
 * immediate flag, then returns zero so it finishes at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/DisplayInGameHUD")]
	public class DisplayInGameHUD : BaseAction
	{
		public bool m_immediate = false;
		public bool m_show = true;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            // Send message so that any object can override this.
            Global.BroadcastMessage( "OnDisplayInGameHUD", m_show, m_immediate );
			return 0f;
		}
	}
}
