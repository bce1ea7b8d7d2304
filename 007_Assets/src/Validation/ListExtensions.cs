using System.Collections.Generic;

namespace Validation
{
	public static class ListExtensions
	{
		/// <summary>
		/// Puts the items in random order (Fisher-Yates).
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				// Unity's integer Range excludes the maximum, so i + 1 lets an item stay where it
				// is.
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}
	}
}
