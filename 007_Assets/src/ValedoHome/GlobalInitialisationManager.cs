using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Singleton called GlobalInitialisationManager.
	/// </summary>
	[AddComponentMenu("ValedoHome/Singletons/GlobalInitialisationManager")]
	public class GlobalInitialisationManager : MonoBehaviour
	{
		/// <summary>
		/// Raises the awake event.
		/// </summary>
		protected virtual void Awake()
		{
#if !UNITY_4_5 && !UNITY_4_6 && !UNITY_4_7 && !UNITY_5_0 && !UNITY_5_1 && !UNITY_5_2					
			Global.ms_allowDebugFeatures = UnityEngine.Debug.isDebugBuild;
#else
			Global.ms_allowDebugFeatures = false;
#endif
		}

		/// <summary>
		/// Raises the start event.
		/// </summary>
		protected virtual void Start()
		{
			if(!Global.ms_gameLoaded)
			{
				Global.LoadLevel( "PressStart", 0, 1, 0.5f );
			}
			Global.ms_gameLoaded = true;
		}

		/// <summary>
		/// Raises the update event.
		/// </summary>
		protected virtual void Update()
		{
			GameObject.Destroy(gameObject);
		}
	}
}
