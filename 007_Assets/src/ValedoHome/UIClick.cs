using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Runs its onClick delegates when NGUI clicks the object, unless its UIInteractable is not interactable.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Generic/UIClick")]
	public class UIClick : MonoBehaviour
	{
		// Click currently firing its delegates
		public static UIClick current;

		public List<EventDelegate> onClick = new List<EventDelegate>();

		protected virtual void OnClick()
		{
			UIInteractable interactable = GetComponent<UIInteractable>();
			if (!enabled || (interactable != null && !interactable.interactable))
			{
				return;
			}

			// Restoring the previous value keeps current right when these delegates click another
			// UIClick.
			UIClick previous = current;
			current = this;
			EventDelegate.Execute(onClick);
			current = previous;
		}
	}
}
