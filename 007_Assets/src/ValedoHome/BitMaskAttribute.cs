using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Shows an enum field as a set of flags in the inspector.
	/// </summary>
	public class BitMaskAttribute : PropertyAttribute
	{
		/// <summary>
		/// The enum whose values are shown as flags.
		/// </summary>
		public readonly System.Type m_enumType;

		public BitMaskAttribute(System.Type enumType)
		{
			m_enumType = enumType;
		}
	}
}
