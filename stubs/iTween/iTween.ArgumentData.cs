// Stands in for iTween's ArgumentData (this project's fork): the key/value arguments of a tween, settable and reusable.
using System;
using System.Collections;
using System.Collections.Generic;

public partial class iTween
{
	public class ArgumentData : IEnumerable<KeyValuePair<string, object>>
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public ArgumentData()
		{
		}

		public ArgumentData(params object[] keysAndValues)
		{
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				Set((string)keysAndValues[i], keysAndValues[i + 1]);
			}
		}

		public void Set(string key, object value)
		{
			m_values[key] = value;
		}

		public void Add(string key, object value)
		{
			Set(key, value);
		}

		internal T Get<T>(string key, T fallback)
		{
			object value;
			if (!m_values.TryGetValue(key, out value) || value == null) return fallback;
			if (value is T) return (T)value;
			return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return m_values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_values.GetEnumerator(); }
	}
}
