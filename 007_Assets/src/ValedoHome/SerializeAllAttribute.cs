using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Marks a class whose fields, private ones included, are all saved.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class SerializeAllAttribute : System.Attribute
	{
	}
}
