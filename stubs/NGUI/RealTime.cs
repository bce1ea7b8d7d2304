// Part of the stand-in for NGUI: RealTime, time that ignores Time.timeScale.
using UnityEngine;

public static class RealTime
{
	static int mFrame = -1;
	static float mTime;
	static float mDelta;

	public static float time { get { Check(); return mTime; } }
	public static float deltaTime { get { Check(); return mDelta; } }

	// Read once per frame: the delta is the real time since the frame before, averaged over frames nobody asked in.
	static void Check()
	{
		int frame = Time.frameCount;
		if (frame == mFrame) return;
		float now = Time.realtimeSinceStartup;
		mDelta = mFrame < 0 ? 0f : Mathf.Clamp01((now - mTime) / Mathf.Max(1, frame - mFrame));
		mTime = now;
		mFrame = frame;
	}
}
