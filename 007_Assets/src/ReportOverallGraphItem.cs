/*
 * Builds one cell of the overall play-time graph: a template instance clones itself under a parent
 * via NewGraphItem, then Setup writes the caption, picks one of two serialized box colors and sets
 * the box width.
 */
using UnityEngine;

public class ReportOverallGraphItem : MonoBehaviour 
{		
	[SerializeField] UISprite boxSprite;
	[SerializeField] UILabel weeknumberLabel;

	[SerializeField] Color primaryColor;
	[SerializeField] Color secondaryColor;

	public void Setup(string text, float width, bool usePrimaryColor)
	{
		weeknumberLabel.text = text;
		
		if (usePrimaryColor)
		{
			boxSprite.color = primaryColor;
		}
		else
		{
			boxSprite.color = secondaryColor;		
		}

		// Adding 0.5 before rounding up gives a width of 38 for 37 or 37.2, but 39 for 37.6.
		boxSprite.width = Mathf.CeilToInt(width + 0.5f);
	}

	public ReportOverallGraphItem NewGraphItem(Transform parent)
	{
		ReportOverallGraphItem instance = Instantiate(this) as ReportOverallGraphItem;
		instance.name = base.name;
		instance.transform.parent = parent;
		// Assigning a parent keeps the world transform, so scale and position are reset to sit
		// exactly on the parent.
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;		
		return instance;
	}
}
