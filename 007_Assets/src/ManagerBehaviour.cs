using UnityEngine;

/// <summary>
/// Base of a scene manager of which one instance exists, reachable through Instance.
/// </summary>
public abstract class ManagerBehaviour<T> : MonoBehaviour where T : ManagerBehaviour<T>
{
	private static T ms_instance;

	public static T Instance
	{
		get
		{
			if (ms_instance == null)
			{
				// Only a found instance is cached. While none exists, every access searches the
				// scene again.
				ms_instance = (T)FindObjectOfType(typeof(T));
			}
			return ms_instance;
		}
	}
}
