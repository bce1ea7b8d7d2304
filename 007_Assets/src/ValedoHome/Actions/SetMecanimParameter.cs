/*
 * Sets one float, bool or trigger parameter on an animator and finishes at once. The parameter
 * name, its kind and its value are set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Sets a parameter of a Mecanim animator. The player's animator is created at run time, so Player hands it in.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/SetMecanimParameter")]
	public class SetMecanimParameter : BaseAction
	{
		public enum ParameterType
		{
			Float,
			Bool,
			Trigger
		}

		//Fields
		[HideInInspector]
		public Animator m_animator;
		public string m_parameterName;
		public ParameterType m_parameterType = ParameterType.Bool;
		public float m_floatValue = 0.0f;
		/// <summary>
		/// Read only for Bool parameters, as m_floatValue is read only for Float.
		/// </summary>
		public bool m_boolValue = true;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			if (m_animator == null)
			{
				DebugHelpers.LogWarningContext("SetMecanimParameter action on \"{0}\" has no animator", this, gameObject.GetNameWithPath());
				// With no animator the action still returns a duration of 0, so the list goes on
				// to its next action.
				return 0.0f;
			}

			switch (m_parameterType)
			{
			case ParameterType.Float:
				m_animator.SetFloat(m_parameterName, m_floatValue);
				break;
			case ParameterType.Bool:
				m_animator.SetBool(m_parameterName, m_boolValue);
				break;
			case ParameterType.Trigger:
				// A trigger takes no value, so both value fields are ignored.
				m_animator.SetTrigger(m_parameterName);
				break;
			}
			return 0.0f;
		}
		#endregion BaseAction
	}
}
