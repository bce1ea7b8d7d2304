// Part of the stand-in for the Unity engine: Shader, a named placeholder with Unity's global shader values and property IDs.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly List<string> s_propertyNames = new List<string>();
		static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

		public bool isSupported { get { return true; } }

		// The game's shaders are assets that are not here: any name finds a shader of that name.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_shaders.TryGetValue(name, out shader)) s_shaders[name] = shader = new Shader { name = name };
			return shader;
		}

		public static int PropertyToID(string name)
		{
			lock (s_propertyNames)
			{
				int id = s_propertyNames.IndexOf(name);
				if (id < 0) { id = s_propertyNames.Count; s_propertyNames.Add(name); }
				return id;
			}
		}
		internal static string IDToName(int id) { lock (s_propertyNames) return s_propertyNames[id]; }

		public static void SetGlobalFloat(string propertyName, float value) { s_globals[propertyName] = value; }
		public static void SetGlobalVector(string propertyName, Vector4 value) { s_globals[propertyName] = value; }
		public static void SetGlobalTexture(string propertyName, Texture value) { s_globals[propertyName] = value; }
		public static void SetGlobalMatrix(string propertyName, Matrix4x4 value) { s_globals[propertyName] = value; }
	}
}
