/*
 * Empty component with no fields or methods, so it adds nothing at runtime.
 */
using UnityEngine;

[AddComponentMenu("ValedoHome/Editor-Only/Note")]
public class Note : MonoBehaviour
{
}
