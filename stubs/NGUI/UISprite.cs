// Part of the stand-in for NGUI: UISprite, a widget showing one sprite of an atlas (kept, not drawn).
using UnityEngine;

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	[SerializeField] Type mType = Type.Simple;
	[SerializeField] float mFillAmount = 1f;
	[SerializeField] bool mInvert;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
	public Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
	public bool invert { get { return mInvert; } set { mInvert = value; } }

	public UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sd = GetAtlasSprite();
		if (sd == null || mType == Type.Sliced || mType == Type.Tiled) return;
		// Padding is added without scaling, unlike NGUI, which multiplies these sums by the atlas
		// pixel size; this stub's UIAtlas has no pixel size.
		width = sd.width + sd.paddingLeft + sd.paddingRight;
		height = sd.height + sd.paddingTop + sd.paddingBottom;
	}
}
