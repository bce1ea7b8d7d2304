// Stands in for iTween's EaseType, LoopType and ShakeType (this project's fork), with the easing curves.
using UnityEngine;

public partial class iTween
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	public enum ShakeType { random, sine }

	// Every curve family is written as its "in" form; "out" and "inOut" are mirrored from it.
	static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.linear: return t;
			case EaseType.spring: return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
			case EaseType.punch: return t <= 0f || t >= 1f ? 0f : Mathf.Pow(2f, -10f * t) * Mathf.Sin(t * 2f * Mathf.PI / 0.3f);
		}
		int index = (int)ease;
		int family = index < (int)EaseType.linear ? index / 3 : 7 + (index - (int)EaseType.easeInBounce) / 3;
		int form = index < (int)EaseType.linear ? index % 3 : (index - (int)EaseType.easeInBounce) % 3;
		if (form == 0) return EaseIn(family, t);
		if (form == 1) return 1f - EaseIn(family, 1f - t);
		return t < 0.5f ? EaseIn(family, 2f * t) * 0.5f : 1f - EaseIn(family, 2f - 2f * t) * 0.5f;
	}

	static float EaseIn(int family, float t)
	{
		switch (family)
		{
			case 0: case 1: case 2: case 3: return Mathf.Pow(t, family + 2);
			case 4: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case 6: return 1f - Mathf.Sqrt(1f - t * t);
			case 7: return 1f - BounceOut(1f - t);
			case 8: return t * t * (2.70158f * t - 1.70158f);
			default: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
