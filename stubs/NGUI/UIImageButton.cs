// Part of the stand-in for NGUI: UIImageButton, which swaps its sprite for the normal, hover, pressed and disabled looks.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	void OnEnable() { SetSprite(normalSprite); }
	void OnDisable() { SetSprite(string.IsNullOrEmpty(disabledSprite) ? normalSprite : disabledSprite); }

	void OnHover(bool isOver)
	{
		if (enabled) SetSprite(isOver ? hoverSprite : normalSprite);
	}

	void OnPress(bool pressed)
	{
		if (enabled) SetSprite(pressed ? pressedSprite : normalSprite);
	}

	void SetSprite(string sprite)
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}
}
