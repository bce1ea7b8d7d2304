using UnityEngine;
using System.Collections.Generic;
using ValedoHome.Actions;

namespace ValedoHome
{
	/// <summary>
	/// Runs action lists: the BaseAction components of a GameObject, in order, each one after the previous one's duration.
	/// </summary>
	public static class ActionListManager
	{
		/// <summary>
		/// State of one run of an action list. Actions are performed in the order of m_actions, and
		/// m_nextAction is the index of the next action to perform.
		/// </summary>
		private class ExecutingList
		{
			public ulong m_handle;
			public GameObject m_list;
			public BaseAction[] m_actions;
			/// <summary>
			/// There is one list per action. An entry stays null until its action has been
			/// performed, and holds the handles of the lists that action started.
			/// </summary>
			public List<ulong>[] m_dependants;
			/// <summary>
			/// End times are measured on the clock that Now picks, which is real time or game time
			/// depending on m_realTime.
			/// </summary>
			public float[] m_endTimes;
			public int m_nextAction;
			public bool m_instantMode;
			public bool m_realTime;
			public bool m_syncActions;
			public bool m_uiTweensAutoReverse;	// kept with the list; no UI tween action in the project reads it
		}

		// Hidden object that steps the executing lists every frame
		private class Driver : MonoBehaviour
		{
			protected virtual void Update()
			{
				// Iterates over a copy because stepping a list can execute or cancel other lists,
				// which changes ms_executing. The Contains check skips lists that an earlier one
				// in this frame cancelled or finished.
				foreach (ExecutingList executing in new List<ExecutingList>(ms_executing))
				{
					if (ms_executing.Contains(executing))
					{
						Continue(executing);
					}
				}
			}

			protected virtual void OnDestroy()
			{
				// With the driver gone, nothing steps the lists any more, so they are dropped.
				// Execute then creates a new driver, because the destroyed one compares equal to
				// null.
				ms_executing.Clear();
			}
		}

		private static List<ExecutingList> ms_executing = new List<ExecutingList>();
		private static ulong ms_lastHandle = 0;
		private static Driver ms_driver;

		/// <summary>
		/// Executes the action list and returns its handle (0 for no list).
		/// </summary>
		public static ulong Execute(GameObject actionList, bool instantMode = false, bool realTime = false, bool syncActions = false, bool uiTweensAutoReverse = false)
		{
			if (actionList == null)
			{
				return 0;
			}

			ExecutingList executing = new ExecutingList();
			// Handles start at 1, so 0 can mean "no list".
			executing.m_handle = ++ms_lastHandle;
			executing.m_list = actionList;
			executing.m_actions = actionList.GetComponents<BaseAction>();
			executing.m_dependants = new List<ulong>[executing.m_actions.Length];
			executing.m_endTimes = new float[executing.m_actions.Length];
			executing.m_instantMode = instantMode;
			executing.m_realTime = realTime;
			executing.m_syncActions = syncActions;
			executing.m_uiTweensAutoReverse = uiTweensAutoReverse;
			ms_executing.Add(executing);

			// The first step runs at once. A list whose actions are all instant finishes here and
			// never needs the driver.
			Continue(executing);

			if (ms_executing.Contains(executing) && ms_driver == null)
			{
				GameObject driverObject = new GameObject("ActionListManager");
				Object.DontDestroyOnLoad(driverObject);
				ms_driver = driverObject.AddComponent<Driver>();
			}
			return executing.m_handle;
		}

		public static bool IsExecuting(ulong handle)
		{
			return Find(handle) != null;
		}

		public static bool IsExecuting(GameObject actionList)
		{
			return actionList != null && ms_executing.Exists(executing => executing.m_list == actionList);
		}

