// Part of the stand-in for the Unity engine: UnityEngine.Input, fed by the host or a test through its Set* members.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static readonly HashSet<string> s_buttons = new HashSet<string>(), s_buttonsDown = new HashSet<string>(), s_buttonsUp = new HashSet<string>();
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>(), s_keysUp = new HashSet<KeyCode>();
		static Touch[] s_touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		/// <summary>
		/// Holds whatever was set until it is set again or ResetState runs, since EndFrame leaves
		/// it alone; Unity's holds only the characters typed in the current frame.
		/// </summary>
		public static string inputString { get; set; } = "";
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool anyKey { get { return s_keys.Count > 0 || s_buttons.Count > 0; } }
		public static bool anyKeyDown { get { return s_keysDown.Count > 0 || s_buttonsDown.Count > 0; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
		public static float GetAxis(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? v : 0f; }
		/// <summary>
		/// No axis smoothing exists here, so this returns exactly what SetAxis stored, the same as
		/// GetAxis; in Unity the two differ for smoothed axes.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static void SetButton(string buttonName, bool pressed) { Press(s_buttons, s_buttonsDown, s_buttonsUp, buttonName, pressed); }
		public static bool GetButton(string buttonName) { return s_buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_buttonsDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return s_buttonsUp.Contains(buttonName); }

		public static void SetKey(KeyCode key, bool pressed) { Press(s_keys, s_keysDown, s_keysUp, key, pressed); }
		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

		static void Press<T>(HashSet<T> held, HashSet<T> down, HashSet<T> up, T key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			else if (!pressed && held.Remove(key)) up.Add(key);
		}

		static KeyCode KeyFromName(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n.StartsWith("[") && n.EndsWith("]") && n.Length == 3 && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
				case "esc": return KeyCode.Escape;
			}
			KeyCode key;
			if (Enum.TryParse(n.Replace(" ", ""), true, out key)) return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		internal static void EndFrame()
		{
			s_buttonsDown.Clear(); s_buttonsUp.Clear(); s_keysDown.Clear(); s_keysUp.Clear();
			for (int i = 0; i < s_touches.Length; i++)
				if (s_touches[i].phase == TouchPhase.Began) s_touches[i].phase = TouchPhase.Stationary;
		}

		internal static void ResetState()
		{
			s_axes.Clear(); s_buttons.Clear(); s_keys.Clear();
			EndFrame();
			s_touches = new Touch[0];
			mousePosition = acceleration = Vector3.zero;
			inputString = "";
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
}
