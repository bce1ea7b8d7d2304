// Part of the stand-in for the Unity engine: Animator, a data holder for parameters, layer weights and the current state; it runs no state machine.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, BasedOnRenderers = 1, CullUpdateTransforms = 1, CullCompletely = 2 }

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		readonly string m_fullPath;
		internal AnimatorStateInfo(string fullPath, float normalizedTime, float length)
		{
			m_fullPath = fullPath;
			this.normalizedTime = normalizedTime;
			this.length = length;
		}
		public float normalizedTime { get; }
		public float length { get; }
		// A name matches the state's full path ("Layer.State") or its short name.
		public bool IsName(string name)
		{
			return m_fullPath != null && (name == m_fullPath || name == m_fullPath.Substring(m_fullPath.LastIndexOf('.') + 1));
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
		string m_state;
		float m_stateTime, m_stateLength = 1f, m_lastSync;

		public AnimatorCullingMode cullingMode { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get { Sync(); return m_speed; } set { Sync(); m_speed = value; } }
		float m_speed = 1f;

		public void SetFloat(string name, float value) { m_floats[name] = value; }
		// Damped like Unity: the value moves towards the target with time constant dampTime.
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			m_floats[name] = dampTime > 0f ? current + (value - current) * (1f - Mathf.Exp(-deltaTime / dampTime)) : value;
		}
		public float GetFloat(string name) { float v; return m_floats.TryGetValue(name, out v) ? v : 0f; }
		public void SetBool(string name, bool value) { m_bools[name] = value; }
		public bool GetBool(string name) { bool v; return m_bools.TryGetValue(name, out v) && v; }
		// With no state machine here, a trigger stays set until it is reset.
		public void SetTrigger(string name) { m_bools[name] = true; }
		public void ResetTrigger(string name) { m_bools[name] = false; }
		public void SetLayerWeight(int layerIndex, float weight) { m_layerWeights[layerIndex] = weight; }
		public float GetLayerWeight(int layerIndex) { float w; return m_layerWeights.TryGetValue(layerIndex, out w) ? w : layerIndex == 0 ? 1f : 0f; }

		// Enters a state by name ("Layer.State"); its length is that of the controller's clip of the same short name, else 1 s as for an empty state.
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			Sync();
			m_state = stateName;
			string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
			AnimationClip clip = runtimeAnimatorController != null ? System.Array.Find(runtimeAnimatorController.animationClips, c => c != null && c.name == shortName) : null;
			m_stateLength = clip != null && clip.length > 0f ? clip.length : 1f;
			m_stateTime = normalizedTime * m_stateLength;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			return new AnimatorStateInfo(m_state, m_stateTime / m_stateLength, m_stateLength);
		}

		void Sync()
		{
			float now = Time.time, dt = now - m_lastSync;
			m_lastSync = now;
			if (enabled && dt > 0f && m_state != null) m_stateTime += dt * m_speed;
		}
	}
}