		/// <summary>
		/// Cancels the executing list with this handle, and the lists its actions started.
		/// </summary>
		public static void Cancel(ulong handle)
		{
			ExecutingList executing = Find(handle);
			if (executing == null)
			{
				return;
			}

			// The run is removed before its actions are cancelled, so a re-entrant Cancel or
			// Continue does not process it a second time.
			ms_executing.Remove(executing);
			float now = Now(executing);
			// Only actions that have already been performed are cancelled. Their m_dependants
			// entries are non-null.
			for (int actionIndex = 0; actionIndex < executing.m_nextAction; actionIndex++)
			{
				// This must be read before the dependants are cancelled, because afterwards none
				// of them are executing and it would always be false.
				bool hasActiveDependants = HasActiveDependants(executing, actionIndex);
				foreach (ulong dependant in executing.m_dependants[actionIndex])
				{
					Cancel(dependant);
				}
				if (executing.m_actions[actionIndex] != null)
				{
					executing.m_actions[actionIndex].Cancel(now < executing.m_endTimes[actionIndex], hasActiveDependants, false);
				}
			}
		}

		/// <summary>
		/// Cancels every executing run of this action list.
		/// </summary>
		public static void Cancel(GameObject actionList)
		{
			// FindAll returns a copy, which Cancel can safely shrink ms_executing under.
			foreach (ExecutingList executing in ms_executing.FindAll(item => item.m_list == actionList))
			{
				Cancel(executing.m_handle);
			}
		}

		private static ExecutingList Find(ulong handle)
		{
			return handle == 0 ? null : ms_executing.Find(executing => executing.m_handle == handle);
		}

		private static float Now(ExecutingList executing)
		{
			return executing.m_realTime ? Time.realtimeSinceStartup : Time.time;
		}

		private static bool HasActiveDependants(ExecutingList executing, int actionIndex)
		{
			return executing.m_dependants[actionIndex] != null && executing.m_dependants[actionIndex].Exists(IsExecuting);
		}

		// Is the action done: its duration has passed and the lists it started have finished
		private static bool IsActionDone(ExecutingList executing, int actionIndex)
		{
			// Instant mode ignores durations but still waits for the lists an action started.
			return (executing.m_instantMode || Now(executing) >= executing.m_endTimes[actionIndex]) && !HasActiveDependants(executing, actionIndex);
		}

		// Performs the actions whose turn has come, and ends the list once all are done
		private static void Continue(ExecutingList executing)
		{
			int noofActions = executing.m_actions.Length;
			while (executing.m_nextAction < noofActions)
			{
				int previous = executing.m_nextAction - 1;
				// In sync mode every action is performed in one pass, without waiting for the
				// previous action.
				if (!executing.m_syncActions && previous >= 0 && !IsActionDone(executing, previous))
				{
					return;
				}

				// The counter advances before Perform, so a Cancel triggered inside the action
				// counts this action as performed.
				int actionIndex = executing.m_nextAction++;
				BaseAction action = executing.m_actions[actionIndex];
				executing.m_dependants[actionIndex] = new List<ulong>();
				float duration = 0f;
				if (action != null && action.enabled)
				{
					duration = action.Perform(executing.m_instantMode, executing.m_realTime, executing.m_dependants[actionIndex]);
				}
				// For example, Now 10 and duration 2 give an end time of 12. An infinite duration
				// never ends unless instant mode is on.
				executing.m_endTimes[actionIndex] = Now(executing) + duration;
				if (!ms_executing.Contains(executing))
				{
					// Cancelled by its own action
					return;
				}
			}

			// The run finishes only when every action is done. In sync mode this is where it
			// waits.
			for (int actionIndex = 0; actionIndex < noofActions; actionIndex++)
			{
				if (!IsActionDone(executing, actionIndex))
				{
					return;
				}
			}

			ms_executing.Remove(executing);
			foreach (BaseAction action in executing.m_actions)
			{
				if (action != null)
				{
					// Every action is told that the list finished, so it can stop anything still
					// running.
					action.Cancel(false, false, true);
				}
			}
		}
	}
}
