using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Keeps an array field at a fixed length in the inspector.
	/// </summary>
	public class FixedSizeArrayAttribute : PropertyAttribute
	{
		/// <summary>
		/// The length the inspector holds the array to, fixed at declaration.
		/// </summary>
		public readonly int m_size;

		public FixedSizeArrayAttribute(int size)
		{
			m_size = size;
		}
	}
}
