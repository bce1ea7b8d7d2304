// Part of the stand-in for NGUI: UILocalize, which puts the game's localised text for its key on its label, input or sprite.
using UnityEngine;
using ValedoHome;

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted;

	void OnEnable() { if (mStarted) Localize(); }

	void Start()
	{
		mStarted = true;
		Localize();
	}

	void OnLocalize(ValedoLanguage language) { Localize(); }

	public void Localize()
	{
		UIWidget w = GetComponent<UIWidget>();
		UILabel lbl = w as UILabel;
		UISprite sp = w as UISprite;
		if (string.IsNullOrEmpty(key) && lbl != null) key = lbl.text;
		string val = string.IsNullOrEmpty(key) ? "" : Localization.Localize(key);
		if (lbl != null)
		{
			UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);
			if (input != null && input.label == lbl) input.defaultText = val;
			else lbl.text = val;
		}
		else if (sp != null)
		{
			sp.spriteName = val;
			sp.MakePixelPerfect();
		}
	}
}
