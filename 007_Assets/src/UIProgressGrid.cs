using UnityEngine;
using System.Collections.Generic;

public class UIProgressGrid : UIGrid 
{
	// A template for the grid item to be generated.
	[SerializeField] private UIProgressGridItem progressGridItemTemplate;
	// The full length.
	[SerializeField] private int length;
	
	// Whether or not the grids has been setup already.
	private bool initialized;
	// The current value this grid represents.
	private int value;
	
	// A list of all generated grid items.
	private List<UIProgressGridItem> progressGridItems;

	/// <summary>
	/// The current value this grid represents.
	/// </summary>
	public int Value
	{
		get { return value; }
		set
		{
			// Clamping keeps Value within 0..length, so Increase at the end and Decrease at zero
			// change nothing. For example, with length 5 and value 5, Increase leaves 5.
			this.value = Mathf.Clamp(value, 0, length);
			// Setup must run before UpdateProgress, because the item list only exists after Setup.
			// Setting Value before Start therefore builds the items first.
			Setup();
			UpdateProgress();
		}
	}
	
	/// <summary>
	/// Init.
	/// </summary>
	private void Start()
	{
		Setup();
		mStarted = true;
		Reposition();
	}
	
	/// <summary>
	/// Setups the grid items.
	/// </summary>
	private void Setup()
	{
		if(initialized)
		{
			return;
		}

		// The list must exist before CreateItems, because Reset iterates it.
		progressGridItems = new List<UIProgressGridItem>();
		CreateItems();
		initialized = true;
	}
	
	/// <summary>
	/// Increase this grids value.
	/// </summary>
	public void Increase()
	{
		++Value;
	}
	
	/// <summary>
	/// Decrease this grids value.
	/// </summary>
	public void Decrease()
	{
		--Value;
	}
	
	/// <summary>
	/// Creates this grids items.
	/// </summary>
	private void CreateItems()
	{
		// Reset the grid first.
		Reset();
		// Create each item.
		for(int i = 0; i < length; ++i)
		{
			// Create a new item and parent it to this transform.
			UIProgressGridItem item = progressGridItemTemplate.NewItem(transform, i);
			// Make it active and add it to the list.
			item.SetOn(i < value);
			progressGridItems.Add(item);
		}
		// Make sure the prefabs are sorted against this grid.
		sorted = true;
		// Reposition all grids and items.
		Reposition();
	}
	
	/// <summary>
	/// Sets the progress value.
	/// </summary>
	private void UpdateProgress()
	{
		for(int i = 0; i < length; ++i)
		{
			// The list holds exactly length items, created once. Changing length after Setup makes
			// this index past the list or leave items untouched.
			progressGridItems[i].SetOn(i < value);
		}
	}
	
	/// <summary>
	/// Resets this grid and destroys all items.
	/// </summary>
	private void Reset()
	{
		foreach(UIProgressGridItem item in progressGridItems)
		{
			Destroy(item.gameObject);
		}
		progressGridItems.Clear();
	}
}
