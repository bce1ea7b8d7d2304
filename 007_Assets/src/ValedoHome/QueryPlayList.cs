/*
 * Exposes ExerciseManager's playlist existence check as an instance method.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/QueryPlayList")]
	public class QueryPlayList : MonoBehaviour {

		
		public bool IsUsingPlaylist()
		{
			return ExerciseManager.Instance.PlayListExists();
		}
	}
}
