/*
 * Reveals and slides an object once the player comes near. Each frame until finished, it checks
 * the player's position against triggerDist, or the guide robot's position if useGuideRobotPos is
 * set and the robot exists. Once inside, moveObject is activated and its local position moves
 * toward m_targetPos at m_speed units per second. InstantMove skips straight to the end.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/MoveWhenPlayerNear")]
	public class MoveWhenPlayerNear : MonoBehaviour
{
	public Vector3 m_targetPos;
	public Transform moveObject;
	public bool useGuideRobotPos;
	public float m_speed = 0.25f;

	public float triggerDist = 75.0f;
	
	private bool triggered;
	private bool finished;

	public void InstantMove()
	{
		moveObject.gameObject.SetActive(true);
		moveObject.localPosition = m_targetPos;
		finished = true;
	}
	
	// Update is called once per frame
	protected virtual void Update ()
	{
		if ( finished ) { return; }
		
		Player player = Player.Instance;
		Vector3 playerPos = player.transform.position;

		playerPos = Player.Instance.transform.position;
		if ( useGuideRobotPos && Player.Instance.m_animatedSnitch != null )
		{
			playerPos = Player.Instance.m_animatedSnitch.transform.position;
		}

		if ( !triggered )
		{
			// The squared distance is compared with the squared trigger distance, so 75 units
			// becomes 5625.
			if ( (transform.position - playerPos).sqrMagnitude < triggerDist*triggerDist )
			{
				triggered = true;
				moveObject.gameObject.SetActive(true);
			}
		}

		if ( triggered )
		{
			Vector3 diff = ( m_targetPos-moveObject.localPosition );
			float distSqr = diff.sqrMagnitude;
			float step = m_speed * Time.deltaTime;
			
			// When the remaining gap is no longer than one frame's step, the object snaps to the
			// target and stops, which avoids overshooting.
			if ( distSqr > step * step )   // if ( distance > step )
			{
				moveObject.localPosition = moveObject.localPosition + (diff * ( step / Mathf.Sqrt(distSqr) ) );
			}
			else
			{
				moveObject.localPosition = m_targetPos;
				finished = true;
			}
		}
	}
}
}
