// Part of the stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal bool m_destroyed;
		internal bool m_destroyPending;
		internal bool m_dontDestroy;
		readonly int m_id = ++s_nextId;
		string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return m_id; }

		public static bool operator ==(Object a, Object b)
		{
			// Unlike Unity, which compares two distinct destroyed objects by instance ID and finds
			// them unequal, this counts any two destroyed objects as equal, because both count as
			// null here.
			bool aNull = (object)a == null || a.m_destroyed, bNull = (object)b == null || b.m_destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return (object)o != null && !o.m_destroyed; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && m_destroyed; }
		public override int GetHashCode() { return m_id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!obj || obj.m_destroyPending) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			obj.m_destroyPending = t <= 0f;
			EngineHost.QueueDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here, whereas Unity refuses to destroy an
		/// asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj) EngineHost.DestroyNow(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
			else if ((object)target != null) target.m_dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return FindObjects(type, false); }
		internal static Object[] FindObjects(Type type, bool includeInactive)
		{
			var found = new List<Object>();
			foreach (var go in EngineHost.s_gameObjects.ToArray())
			{
				if (go.m_destroyed || !(includeInactive || go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }

		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, t => { t.position = position; t.rotation = rotation; });
		}
		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Clone(original, t => t.SetParent(parent, instantiateInWorldSpace));
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

		static Object Clone(Object original, Action<Transform> place)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (go == null)
			{
				// An object that is neither a GameObject nor a component gets a shallow member
				// copy, so reference fields such as arrays stay shared with the original, unlike
				// Unity, which makes an independent copy.
				var copy = (Object)original.MemberwiseClone();
				copy.ResetCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			var clone = CopyHierarchy(go.transform, null, map).gameObject;
			clone.name = go.name + "(Clone)";
			foreach (var pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			if (place != null) place(clone.transform);
			else clone.transform.SetLocalTRS(go.transform.position, go.transform.rotation, go.transform.localScale);
			EngineHost.Activate(clone.transform, true);
			return (Object)map[original];
		}

		void ResetCopy() { typeof(Object).GetField("m_id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, ++s_nextId); m_destroyed = m_destroyPending = m_dontDestroy = false; }

		static Transform CopyHierarchy(Transform src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.gameObject.name);
			go.tag = src.gameObject.tag;
			go.layer = src.gameObject.layer;
			go.m_activeSelf = src.gameObject.m_activeSelf;
			go.hideFlags = src.gameObject.hideFlags;
			var t = go.transform;
			t.SetLocalTRS(src.localPosition, src.localRotation, src.localScale);
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			map[src.gameObject] = go;
			map[src] = t;
			foreach (var c in src.gameObject.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_gameObject = go;
				if (c is Behaviour) ((Behaviour)nc).m_enabled = ((Behaviour)c).m_enabled;
				go.m_components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in src.m_children.ToArray()) CopyHierarchy(child, t, map);
			return t;
		}

		static readonly Type[] s_coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (var type = src.GetType(); type != null && Array.IndexOf(s_coreTypes, type) < 0 && type != typeof(object); type = type.BaseType)
			{
				bool engineType = type.Assembly == typeof(Object).Assembly;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engineType && !IsSerialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, !engineType));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static object CopyValue(object value, Dictionary<object, object> map, bool deep)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			if (!deep) return value;
			var type = value.GetType();
			if (value is Array)
			{
				var src = (Array)value;
				var arr = (Array)src.Clone();
				for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(src.GetValue(i), map, true), i);
				return arr;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(CopyValue(item, map, true));
				return list;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly && !type.Assembly.GetName().Name.StartsWith("System") && type.Assembly != typeof(object).Assembly)
			{
				// Unity gives each field its own copy of a plain serializable class and fills a
				// null field with a new instance, while here instances that were shared stay
				// shared through the map and null stays null.
				if (map.ContainsKey(value)) return map[value];
				object copy = type.IsValueType ? System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(value) : Activator.CreateInstance(type, true);
				if (!type.IsValueType) map[value] = copy;
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, true));
				return copy;
			}
			// A value of a type Unity does not serialize, such as a dictionary in a public field,
			// keeps the original's reference here, whereas Unity leaves such a field with the
			// value the new instance was built with.
			return value;
		}
	}

	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
