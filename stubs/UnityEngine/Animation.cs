// Part of the stand-in for the Unity engine: legacy Animation, AnimationState and AnimationClip; states keep their time, speed and play state, nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public class AnimationClip : Object
	{
		// The clips are assets that are not here: whoever builds the scene gives the length.
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		float m_time, m_lastSync, m_speed = 1f;
		bool m_enabled;
		readonly Animation m_owner;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_owner = owner;
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float length { get { return clip.length; } }
		public float speed { get { Sync(); return m_speed; } set { Sync(); m_speed = value; } }
		public bool enabled { get { Sync(); return m_enabled; } set { Sync(); m_enabled = value; } }
		public float time { get { Sync(); return m_time; } set { Sync(); m_time = value; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		// Time runs on from the last look at the state, at its speed, while it is enabled on an enabled Animation.
		void Sync()
		{
			float now = Time.time, dt = now - m_lastSync;
			m_lastSync = now;
			if (!m_enabled || dt <= 0f || !m_owner.enabled) return;
			m_time += dt * m_speed;
			bool once = clip.wrapMode == WrapMode.Once || clip.wrapMode == WrapMode.Default;
			if (once && (m_time >= length || m_time < 0f)) { m_enabled = false; m_time = 0f; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();


		public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }
		public int GetClipCount() { return m_states.Count; }
		public void AddClip(AnimationClip clip, string newName)
		{
			m_states.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState(this, clip, newName));
		}

		public bool isPlaying { get { return m_states.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			foreach (AnimationState s in m_states)
			{
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) Stop(s);
			}
			if (!state.enabled) state.time = 0f;
			state.enabled = true;
			return true;
		}

		public void Stop() { foreach (AnimationState s in m_states) Stop(s); }
		static void Stop(AnimationState s) { s.enabled = false; s.time = 0f; }
	}
}
