using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Sets the startup flow position and loads the startup choices level.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/DisplayStartupChoice")]
	public class DisplayStartupChoice : BaseAction
	{
		public Global.StartupFlowPosition m_choice;

		//BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// This is set before the load call, so the position is already in place while the
			// level loads.
			Global.ms_startupFlowPosition = m_choice;
			Global.LoadLevel("StartupChoices", 0.5f, 0.1f, 0.5f);
			return 0.0f;
		}

	}
}
