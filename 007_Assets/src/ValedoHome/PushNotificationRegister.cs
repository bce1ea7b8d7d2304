/*
 * Component with empty Start and Update that holds only a public server URL string, empty by
 * default.
 */
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Singleton called PushNotificationRegister.
	/// </summary>
	[AddComponentMenu("ValedoHome/Singletons/PushNotificationRegister")]
	public class PushNotificationRegister : MonoBehaviour
	{
	
		protected virtual void Start ()
		{
		}
		protected virtual void Update()
		{
	
		}
		public string m_serverURL = string.Empty;
	}
}
