using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Makes an NGUI button interactable or not: while not, its clicks are ignored and its colour changers show
	/// their disabled colour.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Generic/UIInteractable")]
	public class UIInteractable : MonoBehaviour
	{
		public bool interactable
		{
			// The state is this component's own enabled flag, so disabling it in the editor works
			// too.
			get { return enabled; }
		}

		public void SetActive(bool interactable)
		{
			enabled = interactable;
		}

		protected virtual void OnEnable()
		{
			SetColourChangersEnabled(true);
		}

		protected virtual void OnDisable()
		{
			SetColourChangersEnabled(false);
		}

		private void SetColourChangersEnabled(bool enable)
		{
			// Inactive children are included, so hidden changers switch as well.
			foreach (NGUIColourChanger colourChanger in GetComponentsInChildren<NGUIColourChanger>(true))
			{
				colourChanger.enabled = enable;
			}
		}
	}
}
