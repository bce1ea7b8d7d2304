/*
 * Resolves keys to text in the current language from a tab-separated table that is loaded on first
 * lookup. The text then passes through Global's command-string replacement and, when arguments are
 * given, string.Format with the language's culture. Setting CurrentLanguage broadcasts OnLocalize
 * so that receivers can refresh. The header row maps language names to columns, and each later row
 * is stored whole under its first cell, so its indices line up with the header's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Looks texts up by key in the localisation table (Resources/Localization: a header line "KEY", then one
	/// column per language, tab separated). An unknown key comes back as the key.
	/// </summary>
	public static class Localization
	{
		private const string TABLE_RESOURCE = "Localization";

		private static ValedoLanguage ms_currentLanguage = ValedoLanguage.English;
		private static Dictionary<string, string[]> ms_table;
		/// <summary>
		/// Indexed by language enum value; 0 means the header had no column for that language,
		/// which Localize treats as missing.
		/// </summary>
		private static int[] ms_languageColumns;

		public static ValedoLanguage CurrentLanguage
		{
			get { return ms_currentLanguage; }
			set
			{
				// Only a real change broadcasts, so assigning the current language again does
				// nothing.
				if (ms_currentLanguage != value)
				{
					ms_currentLanguage = value;
					Global.BroadcastMessage("OnLocalize", value);
				}
			}
		}

		public static CultureInfo CurrentCulture
		{
			get
			{
				switch (ms_currentLanguage)
				{
					case ValedoLanguage.German: return CultureInfo.GetCultureInfo("de-CH");
					case ValedoLanguage.French: return CultureInfo.GetCultureInfo("fr-CH");
					case ValedoLanguage.Italian: return CultureInfo.GetCultureInfo("it-CH");
					case ValedoLanguage.Spanish: return CultureInfo.GetCultureInfo("es-ES");
					case ValedoLanguage.Dutch: return CultureInfo.GetCultureInfo("nl-NL");
					default: return CultureInfo.GetCultureInfo("en-GB");
				}
			}
		}

		public static string Localize(string key, params object[] args)
		{
			string text = key;
			string[] entry;
			if (key != null && Table.TryGetValue(key, out entry))
			{
				int column = ms_languageColumns[(int)ms_currentLanguage];
				// Falls back to column 1 when the language has no column or its cell is empty.
				// Every stored row has a column 1, because Load skips rows with fewer than two
				// cells.
				text = column > 0 && column < entry.Length && entry[column].Length > 0 ? entry[column] : entry[1];
			}
			text = Global.ReplaceCommandStrings(text);
			// Without arguments, formatting is skipped, so braces in plain text stay as written.
			return (args == null || args.Length == 0 || text == null) ? text : string.Format(CurrentCulture, text, args);
		}

		/// <summary>
		/// Localizes outside play mode as well (the table is loaded on first use either way).
		/// </summary>
		public static string LocalizeInEditor(string key)
		{
			return Localize(key);
		}

		public static void LocalizeAndSetOnLabel(UILabel label, string key, params object[] args)
		{
			if (label != null)
			{
				label.text = Localize(key, args);
			}
		}

		/// <summary>
		/// Adds to the list the keys that start with the prefix, in table order.
		/// </summary>
		public static void GetKeyList(string keyPrefix, ref List<string> keys)
		{
			// A null list is created here, so callers can pass an uninitialised variable by ref.
			if (keys == null)
			{
				keys = new List<string>();
			}
			foreach (string key in Table.Keys)
			{
				// Ordinal comparison is case-sensitive and culture-independent.
				if (key.StartsWith(keyPrefix, StringComparison.Ordinal))
				{
					keys.Add(key);
				}
			}
		}

		private static Dictionary<string, string[]> Table
		{
			get
			{
				if (ms_table == null)
				{
					Load();
				}
				return ms_table;
			}
		}

		private static void Load()
		{
			ms_table = new Dictionary<string, string[]>();
			// Sized to the enum count before parsing, so languages absent from the header keep
			// column 0.
			ms_languageColumns = new int[Enum.GetValues(typeof(ValedoLanguage)).Length];
			TextAsset asset = (TextAsset)Resources.Load(TABLE_RESOURCE, typeof(TextAsset));
			if (asset == null)
			{
				DebugHelpers.LogError("Localization table Resources/{0} not found", TABLE_RESOURCE);
				return;
			}

			// Removing carriage returns makes files with either line ending split alike.
			string[] lines = asset.text.Replace("\r", string.Empty).Split('\n');
			string[] header = lines[0].Split('\t');
			for (int column = 1; column < header.Length; column++)
			{
				ValedoLanguage language;
				// Header cells must match enum member names as written; unknown names are ignored.
				if (Enum.TryParse(header[column].Trim(), out language))
				{
					ms_languageColumns[(int)language] = column;
				}
			}
			for (int line = 1; line < lines.Length; line++)
			{
				string[] entry = lines[line].Split('\t');
				// Blank lines, rows without a key and rows without any translation cell are
				// skipped.
				if (entry.Length < 2 || entry[0].Length == 0)
				{
					continue;
				}
				for (int column = 1; column < entry.Length; column++)
				{
					// Turns the two-character sequence \n in a cell into a real line break.
					entry[column] = entry[column].Replace("\\n", "\n");
				}
				// A repeated key replaces the earlier row.
				ms_table[entry[0]] = entry;
			}
		}
	}
}
