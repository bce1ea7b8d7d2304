using UnityEngine;

namespace ValedoHome
{

/// <summary>
/// The stretches shown to the player. Only the list of stretch types is built so far: the profile counts views per type.
/// </summary>
[AddComponentMenu("ValedoHome/Singletons/StretchManager")]
public class StretchManager : MonoBehaviour
{
    public enum StretchType
    {
    }
}
}
