// Part of the stand-in for the Unity engine: Material, a data holder for shader properties that draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			m_values["_Color"] = Color.white;
			m_values["_MainTex"] = null;
		}
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			m_values = new Dictionary<string, object>(source.m_values);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>
		/// True here only for keys set so far, and a new material starts with just _Color and
		/// _MainTex, whereas Unity answers from the shader's property list.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_values.ContainsKey(propertyName); }
		T Get<T>(string key, T fallback) { object v; return m_values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public void SetColor(string propertyName, Color value) { m_values[propertyName] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
		public Color GetColor(string propertyName) { return Get(propertyName, default(Color)); }
		public void SetFloat(string propertyName, float value) { m_values[propertyName] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetVector(string propertyName, Vector4 value) { m_values[propertyName] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
		public void SetTexture(string propertyName, Texture value) { m_values[propertyName] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST_Offset", Vector2.zero); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_values[propertyName + "_ST_Offset"] = offset; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST_Scale", Vector2.one); }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_values[propertyName + "_ST_Scale"] = scale; }
	}
}
