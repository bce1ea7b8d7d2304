// Part of the stand-in for NGUI: EventDelegate, a callback kept in a list and run by Execute.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	public bool oneShot;
	Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }

	public void Set(Callback call)
	{
		mCallback = call;
		target = call != null ? call.Target as MonoBehaviour : null;
		methodName = call != null ? call.Method.Name : null;
	}

	public bool Execute()
	{
		if (mCallback == null && target != null && !string.IsNullOrEmpty(methodName))
			mCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), target, methodName, false, false);
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	bool Matches(Callback call)
	{
		return mCallback != null ? mCallback.Equals(call) : call != null && call.Target as MonoBehaviour == target && call.Method.Name == methodName;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			// Null entries are removed here, while NGUI's Execute skips them and leaves them in
			// the list.
			if (del == null) { list.RemoveAt(i); continue; }
			del.Execute();
			if (i >= list.Count || list[i] != del) continue;
			if (del.oneShot) list.RemoveAt(i); else ++i;
		}
	}

	/// <summary>
	/// NGUI's static Set and Add return the EventDelegate they keep, but these stubs return
	/// nothing.
	/// </summary>
	public static void Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return;
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	public static void Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		if (list == null) { Debug.LogWarning("Attempting to add a callback to a list that's null"); return; }
		foreach (EventDelegate del in list) if (del != null && del.Matches(callback)) return;
		list.Add(new EventDelegate(callback) { oneShot = oneShot });
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback)) { list.RemoveAt(i); return true; }
		}
		return false;
	}
}
