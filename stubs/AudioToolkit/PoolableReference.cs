// Stands in for ClockStone Audio Toolkit's PoolableReference<T>: a reference that turns null once its pooled object is gone.
using UnityEngine;

public class PoolableReference<T> where T : Component
{
	readonly T m_component;

	public PoolableReference(T componentOfPoolableObject)
	{
		m_component = componentOfPoolableObject;
	}

	public T Get()
	{
		// Unlike the Audio Toolkit, this returns the object even after the pool has reused it.
		return m_component != null ? m_component : null;
	}
}
