// Part of the stand-in for NGUI: UILabel, a text widget; it keeps its text and measures it roughly, drawing nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] int mMaxLineCount;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	// No font here: each character is taken as half the font size wide, each line as the font size high.
	public Vector2 printedSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int count = mMaxLineCount > 0 ? Mathf.Min(lines.Length, mMaxLineCount) : lines.Length;
			int longest = 0;
			for (int i = 0; i < count; ++i) longest = Mathf.Max(longest, lines[i].Length);
			return new Vector2(longest * mFontSize * 0.5f, count * mFontSize);
		}
	}
}
