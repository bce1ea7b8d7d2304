// Part of the stand-in for NGUI: UIWidgetContainer, the marker base of scripts that hold widgets.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }
