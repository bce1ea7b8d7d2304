using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Marks a string field naming a SaveSessionGame field, picked in the inspector.
	/// </summary>
	public class ConditionVariableAttribute : PropertyAttribute
	{
	}
}
