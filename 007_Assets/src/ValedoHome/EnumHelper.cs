/*
 * Builds a table from each enum value's number to its name once, at construction, so later lookups
 * need no further Enum reflection.
 */
using System;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// Cached names of an enum's values.
	/// </summary>
	public class EnumHelper<TEnum> where TEnum : struct
	{
		private Dictionary<int, string> m_names = new Dictionary<int, string>();

		public EnumHelper()
		{
			foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
			{
				m_names[Convert.ToInt32(value)] = value.ToString();
			}
		}

		public string ToString(int value)
		{
			string name;
			// A number with no named value falls back to its digits, e.g. 7 gives "7".
			return m_names.TryGetValue(value, out name) ? name : value.ToString();
		}

		public bool IsDefined(string name)
		{
			// Scans all stored names with a case-sensitive match.
			return m_names.ContainsValue(name);
		}
	}
}
