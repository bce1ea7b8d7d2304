// Part of the stand-in for NGUI: RealTime, time that ignores Time.timeScale.
using UnityEngine;

public static class RealTime
{
	static int mFrame;
	static float mTime;
	static float mDelta;

	public static float time { get { Check(); return mTime; } }
	public static float deltaTime { get { Check(); return mDelta; } }

	// Read once per frame: the real time since the last frame read, shared out over the frames nobody read.
	static void Check()
	{
		int frame = Time.frameCount;
		if (frame == mFrame) return;
		float now = Time.realtimeSinceStartup;
		if (frame < mFrame || now < mTime) { mFrame = 0; mTime = 0f; }
		mDelta = Mathf.Clamp01((now - mTime) / Mathf.Max(1, frame - mFrame));
		mTime = now;
		mFrame = frame;
	}
}
