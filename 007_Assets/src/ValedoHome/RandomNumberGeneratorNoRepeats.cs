/*
 * Picks integers in a range while avoiding the most recent results, using a history list that each
 * call appends to and trims.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Random numbers that avoid the last few numbers given, where the range allows.
	/// </summary>
	public class RandomNumberGeneratorNoRepeats
	{
		private int m_noofRemembered;
		private List<int> m_recent = new List<int>();

		public RandomNumberGeneratorNoRepeats(int noofRemembered)
		{
			m_noofRemembered = noofRemembered;
		}

		public int GetRandomNumberInRange(int minInclusive, int maxExclusive)
		{
			List<int> choices = new List<int>();
			for (int value = minInclusive; value < maxExclusive; value++)
			{
				if (!m_recent.Contains(value))
				{
					choices.Add(value);
				}
			}
			// If every value in the range is recent, this falls back to a plain random pick, which
			// may repeat.
			int result = choices.Count > 0 ? choices[Random.Range(0, choices.Count)] : Random.Range(minInclusive, maxExclusive);

			m_recent.Add(result);
			// The oldest entries drop first; with noofRemembered 0 nothing is kept, so repeats are
			// allowed.
			while (m_recent.Count > m_noofRemembered)
			{
				m_recent.RemoveAt(0);
			}
			return result;
		}
	}
}
