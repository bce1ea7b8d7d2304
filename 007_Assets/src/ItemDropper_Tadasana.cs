/*
 * Builds a tower of falling items on the player. A timed spawn loop takes items from a pool,
 * places each one seven units above the current top, and steers it toward whatever collider is
 * highest until it gets a parent. Items report back through their onFall, onDroppedTarget and
 * onRemove events, which keep the stacked-item list, the top collider, score, camera target and
 * pool in step. CalculateEndDot folds the item rotations into one tilt measure, and the shaking,
 * spawn-rate and height methods let the game mode react to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ValedoHome;

public class ItemDropper_Tadasana : MonoBehaviour, IEventTrigger {
    [SerializeField]
    private GameObject[] m_obstacleObjects;
    [SerializeField]
    private BoxCollider m_PlayerTransform;

    [SerializeField]
    private float m_TimeBetweenObstacles = 1.0f;
    private float m_firstObjectSensitivity = -0.7f;

    private int highestStack = 0;
    private float startY;
    private List<TadasanaItem> itemList;
    private List<TadasanaItem> inactiveItems;

    /// <summary>
    /// Starts as an empty delegate so it can be invoked before any listener is added.
    /// </summary>
    private System.Action onItemDropped = delegate () { };

    public void AddListener(System.Action method) {
        this.onItemDropped += method;
    }

    private BoxCollider highestObject;

    [SerializeField]
    private TowerFollowCamera highestFollowCamera;

    [SerializeField]
    private int m_scorePerItem;

    [SerializeField]
    private UILabel m_scoreFloaterLabel;

    [SerializeField]
    private GameObject m_actionListScoreFloater;

    [SerializeField]
    private ValedoHome.UITracking3DPoint m_uiTracker;

    [SerializeField]
    private TadasanaIKTarget ikTarget;

    [SerializeField]
    private Transform snitch;

    private void Start() {
        itemList = new List<TadasanaItem>();
        inactiveItems = new List<TadasanaItem>();

        // Fills a pool of 30 hidden items. The first uses prefab 0 and each later one a random
        // prefab; GetNewItem instantiates more if the pool runs out.
        int currentItemIndex = 0;
        //Init object pool
        for (int i = 0; i < 30; i++) {
            GameObject item = Instantiate(m_obstacleObjects[currentItemIndex]) as GameObject;
            item.SetActive(false);
            TadasanaItem tadItem = item.GetComponent<TadasanaItem>();
            inactiveItems.Add(tadItem);
            currentItemIndex = UnityEngine.Random.Range(0, m_obstacleObjects.Length);
        }
        // The scene-placed first item lands directly on the player's collider with falling
        // disabled, and startY becomes the baseline for every reported height.
        AddFirstObject(firstItem);
        startY = transform.position.y;
    }

    [SerializeField]
    private ScreenShake[] screenShake;

    [SerializeField]
    private ParticleSystem m_dropParticles;

    [SerializeField]
    private ParticleSystem m_waterParticles;

    [SerializeField]
    private ParticleSystem m_groundParticles;

    private float highestY = Mathf.NegativeInfinity;
    private float spawnRate = 1.0f;

    [SerializeField]
    private TadasanaItem firstItem;

    public void SetSpawnRate(float rate) {
        spawnRate = rate;
    }


    public void SetSensitivity(float value) {
        this.m_firstObjectSensitivity = value;
        if (itemList.Count >= 1) {
            // Only the bottom two list entries receive the value, since later drops get
            // stabilities computed from the stack size.
            for (int i = 0; i < Mathf.Min(2, itemList.Count); i++) {
                itemList[i].SetStability(this.m_firstObjectSensitivity);
            }
        }
    }

    public void SetHighestY(float value) {
        if (value !=Mathf.NegativeInfinity) {
            UpdateHighest(value);
        }
    }

    public void StartSpawning() {
        StartCoroutine(SpawnObjectRoutine());
    }

    public void StopSpawning() {
        StopAllCoroutines();
    }

    private void AddFirstObject(TadasanaItem item) {
        if (item != null) {
            item.SetFallTarget(m_PlayerTransform);
            item.AddToTarget();
            itemList.Add(item);
            highestObject = item.GetBoxCollider();
            item.SetStability(m_firstObjectSensitivity);
            item.AllowFall(false);
        }
    }

    private void SpawnObject() {
        Vector3 position = this.highestObject.transform.position;
        // The spawn point is seven units above the current top and copies the top's rotation; the
        // snitch tweens there over 0.3 s.
        position.y += 7f;
        Quaternion defaultQuaternion = this.highestObject.transform.rotation;

        iTween.MoveTo(snitch.gameObject, position, 0.3f);

        TadasanaItem item = GetNewItem();
        item.transform.position = position;
        item.transform.rotation = defaultQuaternion;

        if (item != null) {
            item.SetFallTarget(this.highestObject);
            // OnItemDropped and OnItemRemoved unsubscribe themselves when they run, while
            // OnItemFall does so only for the item that is the current top.
            item.onFall += OnItemFall;
            item.onDroppedTarget += OnItemDropped;
            item.onRemove += OnItemRemoved;
        }

        if (itemList.Count < 4) {
            highestFollowCamera.SetTarget(item.transform, 0);
        }

        StartCoroutine(GuideItem(item));
        // Starting the next timer here chains the loop: SpawnObjectRoutine calls SpawnObject,
        // which starts SpawnObjectRoutine again, until StopSpawning stops all coroutines.
        StartCoroutine(SpawnObjectRoutine());
    }

    IEnumerator GuideItem(TadasanaItem item) {
        // Each frame until the item has a parent, its target is refreshed, so a change of top
        // during the fall redirects it.
        while (item.transform.parent == null) {
            item.SetFallTarget(this.highestObject);
            yield return new WaitForEndOfFrame();
        }


    }

    /// <summary>
    /// Returns the cosine of the stack's accumulated tilt from vertical: 1 when upright and 0 when
    /// the top points sideways.
    /// </summary>
    public float CalculateEndDot() {
        Quaternion relDifference = m_PlayerTransform.transform.localRotation;
        Quaternion rotSum = relDifference;

        TadasanaItem lastItem = null;
        for (int i = 0; i < itemList.Count; i++) {
            TadasanaItem item = itemList[i];
            if (item == null || item.transform.parent == null) {
                itemList.RemoveAt(i);
            }
            else {
                // Each item maps the running rotation to its own target rotation, which is
                // multiplied onto a product that starts at the player's local rotation. Entries
                // that are null or unparented are dropped from the list instead.
                rotSum = item.GetTargetRotation(rotSum);
                relDifference *= rotSum;
                lastItem = item;
            }
        }

        Debug.DrawRay(m_PlayerTransform.transform.position, rotSum * Vector3.up, Color.red, 0.1f);
        Debug.DrawRay(m_PlayerTransform.transform.position, relDifference * Vector3.up, Color.green, 0.1f);

        return Vector3.Dot(Vector3.up, relDifference * Vector3.up);
    }

    private void OnItemFall(TadasanaItem item) {
        // Only the fall of the current top item is handled; others are ignored here.
        if (item.GetBoxCollider() != highestObject)
        {
            return;
        }

        int indexOfRemoved = this.itemList.IndexOf(item);
        itemList.RemoveAt(indexOfRemoved);
        item.Fall();

        GameplayManagerGeneric.Instance.AdjustComboGuage(-0.5f);

        int lastTrueItem = itemList.Count - 1;
        if (itemList.Count == 0) {
            // With the list empty, the player's collider becomes the landing target again and the
            // IK target is cleared.
            highestObject = m_PlayerTransform;
            ikTarget.SetTarget(null);
        }
        else {
            // Walks back from the end of the list until it reaches a collider whose transform has
            // a parent. lastTrueItem ends one below the index chosen, and that value goes to the
            // camera.
            while (highestObject.transform.parent == null) {
                highestObject = itemList[lastTrueItem].GetBoxCollider();
                lastTrueItem--;
            }
        }

        item.onFall -= OnItemFall;
        highestFollowCamera.SetTarget(highestObject.transform, lastTrueItem);
    }

    private void OnItemDropped(TadasanaItem item) {
        itemList.Add(item);
        highestStack = Mathf.Max(itemList.Count, highestStack);
        UpdateHighest(item.transform.position.y - startY);

        int itemCount = itemList.Count;
        // The first stacked item gets the base sensitivity and becomes the IK target. The second
        // gets -min(0.8 + 2 * 0.05, 1) = -0.9, the third gets 0.95, and every later one gets 1.0.
        if (itemCount == 1) {
            item.SetStability(this.m_firstObjectSensitivity);
            ikTarget.SetTarget(item.GetBoxCollider());
        }
        else if (itemCount == 2) {
            item.SetStability(-Mathf.Min(0.8f + itemCount * 0.05f, 1.0f));
        }
        else {
            item.SetStability(Mathf.Min(0.8f + itemCount * 0.05f, 1.0f));
        }


        highestObject = item.GetBoxCollider();

        m_dropParticles.transform.position = item.transform.position;
        m_dropParticles.Play();

        // The score is the per-item score times the combo multiplier, truncated to uint. The gauge
        // gain scales with spawn rate, so at 0.33 it is 0.132, against the 0.5 a fall removes.
        uint currentScore = (uint)(m_scorePerItem * GameplayManagerGeneric.Instance.GetCurrentComboMultiplier());
        GameplayManagerGeneric.Instance.AdjustComboGuage(0.4f * spawnRate);
        m_scoreFloaterLabel.text = "+" + currentScore.ToString();
        m_uiTracker.SetObject(item.transform);
        GameplayManagerGeneric.Instance.AddScore(currentScore);
        ValedoHome.ActionListManager.Execute(m_actionListScoreFloater, false, false);

        item.onDroppedTarget -= OnItemDropped;
        onItemDropped();
        highestFollowCamera.SetTarget(highestObject.transform, itemCount);

    }

    private void OnItemRemoved(TadasanaItem item) {
        // Removed items go back to the pool, and GetNewItem takes items from its front and
        // reactivates them.
        inactiveItems.Add(item);
        item.onRemove -= OnItemRemoved;
        m_waterParticles.transform.position = item.transform.position;
        m_waterParticles.Play();
    }


    private void UpdateHighest(float newValue) {
        if (newValue > highestY) {
            highestY = newValue;
            // A new best is also written into the current session, where GetHighestTower looks for
            // records.
            SaveGameManager.Instance.CurrentSessionGame.m_highestTower = highestY;
        }
    }

    private IEnumerator SpawnObjectRoutine() {
        float timer = m_TimeBetweenObstacles;
        // Each 0.1 s tick removes 0.1 * spawnRate, so the wait is about m_TimeBetweenObstacles /
        // spawnRate. With 1 s and a rate of 0.6, that is 17 ticks, about 1.7 s.
        while (timer > 0f) {
            timer -= 0.1f * spawnRate;
            yield return new WaitForSeconds(0.1f);
        }
        SpawnObject();
    }

    private TadasanaItem GetNewItem() {
        TadasanaItem ret = null;
        if (inactiveItems.Count > 0) {
            ret = inactiveItems[0];
            inactiveItems.RemoveAt(0);
            ret.gameObject.SetActive(true);
        }
        else {
            GameObject newItem = Instantiate(m_obstacleObjects[UnityEngine.Random.Range(0, m_obstacleObjects.Length)]) as GameObject;
            ret = newItem.GetComponent<TadasanaItem>();
        }

        return ret;
    }

    internal void StopShaking() {
        foreach (var item in itemList) {
            item.Still();
        }
    }

    internal void StartShaking() {
        foreach (var item in itemList) {
            item.Shake();
        }
    }

    internal Vector3 GetHighestPoint() {
        return highestObject.transform.position;
    }

    internal float GetHeight() {

        float height = GetHighestPoint().y - startY;
        // A top at or below the baseline reports 0.1 instead.
        if (height <= 0) {
            height = 0.1f;
        }
        return height;
    }

    internal float GetMaxY() {
        return highestY;
    }

    internal int GetObsPerMinute() {
        // For example, 1.5 s between obstacles gives 60 / 1.5 = 40 per minute.
        return Mathf.RoundToInt(60 / this.m_TimeBetweenObstacles);
    }
}
