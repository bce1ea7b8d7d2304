/*
 * Runs m_ifActionList when the current exercise group appears in m_exerciseGroups, otherwise
 * m_elseActionList, and m_inverse swaps that choice. The started list's handle goes into the
 * dependants so the caller can wait on it. Nothing runs when ExerciseManager is missing or the
 * chosen list is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Executes the a list of actions if valid.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/ExecuteCurrentExerciseGroupActionList")]
	public class ExecuteCurrentExerciseGroupActionList : BaseAction
	{
		//Fields
		public ExerciseManager.ExerciseGroup[] m_exerciseGroups;
		public GameObject m_ifActionList = null;
		public GameObject m_elseActionList = null;

		/// <summary>
		/// With m_inverse set, a matching group selects the else list and a non-matching one
		/// selects the if list.
		/// </summary>
		public bool m_inverse = false;
		public bool m_forceRealTime = false;
		public bool m_immediate = false;
		public bool m_realTime = true;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			if (ExerciseManager.Instance != null)
			{
				GameObject actionlist = IsInCorrectExercise() ? m_ifActionList : m_elseActionList;
				if(actionlist != null)
				{
					// Immediate if either the caller or m_immediate asks. Real time comes from
					// m_realTime only when m_forceRealTime is set, otherwise from the caller.
					ulong handle = ActionListManager.Execute(actionlist, immediate || m_immediate, m_forceRealTime ? m_realTime : realTime);
					dependantActionHandles.Add(handle);
				}
			}

			return 0.0f;
		}
		#endregion BaseAction

		private bool IsCurrentExercise(ExerciseManager.ExerciseGroup exercise)
		{
			return exercise == ExerciseManager.Instance.CurrentExerciseGroup;
		}

		private bool IsInCorrectExercise()
		{
			// Stops at the first match; an empty array counts as no match and yields m_inverse.
			// Example: groups {A, B}, current B, m_inverse false gives true, so the if list runs.
			for(int i= 0; i < m_exerciseGroups.Length; i++)
			{
				if (IsCurrentExercise(m_exerciseGroups[i]))
				{
					return !m_inverse;
                }
			}

            return m_inverse;
        }
	}
}
