// Part of the stand-in for NGUI: UIPlaySound, which plays a clip on its trigger event (the stand-in audio plays nothing).
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	public void PlayTrigger(Trigger t)
	{
		if (t == trigger && enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}

	void OnHover(bool isOver) { PlayTrigger(isOver ? Trigger.OnMouseOver : Trigger.OnMouseOut); }
	void OnPress(bool isPressed) { PlayTrigger(isPressed ? Trigger.OnPress : Trigger.OnRelease); }
	void OnClick() { PlayTrigger(Trigger.OnClick); }
}
