// Part of the stand-in for NGUI: UIInput, a text field that shows its value, or its default text when empty, on its label.
using UnityEngine;

/// <summary>
/// Typing reaches nothing here, unlike NGUI's UIInput.
/// </summary>
public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mValue = "";
	string mDefaultText;

	public string defaultText
	{
		get { if (mDefaultText == null) mDefaultText = label != null ? label.text : ""; return mDefaultText; }
		set { mDefaultText = value; UpdateLabel(); }
	}

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? ""; UpdateLabel(); }
	}

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? defaultText : mValue;
	}
}
