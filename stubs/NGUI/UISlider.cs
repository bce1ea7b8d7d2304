// Part of the stand-in for NGUI: UISlider, a 0..1 value (optionally stepped) with onChange callbacks.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : UIWidgetContainer
{
	public static UISlider current;

	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float rawValue = 1f;

	public float value
	{
		get { return numberOfSteps > 1 ? Mathf.Round(rawValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : rawValue; }
		set { Set(value, false); }
	}

	public void ForceUpdate() { Set(rawValue, true); }

	void Set(float input, bool force)
	{
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		float before = value;
		rawValue = val;
		// NGUI would also resize the foreground and move the thumb on a change, but this stub only
		// stores the value and runs onChange.
		if ((force || before != value) && current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}
