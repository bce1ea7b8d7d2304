/*
 * Spawns obstacle prefabs at the spawner's own position on a timer. StartSpawning begins a
 * wait-then-spawn coroutine, and each spawn schedules the next wait, so spawning repeats until
 * StopSpawning. Initialize should run first so obstacles receive the player transform.
 */
using UnityEngine;
using System.Collections;

public class ObstacleSpawner : MonoBehaviour {
    [SerializeField]
    private GameObject m_obstacleObject;
    private Transform m_PlayerTransform;

    [SerializeField]
    private int m_Lanes = 3;

    private float m_laneWidth = 10.0f;

    [SerializeField]
    private float m_TimeBetweenObstacles = 1.0f;

    private float m_leftLane = -15f;

    public void Initialize(Transform playerTransform, float width, float defaultX) {
        m_PlayerTransform = playerTransform;
        // Spreads the width over the gaps between lanes, e.g. width 20 with 3 lanes gives 10.
        m_laneWidth = width / (m_Lanes - 1);
        m_leftLane = defaultX - width/2f;      
    }

    public void StartSpawning() {
        // Each call starts a separate chain, so calling it twice doubles the spawn rate.
        StartCoroutine(SpawnObjectRoutine());
    }

    public void StopSpawning() {
        StopAllCoroutines();
    }

    private void SpawnObject() {
        float xPos = this.transform.position.x;

        GameObject currentObject = Instantiate(m_obstacleObject, new Vector3(xPos, this.transform.position.y, this.transform.position.z), Quaternion.identity) as GameObject;
        TadasanaObstacle obstacle = currentObject.GetComponent<TadasanaObstacle>();
        // Obstacles without this component are still spawned but get no player reference.
        if (obstacle != null) {
            currentObject.GetComponent<TadasanaObstacle>().Initialize(m_PlayerTransform);
        }
        // Re-arming here keeps the loop going.
        StartCoroutine(SpawnObjectRoutine());
    }

    private IEnumerator SpawnObjectRoutine() {
        yield return new WaitForSeconds(m_TimeBetweenObstacles);
        SpawnObject();
    }
}
