/*
 * Spawns a row of pickup prefabs as children of this object at start and destroys them when this
 * object is destroyed; OnReset reactivates every spawned pickup. If no prefab is assigned, nothing
 * is spawned and both other methods return at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickupManager_Tadasana : MonoBehaviour
{
	[SerializeField]
	private GameObject m_pickupPrefab;

	[SerializeField]
	private int m_numPickups = 1;

	[SerializeField]
	private float m_spacing = 1.0f;

	private List<GameObject> m_pickups;

	private void Start () 
	{
		if (m_pickupPrefab == null)
			return;
		
		m_pickups = new List<GameObject>();

		Vector3 position = transform.position;

		for (int i = 0; i < m_numPickups; ++i) 
		{
			GameObject pickup = Instantiate (m_pickupPrefab, position, Quaternion.identity) as GameObject;
			pickup.transform.parent = this.transform;
			m_pickups.Add (pickup);
			// Each pickup starts m_spacing further along world z, e.g. spacing 1 with 3 pickups
			// gives z0, z0+1 and z0+2.
			position.z += m_spacing;
		}
	}

	private void OnDestroy()
	{
		if (m_pickups == null)
			return;

		foreach (GameObject pickUp in m_pickups)
			Destroy (pickUp);
		m_pickups.Clear ();
	}

	private void OnReset()
	{
		if (m_pickups == null)
			return;

		foreach (GameObject pickUp in m_pickups)
			pickUp.SetActive (true);
	}
}
