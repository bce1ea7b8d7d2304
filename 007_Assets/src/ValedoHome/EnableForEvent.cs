/*
 * Each time the listened-to trigger fires, switches on every object in the list and skips empty
 * slots; objects that are already active stay active.
 */
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Enables objects when the event fires.
	/// </summary>
	[AddComponentMenu("ValedoHome/Misc/EnableForEvent")]
	public class EnableForEvent : EventBasedEffect
	{
		[SerializeField]
		private GameObject[] m_objects = new GameObject[0];

		protected override void PerformEffect()
		{
			foreach (GameObject target in m_objects)
			{
				if (target != null)
				{
					target.SetActive(true);
				}
			}
		}
	}
}
