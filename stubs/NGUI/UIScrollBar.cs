// Part of the stand-in for NGUI: UIScrollBar, a 0..1 scroll position whose thumb covers barSize of the track.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollBar : UIWidgetContainer
{
	public static UIScrollBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mScroll;
	[SerializeField] float mSize = 1f;
	bool mIsDirty;

	public float barSize { get { return mSize; } set { float v = Mathf.Clamp01(value); if (mSize != v) { mSize = v; mIsDirty = true; } } }

	public float value
	{
		get { return mScroll; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mScroll == v) return;
			mScroll = v;
			mIsDirty = true;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	// Nothing is drawn: updating the thumb only clears the redraw request.
	public void ForceUpdate() { mIsDirty = false; }
}
