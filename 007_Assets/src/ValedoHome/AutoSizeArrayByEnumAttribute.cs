using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Keeps an array field as long as an enum has values, one entry per value, in the inspector.
	/// </summary>
	public class AutoSizeArrayByEnumAttribute : PropertyAttribute
	{
		/// <summary>
		/// The enum whose value count gives the array length.
		/// </summary>
		public readonly System.Type m_enumType;

		public AutoSizeArrayByEnumAttribute(System.Type enumType)
		{
			m_enumType = enumType;
		}
	}
}
