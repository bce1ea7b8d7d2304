// Part of the stand-in for NGUI: UIDragObject, which moves a target transform by drags, with momentum after release.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;
	public Vector3 scale = Vector3.one;
	public float momentumAmount = 35f;

	bool mPressed;
	Vector3 mMomentum = Vector3.zero;

	protected virtual void OnPress(bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || target == null) return;
		mPressed = pressed;
		if (pressed) mMomentum = Vector3.zero;
	}

	// Screen pixels are taken as units of the target's parent space.
	protected virtual void OnDrag(Vector2 delta)
	{
		if (!mPressed || !enabled || !NGUITools.GetActive(gameObject) || target == null) return;
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale);
		target.localPosition += offset;
		mMomentum = Vector3.Lerp(mMomentum, offset * (0.01f * momentumAmount), 0.67f);
	}

	protected virtual void LateUpdate()
	{
		float delta = RealTime.deltaTime;
		if (target == null || mPressed || delta == 0f || mMomentum.sqrMagnitude < 0.0001f) return;
		target.localPosition += mMomentum * (delta * 60f);
		mMomentum = Vector3.Lerp(mMomentum, Vector3.zero, Mathf.Clamp01(9f * delta));
	}
}
