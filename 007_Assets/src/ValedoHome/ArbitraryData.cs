/*
 * Keeps named values of mixed types in one Hashtable and reads them back typed, with a
 * caller-given default as the fallback.
 */
using UnityEngine;
using System.Collections;

namespace ValedoHome
{
	[SerializeAll]
	public class ArbitraryData
	{
		public void SetValue(string name, int val)    { SetValue<int>(name, val); }
		public void SetValue(string name, float val)  { SetValue<float>(name, val); }
		public void SetValue(string name, string val) { SetValue<string>(name, val); }

		public int GetValue(string name, int defaultValue)      { return GetValue<int>(name, defaultValue); }
		public float GetValue(string name, float defaultValue)  { return GetValue<float>(name, defaultValue); }
		public string GetValue(string name, string defaultValue)  { return GetValue<string>(name, defaultValue); }

		public T SetValue<T>(string name, T val) 
		{
			m_arbitraryData[name] = val;
			return val;
		}

		public T GetValue<T>( string name, T defaultVal )
		{
			object obj = m_arbitraryData[name];
			// A missing name gives null from the Hashtable, and a value of another type fails the
			// is test: an int stored under a name and read back as float returns the default.
			if( obj != null && obj is T )
			{
				return (T)obj;
			}
			else
			{
				return defaultVal;
			}
		}

		private Hashtable m_arbitraryData = new Hashtable();

	}
}
