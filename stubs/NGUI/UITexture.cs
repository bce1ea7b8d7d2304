// Part of the stand-in for NGUI: UITexture, a widget showing a whole texture (kept, not drawn).
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	public Texture mainTexture { get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); } set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } } }
	public Material material { get { return mMat; } set { if (mMat != value) { mMat = value; MarkAsChanged(); } } }
}
