using UnityEngine;

public class UIProgressGridItem : MonoBehaviour 
{
	// A On/Off sprite to toggle.
	[SerializeField] private UISprite onSprite;
	[SerializeField] private UISprite offSprite;

	/// <summary>
	/// Sets this item on or off.
	/// </summary>
	public void SetOn(bool on)
	{
		// Exactly one of the two sprites is active at any time.
		onSprite.gameObject.SetActive(on);
		offSprite.gameObject.SetActive(!on);
	}
	
	/// <summary>
	/// Instantiates a progress grid item and parents it to the passed transform.
	/// </summary>
	public UIProgressGridItem NewItem(Transform parent, int index)
	{
		UIProgressGridItem item = Instantiate(this) as UIProgressGridItem;
		// The index is appended to the template name, so a template named "Dot" gives "Dot0",
		// "Dot1" and so on.
		item.name = name + index;
		item.transform.parent = parent;
		// Setting the parent keeps the world transform, so local scale and position are reset to
		// sit at the parent's origin.
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		return item;
	}
}
