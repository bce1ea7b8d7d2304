/*
 * Static utilities used across the game: enum value lists and name lookups, gathering components
 * from scene roots, growing arrays, tinting UI widgets and extension methods for hierarchy paths,
 * child search and duplicate-free list adds. The channel-selecting colour helpers all go through
 * ApplyChannels, which copies only the chosen channels onto each widget's existing colour. The
 * single-widget ApplyColour instead replaces the whole colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	public static class HelperFunctions
	{
		public static T[] CreateEnumValueArray<T>()
		{
			return (T[])Enum.GetValues(typeof(T));
		}

		public static Dictionary<string, T> CreateNameToEnumDictionary<T>()
		{
			Dictionary<string, T> dictionary = new Dictionary<string, T>();
			foreach (T value in CreateEnumValueArray<T>())
			{
				// Keys are the exact ToString text, so name lookups are case-sensitive.
				dictionary[value.ToString()] = value;
			}
			return dictionary;
		}

		/// <summary>
		/// Finds the components of that type under every root object of the scene (inactive ones too if asked).
		/// </summary>
		public static T[] FindAllComponentsOfType<T>(bool includeInactive) where T : Component
		{
			List<T> components = new List<T>();
			List<Transform> roots = new List<Transform>();
			// With inactive objects included, FindObjectsOfTypeAll also returns prefab and asset
			// transforms; the scene.IsValid check below drops those because they belong to no
			// loaded scene.
			foreach (Transform transform in includeInactive ? Resources.FindObjectsOfTypeAll<Transform>() : UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				Transform root = transform.root;
				// Each root is searched only once, and GetComponentsInChildren covers its whole
				// tree, so no component is added twice.
				if (!roots.Contains(root) && root.gameObject.scene.IsValid())
				{
					roots.Add(root);
					components.AddRange(root.GetComponentsInChildren<T>(includeInactive));
				}
			}
			return components.ToArray();
		}

		/// <summary>
		/// Grows the array to the size, filling the new entries.
		/// </summary>
		public static void EnsureArraySize<T>(ref T[] array, int size, T fill)
		{
			// A null array counts as length 0, so Array.Resize creates it; an array that is
			// already long enough is left as it is and never shrunk.
			int oldSize = array == null ? 0 : array.Length;
			if (oldSize >= size)
			{
				return;
			}
			Array.Resize(ref array, size);
			// Only the new slots get the fill value, e.g. growing length 2 to 5 fills indices 2 to
			// 4.
			for (int i = oldSize; i < size; i++)
			{
				array[i] = fill;
			}
		}

		#region Colours
		public static void ApplyColour(UIWidget widget, Color colour)
		{
			widget.color = colour;
		}

		public static void ApplyColour(Transform transform, Color colour, bool red, bool green, bool blue, bool alpha)
		{
			// Only widgets on this transform itself are tinted, not those on its children.
			foreach (UIWidget widget in transform.GetComponents<UIWidget>())
			{
				ApplyChannels(widget, colour, red, green, blue, alpha);
			}
		}

		public static void RecursiveApplyColour(Transform root, Color colour)
		{
			RecursiveApplyColour(root, colour, true, true, true, true);
		}

		public static void RecursiveApplyColour(Transform root, Color colour, bool red, bool green, bool blue, bool alpha)
		{
			// The true argument includes inactive children.
			foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>(true))
			{
				ApplyChannels(widget, colour, red, green, blue, alpha);
			}
		}

		private static void ApplyChannels(UIWidget widget, Color colour, bool red, bool green, bool blue, bool alpha)
		{
			// Color is a struct, so a copy is edited and written back; unselected channels keep
			// the widget's own values.
			Color widgetColour = widget.color;
			if (red) widgetColour.r = colour.r;
			if (green) widgetColour.g = colour.g;
			if (blue) widgetColour.b = colour.b;
			if (alpha) widgetColour.a = colour.a;
			widget.color = widgetColour;
		}
		#endregion

		#region Extensions
		/// <summary>
		/// The object's name after its parents' names, e.g. "UI Root/Panel/Button".
		/// </summary>
		public static string GetNameWithPath(this GameObject gameObject)
		{
			string name = gameObject.name;
			// Prepends each ancestor's name in turn, up to the root.
			for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
			{
				name = parent.name + "/" + name;
			}
			return name;
		}

		/// <summary>
		/// Depth-first search of all descendants for one with that name.
		/// </summary>
		public static Transform FindChildRecursive(this Transform transform, string name)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				// A child's own name is checked before its subtree, and earlier siblings' subtrees
				// before later siblings, so the first match in depth-first order wins.
				Transform found = child.name == name ? child : child.FindChildRecursive(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the item unless the list holds it already.
		/// </summary>
		public static void AddExclusive<T>(this List<T> list, T item)
		{
			// Contains scans the list with default equality, so each add takes time linear in the
			// list's length.
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}
		#endregion
	}
}
