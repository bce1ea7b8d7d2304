// Part of the stand-in for NGUI: UIDraggablePanel, which moves a clipped panel's contents under its clip window.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	public Vector3 scale = Vector3.one;
	public Vector2 relativePositionOnReset = Vector2.zero;

	UIPanel mPanel;
	bool mPressed;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public void ResetPosition() { SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y); }

	// Puts the contents so that x (0 = left, 1 = right) and y (0 = top, 1 = bottom) of them show in the clip window.
	public void SetDragAmount(float x, float y)
	{
		if (panel == null) return;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx, bottom = b.min.y + hy, top = b.max.y - hy;
		if (panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= panel.clipSoftness.x;
			right += panel.clipSoftness.x;
			bottom -= panel.clipSoftness.y;
			top += panel.clipSoftness.y;
		}
		float ox = Mathf.Lerp(left, right, x), oy = Mathf.Lerp(top, bottom, y);
		Vector3 pos = transform.localPosition;
		if (scale.x != 0f) { pos.x += cr.x - ox; cr.x = ox; }
		if (scale.y != 0f) { pos.y += cr.y - oy; cr.y = oy; }
		transform.localPosition = pos;
		panel.clipRange = cr;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel == null) return;
		Vector4 cr = panel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		panel.clipRange = cr;
	}

	public void Press(bool pressed) { mPressed = pressed; }

	public void Drag(Vector2 delta)
	{
		if (mPressed) MoveRelative(Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale));
	}
}
