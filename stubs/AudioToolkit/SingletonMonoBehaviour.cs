// Stands in for ClockStone Audio Toolkit's SingletonMonoBehaviour<T>: the one instance of T, created on first use when the scene has none.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return s_instance;
		}
	}

	public static bool DoesInstanceExist()
	{
		return s_instance != null;
	}

	protected virtual void Awake()
	{
		if (s_instance == null) s_instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}
}
