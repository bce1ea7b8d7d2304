/*
 * Forwards a press of the configured button object to the nearest UIGenericDialog above this
 * action in the hierarchy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/GenericDialogButtonPressed")]
	public class GenericDialogButtonPressed : BaseAction
	{
		public GameObject m_button;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            // GetComponentInParent also checks this object itself; when no dialog is found, the
            // press is silently dropped.
            UIGenericDialog genericDialog = base.gameObject.GetComponentInParent<UIGenericDialog>();
            if (genericDialog != null)
                genericDialog.ButtonPressed( m_button );
			return 0f;
		}
	}
}
