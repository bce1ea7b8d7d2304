/*
 * Hides this pickup as soon as any collider enters its trigger.
 */
using UnityEngine;

public class Pickup_Tadasana : MonoBehaviour 
{
	void OnTriggerEnter(Collider other) 
	{	
		gameObject.SetActive(false);
	}
}
