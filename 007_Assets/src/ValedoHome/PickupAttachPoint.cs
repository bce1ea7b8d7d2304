/*
 * Empty component with no members; only its presence on a GameObject can be detected.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/PickupAttachPoint")]
	public class PickupAttachPoint : MonoBehaviour 
	{	
	}
}
