using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// One step of an action list: a component on the action list's GameObject, run in order by the ActionListManager.
	/// </summary>
	public abstract class BaseAction : MonoBehaviour
	{
		/// <summary>
		/// Performs the action and returns its duration in seconds (0 = done at once, +infinity = endless).
		/// Handles of action lists started by the action are added to dependantActionHandles.
		/// </summary>
		protected abstract float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles);

		/// <summary>
		/// Called when the action list is cancelled or has finished; stops whatever the action still has running.
		/// </summary>
		protected virtual void CancelAction(bool actionStillRunning, bool actionHasActiveDependants, bool actionListFinished)
		{
		}

		/// <summary>
		/// Rebuilds the values the action caches from its settings; called before each run.
		/// </summary>
		protected virtual void RecacheValues()
		{
		}

		/// <summary>
		/// Cached values are rebuilt before every run, so settings changed since the last run take
		/// effect.
		/// </summary>
		internal float Perform(bool immediate, bool realTime, List<ulong> dependantActionHandles)
		{
			RecacheValues();
			// The ref points at a local copy of the handle list. Assigning a new list inside
			// PerformAction never reaches the manager; only adding to the given list does.
			return PerformAction(immediate, realTime, ref dependantActionHandles);
		}

		internal void Cancel(bool actionStillRunning, bool actionHasActiveDependants, bool actionListFinished)
		{
			CancelAction(actionStillRunning, actionHasActiveDependants, actionListFinished);
		}
	}
}
