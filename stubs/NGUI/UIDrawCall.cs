// Part of the stand-in for NGUI: UIDrawCall, here only its clipping modes (nothing is drawn).
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, AlphaClip, SoftClip }
}
