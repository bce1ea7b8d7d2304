/*
 * Clones this battery icon as a sibling under the same parent, with the given name, unit scale and
 * zero local position so the layout can place it.
 */
using UnityEngine;

public class GUIbattery_Tadasana : MonoBehaviour 
{
    public GUIbattery_Tadasana CreateNewGUIbattery_Tadasana(string name)
    {
        GUIbattery_Tadasana battery = Instantiate(this) as GUIbattery_Tadasana;
        battery.name = name;
        battery.transform.parent = this.transform.parent;
        battery.transform.localScale = Vector3.one;
        battery.transform.localPosition = Vector3.zero;
        return battery;
    }
}
