// Part of the stand-in for NGUI: UITexture, a widget showing a whole texture (kept, not drawn).
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
