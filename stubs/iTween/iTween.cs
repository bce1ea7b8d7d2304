// Stands in for iTween as customised for this project: tween starters taking ArgumentData, tags, Action callbacks, StopByTag/StopByType.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class iTween : MonoBehaviour
{
	static readonly List<iTween> s_tweens = new List<iTween>();
	static GameObject s_runner;

	GameObject m_target;
	string m_type;
	List<string> m_tags;
	Func<Action<float>> m_begin;
	Action<float> m_apply;
	Action<float> m_onPercent;
	object m_onComplete;
	EaseType m_ease;
	LoopType m_loopType;
	int m_loops;
	float m_duration, m_delay, m_elapsed;
	bool m_realTime, m_reverse, m_stopped;

	public static bool MoveTo(GameObject target, Vector3 position, float time)
	{
		return MoveTo(target, new ArgumentData("position", position, "duration", time));
	}

	public static bool MoveTo(GameObject target, ArgumentData args)
	{
		bool local = args.Get("islocal", false);
		Vector3 to = args.Get("position", Vector3.zero);
		return Launch(target, "Move", args, EaseType.easeOutExpo, () =>
		{
			Vector3 from = local ? target.transform.localPosition : target.transform.position;
			return p => SetPosition(target.transform, from + (to - from) * p, local);
		});
	}

	public static bool MoveBy(GameObject target, ArgumentData args)
	{
		bool local = args.Get("islocal", false);
		Vector3 amount = args.Get("amount", Vector3.zero);
		return Launch(target, "Move", args, EaseType.easeOutExpo, () =>
		{
			Vector3 from = local ? target.transform.localPosition : target.transform.position;
			return p => SetPosition(target.transform, from + amount * p, local);
		});
	}

	public static bool ShakePosition(GameObject target, ArgumentData args)
	{
		bool local = args.Get("islocal", false);
		Vector3 amount = args.Get("amount", Vector3.zero);
		ShakeType shake = args.Get("shaketype", ShakeType.random);
		float frequency = args.Get("frequency", 1f), duration = args.Get("duration", 1f);
		return Launch(target, "Move", args, EaseType.linear, () =>
		{
			Vector3 from = local ? target.transform.localPosition : target.transform.position;
			return p =>
			{
				float fade = 1f - p;
				Vector3 offset = shake == ShakeType.sine
					? amount * (Mathf.Sin(2f * Mathf.PI * frequency * p * duration) * fade)
					: new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z)) * fade;
				SetPosition(target.transform, from + offset, local);
			};
		});
	}

	public static bool ScaleTo(GameObject target, ArgumentData args)
	{
		Vector3 to = args.Get("scale", Vector3.one);
		return Launch(target, "Scale", args, EaseType.easeOutExpo, () =>
		{
			Vector3 from = target.transform.localScale;
			return p => target.transform.localScale = from + (to - from) * p;
		});
	}

	public static bool ValueTo(GameObject target, ArgumentData args)
	{
		float from = args.Get("from", 0f), to = args.Get("to", 0f);
		Action<float> update = args.Get<Action<float>>("onupdate", null);
		return Launch(target, "Value", args, EaseType.easeOutExpo, () => p =>
		{
			if (update != null) update(from + (to - from) * p);
		});
	}

	// Colours the NGUI widgets and renderer materials of the target (and of its children unless "includechildren" is false).
	public static bool ColorTo(GameObject target, ArgumentData args)
	{
		float?[] to = { args.Get<float?>("r", null), args.Get<float?>("g", null), args.Get<float?>("b", null), args.Get<float?>("a", null) };
		bool children = args.Get("includechildren", true);
		return Launch(target, "Color", args, EaseType.easeOutExpo, () =>
		{
			var setters = new List<Action<Color>>();
			var starts = new List<Color>();
			foreach (UIWidget widget in children ? target.GetComponentsInChildren<UIWidget>(true) : target.GetComponents<UIWidget>())
			{
				starts.Add(widget.color);
				setters.Add(c => widget.color = c);
			}
			foreach (Renderer r in children ? target.GetComponentsInChildren<Renderer>(true) : target.GetComponents<Renderer>())
			{
				Material m = r.material;
				if (m == null) continue;
				starts.Add(m.color);
				setters.Add(c => m.color = c);
			}
			return p =>
			{
				for (int i = 0; i < setters.Count; i++)
				{
					Color c = starts[i];
					if (to[0].HasValue) c.r += (to[0].Value - c.r) * p;
					if (to[1].HasValue) c.g += (to[1].Value - c.g) * p;
					if (to[2].HasValue) c.b += (to[2].Value - c.b) * p;
					if (to[3].HasValue) c.a += (to[3].Value - c.a) * p;
					setters[i](c);
				}
			};
		});
	}

	// includeChildren also stops the tweens of the target's children; includeRecursive goes on down the whole hierarchy.
	public static void StopByTag(GameObject target, string tag, bool includeChildren = false, bool includeRecursive = false)
	{
		Stop(target, t => t.m_tags.Contains(tag), includeChildren, includeRecursive);
	}

	public static void StopByType(GameObject target, string type, bool includeChildren = false, bool includeRecursive = false)
	{
		Stop(target, t => string.Equals(t.m_type, type, StringComparison.OrdinalIgnoreCase), includeChildren, includeRecursive);
	}

	static void Stop(GameObject target, Predicate<iTween> match, bool includeChildren, bool includeRecursive)
	{
		foreach (iTween t in s_tweens.ToArray())
		{
			if (match(t) && Within(t.m_target, target, includeChildren, includeRecursive))
			{
				t.End();
			}
		}
	}

	static bool Within(GameObject go, GameObject root, bool includeChildren, bool includeRecursive)
	{
		if (go == null || root == null) return false;
		if (go == root) return true;
		Transform parent = go.transform.parent;
		if (!includeChildren || parent == null) return false;
		return parent.gameObject == root || (includeRecursive && Within(parent.gameObject, root, true, true));
	}

	static void SetPosition(Transform t, Vector3 position, bool local)
	{
		if (local) t.localPosition = position; else t.position = position;
	}

	// Reads the arguments when called (callers reuse and change their ArgumentData); the start values are taken when the delay is over.
	static bool Launch(GameObject target, string type, ArgumentData args, EaseType defaultEase, Func<Action<float>> begin)
	{
		if (target == null) return false;
		bool allowOnDisabled = args.Get("allowondisabled", false);
		if (!target.activeInHierarchy && !allowOnDisabled) return false;
		GameObject host = target;
		if (allowOnDisabled)
		{
			// Components on an inactive object get no Update, so such tweens run on a separate object.
			if (s_runner == null) s_runner = new GameObject("iTween runner");
			host = s_runner;
		}
		iTween t = host.AddComponent<iTween>();
		t.m_target = target;
		t.m_type = type;
		t.m_begin = begin;
		t.m_tags = new List<string>(args.Get<IEnumerable<string>>("tags", new string[0]));
		t.m_duration = args.Get("duration", 1f);
		t.m_delay = args.Get("delay", 0f);
		t.m_ease = args.Get("easetype", defaultEase);
		t.m_loopType = args.Get("looptype", LoopType.none);
		t.m_loops = args.Get("loopcount", -1);
		t.m_realTime = args.Get("ignoretimescale", false);
		t.m_onPercent = args.Get<Action<float>>("onpercent", null);
		t.m_onComplete = args.Get<object>("oncomplete", null);
		s_tweens.Add(t);
		return true;
	}

	void Update()
	{
		if (m_stopped) return;
		if (m_target == null)
		{
			End();
			return;
		}
		float dt = m_realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (m_delay > 0f)
		{
			m_delay -= dt;
			if (m_delay > 0f) return;
			dt = -m_delay;
		}
		if (m_apply == null) m_apply = m_begin();
		m_elapsed += dt;
		float percent = m_duration > 0f ? Mathf.Clamp01(m_elapsed / m_duration) : 1f;
		m_apply(Ease(m_ease, m_reverse ? 1f - percent : percent));
		if (m_onPercent != null) m_onPercent(percent);
		if (percent < 1f) return;
		if (m_loopType != LoopType.none && m_loops != 0)
		{
			if (m_loops > 0) m_loops--;
			m_elapsed = 0f;
			if (m_loopType == LoopType.pingPong) m_reverse = !m_reverse;
			return;
		}
		End();
		if (m_onComplete is Action) ((Action)m_onComplete)();
		else if (m_onComplete is string) m_target.SendMessage((string)m_onComplete, SendMessageOptions.DontRequireReceiver);
	}

	void End()
	{
		m_stopped = true;
		s_tweens.Remove(this);
		Destroy(this);
	}

	void OnDestroy()
	{
		s_tweens.Remove(this);
	}
}
