/*
 * Moves an obstacle along negative z at m_speed once Initialize has given it the player's
 * transform, and keeps its height equal to the player's. It is destroyed when it falls 20 units
 * behind the player, when the countdown is not completed, or when the Player-tagged object touches
 * it.
 */
using UnityEngine;

public class TadasanaObstacle : MonoBehaviour {

	[SerializeField]
	private float m_speed;

	private Transform m_playerTransform;
	private bool m_isInitialized;

	public void Initialize(Transform playerTransform)
	{
		m_playerTransform = playerTransform;
		m_isInitialized = true;
	}

	// Update is called once per frame
	void Update () 
	{
		if (!m_isInitialized)
			return;
		
		Vector3 dir = m_playerTransform.position - this.transform.position;
		dir.Normalize();
		
		Vector3 pos = new Vector3( 0, 0, -m_speed)*Time.deltaTime;
		this.transform.position += pos;

		this.transform.position = new Vector3(this.transform.position.x, m_playerTransform.position.y, this.transform.position.z);

		Vector3 posInPath = this.transform.position;

		// For example, with the player at z 100 the obstacle is destroyed once it is below z 80.
		if (posInPath.z < m_playerTransform.position.z-20.0f) {
			GameObject.Destroy (this.gameObject);
		}

		if (!ManagerBehaviour<ValedoHome.GameModeManager_Tadasana>.Instance.IsCountDownCompleted) {
			GameObject.Destroy (this.gameObject);
		}
	}

	void OnTriggerEnter(Collider other) {
		if (other.gameObject.tag == "Player") {
			GameObject.Destroy (this.gameObject);
		}
	}


}
