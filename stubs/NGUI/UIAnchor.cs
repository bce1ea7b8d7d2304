// Part of the stand-in for NGUI: UIAnchor, which pins an object to a side of the screen; the game only looks it up.
using UnityEngine;

public class UIAnchor : MonoBehaviour { }
