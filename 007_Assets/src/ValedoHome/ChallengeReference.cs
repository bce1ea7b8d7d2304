using System;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// The Challenge Reference class stores a reference to a Challenge object.
	/// It allows for separating the list of challenges away from other data.
	/// </summary>
	[Serializable]
	public class ChallengeReference
	{
		[SerializeField]
		[ChallengeIdentifier]
		private int m_identifier;

		private Challenge m_cachedChallenge;

		public Challenge GetChallenge()
		{
			// Checked before the cache, so even an already cached challenge is withheld without a
			// manager.
			if (ChallengeManager.Instance == null)
			{
				Debug.LogError("Challenge reference requested but there was no Challenge Manager to supply it.");
				return null;
			}

			// The cache only fills on a successful lookup, so an unknown identifier repeats the
			// scan on every call.
			if (m_cachedChallenge == null)
			{
				m_cachedChallenge = ChallengeManager.Instance.GetChallengeByIdentifier(m_identifier);
			}

			return m_cachedChallenge;
		}
	}
}
