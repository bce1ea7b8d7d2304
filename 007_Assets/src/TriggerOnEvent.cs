/*
 * Sets a named Animator trigger each time the assigned behaviour fires its event, provided it
 * implements IEventTrigger.
 */
using UnityEngine;

public class TriggerOnEvent : MonoBehaviour {
	[SerializeField]
	private MonoBehaviour listenTo;
	[SerializeField]
	private string trigger;

	private Animator anim;

	void Start () {
		anim = GetComponent<Animator>();

		IEventTrigger couldBeTrigger = listenTo as IEventTrigger;
		if(couldBeTrigger != null) {
			couldBeTrigger.AddListener( Trigger );
		}
	}

	void Trigger() { anim.SetTrigger(trigger);}
}
