using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Marks an int field holding a challenge identifier, picked in the inspector.
	/// </summary>
	public class ChallengeIdentifierAttribute : PropertyAttribute
	{
	}
}
