/*
 * Marker component whose objects a landscape chunk returns as attach nodes.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/InfiniteLandscape/InfiniteLandscapeChunkBranch")]
	public class InfiniteLandscapeChunkBranch : MonoBehaviour
	{
	}
}
