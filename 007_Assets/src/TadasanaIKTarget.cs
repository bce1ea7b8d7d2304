/*
 * Places hand and elbow IK targets every frame. With a hand target set, the hands sit on either
 * side of its bottom centre and take its rotation. Otherwise they sit high on the torso collider,
 * pointing up. Each elbow is then placed at a fixed offset in its hand's local space, mirrored on
 * x for the right side.
 */
using UnityEngine;

public class TadasanaIKTarget : MonoBehaviour {

	[SerializeField]
	private BoxCollider handTarget;

	[SerializeField]
	private Transform leftHand;
	[SerializeField]
	private Transform leftElbow;
	[SerializeField]
	private Transform rightHand;
	[SerializeField]
	private Transform rightElbow;

	[SerializeField]
	private BoxCollider torso;

	[SerializeField]
	private float handDistance = 0.3f;

	public void SetTarget (BoxCollider target) {

		handTarget = target;
	}
	
	// Update is called once per frame
	void Update () {

		if(handTarget != null)
		{
			// Half the box height below its centre, in the target's local space, is the bottom
			// edge the hands grip.
			Vector3 wallCenterBottom = -Vector3.up * handTarget.size.y*0.5f;
			
			leftHand.transform.position = handTarget.transform.TransformPoint( wallCenterBottom + Vector3.right * -handTarget.transform.lossyScale.x * this.handDistance);
			rightHand.transform.position = handTarget.transform.TransformPoint( wallCenterBottom + Vector3.right * handTarget.transform.lossyScale.x * this.handDistance);
			
			Transform rTransform = rightHand.transform;
			Quaternion rotation = handTarget.transform.rotation;
			leftHand.transform.rotation = rotation;
			rTransform.rotation = rotation;
			
			// The offset (-15,-15,0) is in the left hand's local space; flipping x below gives
			// (15,-15,0) for the right elbow.
			Vector3 dir = -Vector3.right - Vector3.up;
			dir *= 15;
			
			leftElbow.transform.position = leftHand.transform.TransformPoint(dir);
			
			dir.x = dir.x*-1;
			
			rightElbow.transform.position = rightHand.transform.TransformPoint(dir);
		}
		else 
		{
			// Without a target, the hands rise to 45% of the torso box height above its centre and
			// spread 1.5 times wider than on a target.
			Vector3 wallCenterBottom = Vector3.up * torso.size.y*0.45f;

			leftHand.transform.position = torso.transform.TransformPoint( wallCenterBottom + Vector3.right * -torso.transform.lossyScale.x * this.handDistance * 1.5f);
			rightHand.transform.position = torso.transform.TransformPoint( wallCenterBottom + Vector3.right * torso.transform.lossyScale.x * this.handDistance * 1.5f);
			
			Transform rTransform = rightHand.transform;
			Vector3 rotation = Vector3.up;
			leftHand.transform.up = rotation;
			rTransform.up = rotation;
			
			Vector3 dir = Vector3.right - Vector3.up;
			dir *= 15;
			
			leftElbow.transform.position = leftHand.transform.TransformPoint(dir);
			
			dir.x = dir.x*-1;
			
			rightElbow.transform.position = rightHand.transform.TransformPoint(dir);
		}

	}
}
