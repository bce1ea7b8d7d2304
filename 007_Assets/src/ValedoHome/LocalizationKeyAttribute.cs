using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Marks a string field as holding a key of the localisation table.
	/// </summary>
	public class LocalizationKeyAttribute : PropertyAttribute
	{
	}
}
