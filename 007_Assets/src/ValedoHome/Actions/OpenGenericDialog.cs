/*
 * Opens a new generic dialog from the inspector-set dialog info and button list. It returns zero,
 * so the action list continues without waiting for the dialog.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/OpenGenericDialog")]
	public class OpenGenericDialog : BaseAction
	{
		public UIGenericDialog.DialogInfo m_dialogInfo;
		public UIGenericDialog.ButtonInfo[] m_buttonInfo;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            UIGenericDialog.OpenNewDialog( m_dialogInfo, m_buttonInfo );

			return 0f;
		}
	}
}
