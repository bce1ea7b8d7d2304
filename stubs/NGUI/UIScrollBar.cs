// Part of the stand-in for NGUI: UIScrollBar, a 0..1 scroll position whose thumb covers barSize of the track.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollBar : UIWidgetContainer
{
	public static UIScrollBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mScroll;
	[SerializeField] float mSize = 1f;

	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }

	public float value
	{
		get { return mScroll; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mScroll == v) return;
			mScroll = v;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	// Nothing is drawn: only the kept values (perhaps from a scene) are brought into range.
	public void ForceUpdate()
	{
		mScroll = Mathf.Clamp01(mScroll);
		mSize = Mathf.Clamp01(mSize);
	}
}
