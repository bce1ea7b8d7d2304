using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Game-wide state: pause, scene loading with a screen fade, the startup flow position, messages to every
	/// behaviour and the command strings (%id%) replaced in texts.
	/// </summary>
	public static class Global
	{
		public enum StartupFlowPosition
		{
			ChooseProfile,
			CreateProfile,
			EditProfile,
			ManageProfiles,
		}

		public delegate void PauseChangeCallback(bool paused);
		public delegate void SceneUnloadCallback();
		public delegate void CommandStringReplacement(string id, ref string replacement);

		public static PauseChangeCallback m_onPauseChangeCallbacks;
		public static SceneUnloadCallback m_onSceneUnloadCallbacks;
		public static event CommandStringReplacement OnCommandStringReplace;

		public static StartupFlowPosition ms_startupFlowPosition = StartupFlowPosition.ChooseProfile;
		public static bool ms_gameLoaded = false;
		public static bool ms_enteredFrontend = false;
		public static bool ms_displayedEnvironmentPreparation = false;
		public static bool ms_allowDebugFeatures = false;
		public static bool ms_allowUnlimitedProfiles = false;
		public static int ms_limitedProfileCount = 4;
		public static bool ms_doingPlayList = false;
		public static bool ms_showResultsScreen = false;
		public static bool ms_showPersonalPlannerResultsScreen = false;
		public static bool m_playingFromPersonalPlanner = false;
		// Stretch types (StretchManager.StretchType values) last reminded of
		public static List<int> ms_lastValidStretchRemindTypes = new List<int>();

		private static bool ms_paused = false;
		private static int ms_beginSceneBlockers = 0;
		private static SceneDriver ms_sceneDriver;

		// Hidden object that waits out the hold and the begin-scene blockers, tells the scene it begins and fades it in
		private class SceneDriver : MonoBehaviour
		{
			public IEnumerator FadeIn(float holdSeconds, float fadeInSeconds)
			{
				float holdEnd = Time.realtimeSinceStartup + holdSeconds;
				while (Time.realtimeSinceStartup < holdEnd || ms_beginSceneBlockers > 0)
				{
					yield return null;
				}
				Global.BroadcastMessage("OnBeginScene");
				ScreenFade.StartFade(0f, 0f, fadeInSeconds, null);
			}
		}

		#region Pause
		public static bool IsPaused()
		{
			return ms_paused;
		}

		/// <summary>
		/// Pauses or unpauses the game; a full pause also stops (and a full unpause restarts) the simulation time.
		/// </summary>
		public static void Pause(bool pause, bool full)
		{
			if (full)
			{
				Time.timeScale = pause ? 0f : 1f;
			}
			if (ms_paused == pause)
			{
				return;
			}
			ms_paused = pause;
			if (m_onPauseChangeCallbacks != null)
			{
				m_onPauseChangeCallbacks(pause);
			}
		}
		#endregion

		#region Scenes
		/// <summary>
		/// Fades the screen out, loads the scene, holds, then fades in once nothing blocks the scene's beginning.
		/// </summary>
		public static void LoadLevel(string levelName, float fadeOutSeconds, float holdSeconds, float fadeInSeconds)
		{
			ScreenFade.StartFade(1f, 0f, fadeOutSeconds, (alpha, aborted) =>
			{
				if (aborted)
				{
					return;
				}
				if (m_onSceneUnloadCallbacks != null)
				{
					m_onSceneUnloadCallbacks();
				}
				DebugHelpers.Log("Loading level {0}", levelName);
				Application.LoadLevel(levelName);

				if (ms_sceneDriver == null)
				{
					GameObject driverObject = new GameObject("Global");
					UnityEngine.Object.DontDestroyOnLoad(driverObject);
					ms_sceneDriver = driverObject.AddComponent<SceneDriver>();
				}
				ms_sceneDriver.StopAllCoroutines();
				ms_sceneDriver.StartCoroutine(ms_sceneDriver.FadeIn(holdSeconds, fadeInSeconds));
			});
		}

		/// <summary>
		/// Tells everything to drop what it is doing and goes back to the title screen.
		/// </summary>
		public static void KickToTitleScreen()
		{
			BroadcastMessage("OnKickToTitleScreen");
			Pause(false, true);
			LoadLevel("PressStart", 0.5f, 0.1f, 0.5f);
		}

		public static void AddBeginSceneBlocker()
		{
			ms_beginSceneBlockers++;
		}

		public static void RemoveBeginSceneBlocker()
		{
			ms_beginSceneBlockers = Mathf.Max(ms_beginSceneBlockers - 1, 0);
		}
		#endregion

		#region Messages
		/// <summary>
		/// Calls the method of that name, whatever its access, on every behaviour of every active object, with these arguments.
		/// </summary>
		public static void BroadcastMessage(string methodName, params object[] args)
		{
			if (args == null)
			{
				args = new object[0];
			}
			foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (behaviour == null)
				{
					continue;
				}
				MethodInfo method = FindMethod(behaviour.GetType(), methodName, args);
				if (method != null)
				{
					try
					{
						method.Invoke(behaviour, args);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
				}
			}
		}

		private static MethodInfo FindMethod(Type type, string methodName, object[] args)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == methodName && ArgumentsMatch(method.GetParameters(), args))
					{
						return method;
					}
				}
			}
			return null;
		}

		private static bool ArgumentsMatch(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
			{
				return false;
			}
			for (int i = 0; i < args.Length; i++)
			{
				Type parameterType = parameters[i].ParameterType;
				if (args[i] == null ? parameterType.IsValueType : !parameterType.IsInstanceOfType(args[i]))
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region Command strings
		/// <summary>
		/// Replaces each %id% in the text with what the OnCommandStringReplace listeners give for that id.
		/// </summary>
		public static string ReplaceCommandStrings(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			int position = 0;
			while (position < text.Length)
			{
				int start = text.IndexOf('%', position);
				int end = start < 0 ? -1 : text.IndexOf('%', start + 1);
				if (end < 0)
				{
					result.Append(text, position, text.Length - position);
					break;
				}
				string id = text.Substring(start + 1, end - start - 1);
				string replacement = null;
				if (OnCommandStringReplace != null && id.Length > 0)
				{
					OnCommandStringReplace(id, ref replacement);
				}
				result.Append(text, position, start - position);
				result.Append(replacement ?? text.Substring(start, end - start + 1));
				position = end + 1;
			}
			return result.ToString();
		}
		#endregion
	}
}
