// Part of the stand-in for NGUI: UICenterOnChild, which moves the draggable panel so the child nearest its centre is centred.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	void OnEnable() { Recenter(); }

	public void Recenter()
	{
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag == null || drag.panel == null) return;
		Transform dt = drag.transform;
		Vector4 clip = drag.panel.clipRange;
		Vector3 centre = new Vector3(clip.x, clip.y, 0f);
		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float sqr = (dt.InverseTransformPoint(t.position) - centre).sqrMagnitude;
			if (sqr < min) { min = sqr; closest = t; }
		}
		if (closest == null) return;
		Vector3 offset = dt.InverseTransformPoint(closest.position) - centre;
		if (drag.scale.x == 0f) offset.x = 0f;
		if (drag.scale.y == 0f) offset.y = 0f;
		offset.z = 0f;
		drag.MoveRelative(-offset);
	}
}
