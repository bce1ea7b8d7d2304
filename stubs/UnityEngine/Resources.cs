// Part of the stand-in for the Unity engine: UnityEngine.Resources, reading the game's Resources folder, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static string rootPath { get; set; } = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Find(path);
			return file == null ? null : LoadFile(file, systemTypeInstance);
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Array.ConvertAll(Object.FindObjects(typeof(T), true), o => (T)o); }

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new List<Object>();
			string dir = Path.Combine(rootPath, path);
			string single = Find(path);
			if (single != null) found.Add(LoadFile(single, systemTypeInstance));
			if (Directory.Exists(dir))
				foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					var asset = LoadFile(file, systemTypeInstance);
					if (asset != null) found.Add(asset);
				}
			found.RemoveAll(o => o == null);
			return found.ToArray();
		}

		public static Object LoadAssetAtPath(string assetPath, Type type) { return null; }

		/// <summary>
		/// Unlike Unity's gradual unload, this only empties the load cache, so the next Load reads
		/// the file anew, and the operation is done at once.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			s_loaded.Clear();
			return new AsyncOperation { isDone = true };
		}
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var pair in new List<KeyValuePair<string, Object>>(s_loaded)) if (pair.Value == assetToUnload) s_loaded.Remove(pair.Key);
		}

		static string Find(string path)
		{
			string full = Path.Combine(rootPath, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (var file in Directory.GetFiles(dir, name + ".*"))
				if (Path.GetFileNameWithoutExtension(file) == name && Array.IndexOf(s_textExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0) return file;
			return null;
		}

		static Object LoadFile(string file, Type type)
		{
			// Only files with these extensions load, each only as a TextAsset; other assets, or a
			// type TextAsset can't be assigned to, give null, unlike Unity.
			if (Array.IndexOf(s_textExtensions, Path.GetExtension(file).ToLowerInvariant()) < 0 || !type.IsAssignableFrom(typeof(TextAsset))) return null;
			Object asset;
			if (!s_loaded.TryGetValue(file, out asset) || !asset)
			{
				asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
				s_loaded[file] = asset;
			}
			return asset;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }

		public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
		public string text
		{
			get
			{
				int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}
}
