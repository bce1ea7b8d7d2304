// Part of the stand-in for the Unity engine: the host-side frame stepper that runs what the Unity player loop runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal sealed class InvokeEntry { internal MonoBehaviour m_owner; internal string m_method; internal float m_time, m_rate; }
		enum Phase { Update, Fixed, EndOfFrame }

		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly List<string> s_sceneOrder = new List<string>();
		static readonly Dictionary<string, MethodInfo[]> s_methods = new Dictionary<string, MethodInfo[]>();
		static readonly Dictionary<Type, MethodInfo> s_renderImageMethods = new Dictionary<Type, MethodInfo>();
		static readonly List<KeyValuePair<string, AsyncOperation>> s_pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static float s_fixedAccumulator;

		public static bool InFrame { get; private set; }
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action loader)
		{
			if (!s_scenes.ContainsKey(name)) s_sceneOrder.Add(name);
			s_scenes[name] = loader;
		}

		public static void Run(int frames, float secondsPerFrame)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Step(secondsPerFrame);
		}

		public static void Step(float seconds)
		{
			InFrame = true;
			try
			{
				Time.Advance(seconds);
				ProcessLoads();
				RunStarts();
				s_fixedAccumulator += Time.deltaTime;
				float frameTime = Time.time, frameDelta = Time.deltaTime;
				// At most 50 fixed steps run in one frame, and whatever stays in the accumulator
				// carries over to later frames. Unity limits this catch-up through
				// Time.maximumDeltaTime instead.
				for (int n = 0; Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime && n < 50; n++)
				{
					s_fixedAccumulator -= Time.fixedDeltaTime;
					Time.fixedTime += Time.fixedDeltaTime;
					Time.time = Time.fixedTime;
					Time.deltaTime = Time.fixedDeltaTime;
					// No physics is simulated between FixedUpdate and the fixed-step coroutines,
					// so no trigger or collision messages are ever sent. In Unity they are sent
					// after each fixed step.
					CallAll("FixedUpdate");
					Resume(Phase.Fixed);
				}
				Time.time = frameTime;
				Time.deltaTime = frameDelta;
				CallAll("Update");
				RunInvokes();
				Resume(Phase.Update);
				ProcessDestroys();
				RunStarts();
				CallAll("LateUpdate");
				// OnGUI, which Unity calls after the cameras render, is never called here. Neither
				// are the gizmo callbacks.
				Render();
				Resume(Phase.EndOfFrame);
				ProcessDestroys();
			}
			finally
			{
				Input.EndFrame();
				InFrame = false;
				PlayerPrefs.SaveIfDirty();
			}
			if (Application.s_quitPending) ApplicationQuit();
		}

		public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
		public static void ApplicationFocus(bool focused) { Broadcast("OnApplicationFocus", focused); }
		public static void ApplicationQuit()
		{
			Application.s_quitPending = false;
			if (QuitRequested) return;
			// Only OnApplicationQuit is sent, and every object stays alive. Unity goes on to
			// disable and destroy the objects, calling OnDisable and OnDestroy on them.
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.SaveIfDirty();
			QuitRequested = true;
		}

		public static void Reset()
		{
			// Objects made while tearing down (an OnDestroy reaching a singleton) are torn down too.
			for (int pass = 0; pass < 4 && s_gameObjects.Exists(go => !go.m_destroyed); pass++)
				foreach (var go in s_gameObjects.ToArray()) if (!go.m_destroyed && go.transform.m_parent == null) DestroyNow(go);
			s_gameObjects.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			s_scenes.Clear();
			s_sceneOrder.Clear();
			s_pendingLoads.Clear();
			s_fixedAccumulator = 0f;
			QuitRequested = false;
			Application.ResetState();
			Time.Reset();
			Input.ResetState();
			PlayerPrefs.ResetCache();
			Resources.UnloadUnusedAssets();
		}

		internal static int SceneIndex(string name) { return s_sceneOrder.IndexOf(name); }
		internal static string SceneName(int index) { return index >= 0 && index < s_sceneOrder.Count ? s_sceneOrder[index] : null; }

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			var op = new AsyncOperation();
			s_pendingLoads.Add(new KeyValuePair<string, AsyncOperation>((additive ? "+" : "-") + name, op));
			return op;
		}

		static void ProcessLoads()
		{
			while (s_pendingLoads.Count > 0)
			{
				var load = s_pendingLoads[0];
				s_pendingLoads.RemoveAt(0);
				string name = load.Key.Substring(1);
				if (load.Key[0] == '-')
					foreach (var go in s_gameObjects.ToArray())
						if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroy) DestroyNow(go);
				int index = SceneIndex(name);
				Application.SetLoadedLevel(index, name);
				Time.LevelLoadTime = Time.time;
				Action loader;
				if (s_scenes.TryGetValue(name, out loader)) loader();
				else Debug.Log("Loading scene '" + name + "': no loader registered, the scene is empty.");
				load.Value.isDone = true;
				Broadcast("OnLevelWasLoaded", index);
			}
		}

		internal static void QueueDestroy(Object obj, float when)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
		}

		static void ProcessDestroys()
		{
			for (int i = 0; i < s_destroyQueue.Count; i++)
			{
				var entry = s_destroyQueue[i];
				if (entry.Key.m_destroyed) { s_destroyQueue.RemoveAt(i--); continue; }
				if (entry.Value > Time.time && !entry.Key.m_destroyPending) continue;
				s_destroyQueue.RemoveAt(i--);
				DestroyNow(entry.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			var go = obj as GameObject;
			var comp = obj as Component;
			if (go != null)
			{
				var all = go.GetComponentsInChildren<Transform>(true);
				if (go.activeInHierarchy) Activate(go.transform, false);
				foreach (var t in all)
					foreach (var c in t.gameObject.m_components.ToArray()) DestroyComponent(c);
				foreach (var t in all) { t.gameObject.m_destroyed = true; s_gameObjects.Remove(t.gameObject); }
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
			}
			else if (comp != null)
			{
				var mb = comp as MonoBehaviour;
				if (mb != null && mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
				DestroyComponent(comp);
				comp.gameObject.m_components.Remove(comp);
			}
			else obj.m_destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_destroyed) return;
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				StopCoroutines(mb, co => true);
				s_invokes.RemoveAll(i => i.m_owner == mb);
				if (mb.m_awoken) Call(mb, "OnDestroy");
			}
			c.m_destroyed = true;
		}

		internal static void Awaken(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || mb.m_awoken || mb.m_destroyed) return;
			mb.m_awoken = true;
			Call(mb, "Awake");
			if (mb.m_enabled && !mb.m_destroyed && !mb.m_onEnableCalled && mb.gameObject.activeInHierarchy) { mb.m_onEnableCalled = true; Call(mb, "OnEnable"); }
		}

		internal static void Activate(Transform root, bool active)
		{
			if (active && !root.gameObject.activeInHierarchy) return;
			var behaviours = new List<MonoBehaviour>();
			Gather(root, behaviours);
			foreach (var mb in behaviours)
			{
				if (mb.m_destroyed) continue;
				if (active)
				{
					if (!mb.gameObject.activeInHierarchy) continue;
					if (!mb.m_awoken) Awaken(mb);
					else if (mb.m_enabled && !mb.m_onEnableCalled) { mb.m_onEnableCalled = true; Call(mb, "OnEnable"); }
				}
				else
				{
					StopCoroutines(mb, co => true);
					if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
				}
			}
		}

		static void Gather(Transform t, List<MonoBehaviour> into)
		{
			foreach (var c in t.gameObject.m_components) if (c is MonoBehaviour) into.Add((MonoBehaviour)c);
			foreach (var child in t.m_children) if (child.gameObject.m_activeSelf) Gather(child, into);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			var mb = b as MonoBehaviour;
			if (mb == null || mb.m_destroyed) return;
			if (!enabled) { if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); } }
			else if (!mb.m_awoken) Awaken(mb);
			else if (!mb.m_onEnableCalled) { mb.m_onEnableCalled = true; Call(mb, "OnEnable"); }
		}

		static List<MonoBehaviour> Live(bool enabledOnly)
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in s_gameObjects.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.m_components)
				{
					var mb = c as MonoBehaviour;
					if (mb != null && mb.m_awoken && !mb.m_destroyed && (!enabledOnly || mb.m_enabled)) list.Add(mb);
				}
			}
			return list;
		}

		static void RunStarts()
		{
			foreach (var mb in Live(true))
			{
				if (mb.m_started || mb.m_destroyed || !mb.m_enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.m_started = true;
				Call(mb, "Start");
			}
		}

		static void CallAll(string method)
		{
			foreach (var mb in Live(true))
				if (mb.m_started && !mb.m_destroyed && mb.m_enabled && mb.gameObject.activeInHierarchy) Call(mb, method);
		}

		// Each active camera "renders" (nothing is drawn) with the callbacks of a real render: OnPreCull on its behaviours,
		// OnWillRenderObject on those of each enabled renderer in its culling mask (Camera.current set), OnRenderImage along
		// its image effects (temporary textures, the last into its target), then OnPostRender.
		static void Render()
		{
			// OnPreRender, OnRenderObject and OnBecameVisible/OnBecameInvisible are never called
			// here. OnWillRenderObject reaches every enabled renderer in the culling mask, whether
			// or not it lies in view, while Unity calls it only for objects the camera sees.
			foreach (Camera camera in Camera.allCameras)
			{
				CallRendering(camera.gameObject, "OnPreCull");
				Camera.current = camera;
				foreach (var go in s_gameObjects.ToArray())
					if (go.activeInHierarchy && (camera.cullingMask & (1 << go.layer)) != 0 && go.m_components.Exists(c => c is Renderer && ((Renderer)c).enabled)) CallRendering(go, "OnWillRenderObject");
				var effects = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
				foreach (var c in camera.gameObject.m_components.ToArray())
				{
					var mb = c as MonoBehaviour;
					if (mb == null || !mb.m_started || !mb.m_enabled || mb.m_destroyed) continue;
					var m = RenderImageMethod(c.GetType());
					if (m != null) effects.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
				}
				RenderTexture source = RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight, 24, RenderTextureFormat.Default);
				for (int i = 0; i < effects.Count; i++)
				{
					RenderTexture dest = i == effects.Count - 1 ? camera.targetTexture : RenderTexture.GetTemporary(source.width, source.height, 24, RenderTextureFormat.Default);
					try { effects[i].Value.Invoke(effects[i].Key, new object[] { source, dest }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
					RenderTexture.ReleaseTemporary(source);
					source = dest;
				}
				if (source != camera.targetTexture) RenderTexture.ReleaseTemporary(source);
				Camera.current = null;
				// Here OnPostRender comes after the image effects. In Unity OnPostRender runs
				// before OnRenderImage.
				CallRendering(camera.gameObject, "OnPostRender");
			}
		}

		// OnRenderImage(source, destination) of the type, looked up once (Methods takes one argument at most).
		static MethodInfo RenderImageMethod(Type type)
		{
			MethodInfo found;
			if (s_renderImageMethods.TryGetValue(type, out found)) return found;
			for (var t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
			return s_renderImageMethods[type] = found;
		}

		static void CallRendering(GameObject go, string method)
		{
			foreach (var c in go.m_components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && mb.m_started && mb.m_enabled && !mb.m_destroyed && go.activeInHierarchy) Call(mb, method);
			}
		}

		static void Broadcast(string method, object arg)
		{
			foreach (var mb in Live(false))
				if (!mb.m_destroyed) Invoke(mb, method, arg, false);
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] found;
			string key = type.FullName + ":" + name;
			if (s_methods.TryGetValue(key, out found)) return found;
			var list = new List<MethodInfo>();
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
			return s_methods[key] = list.ToArray();
		}

		static object Call(MonoBehaviour mb, string method) { return Invoke(mb, method, null, false); }

		internal static bool HasMethod(MonoBehaviour mb, string method) { return Methods(mb.GetType(), method).Length > 0; }

		internal static object Invoke(MonoBehaviour mb, string method, object arg, bool returnRoutine)
		{
			var methods = Methods(mb.GetType(), method);
			if (methods.Length == 0) return null;
			MethodInfo chosen = null;
			foreach (var m in methods)
			{
				int n = m.GetParameters().Length;
				if (arg == null ? n == 0 : n == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) { chosen = m; break; }
				if (arg == null || n == 0) chosen = chosen ?? m;
			}
			if (chosen == null) { Debug.LogError("Failed to call function " + method + " of class " + mb.GetType().Name + ": no overload takes " + arg.GetType().Name); return null; }
			var pars = chosen.GetParameters();
			object[] args = pars.Length == 0 ? null : new[] { arg ?? (pars[0].ParameterType.IsValueType ? Activator.CreateInstance(pars[0].ParameterType) : null) };
			object result;
			try { result = chosen.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			var routine = result as IEnumerator;
			if (routine != null && !returnRoutine) { StartCoroutine(mb, routine, method); return null; }
			return result;
		}

		internal static bool Send(GameObject go, string method, object value)
		{
			bool received = false;
			foreach (var c in go.m_components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed || !HasMethod(mb, method)) continue;
				received = true;
				Invoke(mb, method, value, false);
			}
			return received;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_owner = mb, m_routine = routine, m_method = method };
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (!co.m_done)
			{
				bool more;
				try { more = co.m_routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (co.m_done) return;
				if (!more) { Finish(co); return; }
				object y = co.m_routine.Current;
				co.m_wait = y;
				co.m_frame = Time.frameCount;
				if (y is WaitForSeconds) co.m_resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
				var child = y as Coroutine;
				if (y is IEnumerator && !(y is WWW))
				{
					child = new Coroutine { m_owner = co.m_owner, m_routine = (IEnumerator)y };
					co.m_child = child;
					s_coroutines.Add(child);
					Advance(child);
				}
				if (child == null) return;
				co.m_wait = child;
				if (!child.m_done) { child.m_waiter = co; return; }
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
			var waiter = co.m_waiter;
			if (waiter != null && !waiter.m_done && waiter.m_wait == co && waiter.m_owner && waiter.m_owner.gameObject.activeInHierarchy) Advance(waiter);
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.m_wait;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (phase != Phase.Update) return false;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (Time.frameCount <= co.m_frame) return false;
			return !(w is WaitForSeconds) || Time.time >= co.m_resumeTime;
		}

		static void Resume(Phase phase)
		{
			foreach (var co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy) { Stop(co); continue; }
				if (Ready(co, phase)) Advance(co);
			}
		}

		static void Stop(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
			if (co.m_child != null && !co.m_child.m_done) Stop(co.m_child);
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (var co in s_coroutines.ToArray()) if (co.m_owner == (object)mb && !co.m_done && match(co)) Stop(co);
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float rate)
		{
			if (!HasMethod(mb, method)) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called."); return; }
			s_invokes.Add(new InvokeEntry { m_owner = mb, m_method = method, m_time = Time.time + delay, m_rate = rate });
		}

		static void RunInvokes()
		{
			foreach (var entry in s_invokes.ToArray())
			{
				for (int n = 0; n < 100 && entry.m_time <= Time.time && s_invokes.Contains(entry); n++)
				{
					if (!entry.m_owner) { s_invokes.Remove(entry); break; }
					if (entry.m_rate > 0f) entry.m_time += entry.m_rate;
					else s_invokes.Remove(entry);
					Invoke(entry.m_owner, entry.m_method, null, false);
				}
			}
		}
	}
}
