// Part of the stand-in for NGUI: UICamera, the event dispatcher; events reach objects as Unity messages through Notify.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public delegate bool EventHandlingDisabler();

	public static EventHandlingDisabler eventHandlingDisablers;
	public static RaycastHit lastHit;
	public static GameObject hoveredObject;
	public static bool isGenericEvent;
	public static GameObject genericEventObject;

	static readonly List<Component> mGenericHandlers = new List<Component>();
	static readonly List<GameObject> mPressed = new List<GameObject>();
	static readonly List<GameObject> mDragged = new List<GameObject>();
	static GameObject mSelected;

	/// <summary>
	/// This stub casts no rays, so eventReceiverMask has no effect, whereas in NGUI it limits which
	/// layers receive events.
	/// </summary>
	public LayerMask eventReceiverMask = -1;

	public static int touchCount { get { mPressed.RemoveAll(go => go == null); return mPressed.Count; } }
	public static int dragCount { get { mDragged.RemoveAll(go => go == null); return mDragged.Count; } }

	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) Notify(mSelected, "OnSelect", false);
			mSelected = value;
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	public static bool eventHandlingDisabled
	{
		get
		{
			if (eventHandlingDisablers == null) return false;
			foreach (EventHandlingDisabler disabler in eventHandlingDisablers.GetInvocationList()) if (disabler()) return true;
			return false;
		}
	}

	public static void AddGenericEventHandler(Component handler)
	{
		if (handler != null && !mGenericHandlers.Contains(handler)) mGenericHandlers.Add(handler);
	}

	public static void RemoveGenericEventHandler(Component handler) { mGenericHandlers.Remove(handler); }

	public static bool IsHighlighted(GameObject go) { return go != null && hoveredObject == go; }

	// Sends an event to the object, then to each generic handler on other objects with isGenericEvent set.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !NGUITools.GetActive(go) || eventHandlingDisabled) return;
		// In NGUI hoveredObject, touchCount and dragCount follow real input, but here Track
		// derives them only from the OnHover, OnPress and OnDrag events sent through Notify.
		Track(go, funcName, obj);
		Send(go, funcName, obj);
		foreach (Component handler in mGenericHandlers.ToArray())
		{
			if (handler == null || handler.gameObject == go) continue;
			bool wasGeneric = isGenericEvent;
			GameObject wasObject = genericEventObject;
			isGenericEvent = true;
			genericEventObject = go;
			Send(handler.gameObject, funcName, obj);
			isGenericEvent = wasGeneric;
			genericEventObject = wasObject;
		}
	}

	static void Send(GameObject go, string funcName, object obj)
	{
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static void Track(GameObject go, string funcName, object obj)
	{
		if (funcName == "OnHover") hoveredObject = (obj is bool over && over) ? go : (hoveredObject == go ? null : hoveredObject);
		else if (funcName == "OnPress" && obj is bool pressed)
		{
			mPressed.Remove(go);
			mDragged.Remove(go);
			if (pressed) mPressed.Add(go);
		}
		else if (funcName == "OnDrag" && mPressed.Contains(go) && !mDragged.Contains(go)) mDragged.Add(go);
	}
}
