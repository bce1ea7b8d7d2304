// Part of the stand-in for the Unity engine: UnityEngine.LayerMask, with the built-in layers and user layers named on first use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_names[layer] : ""; }
		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(s_names, layerName);
			if (i >= 0 && layerName != "") return i;
			// An unknown name here takes the first free layer from 8 up and keeps it, whereas
			// Unity returns -1 for an undefined layer name.
			for (i = 8; i < 32; i++) if (s_names[i] == "") { s_names[i] = layerName; return i; }
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}
}
