/*
 * Shows this object's children only while its world Y position lies within the inclusive band from
 * minPointToActivate to maxPointToActivate, and hides them otherwise. Start sets their state from
 * the current position whatever it was before. Update then calls SetActive only when the position
 * crosses a band edge, not every frame. If min is greater than max the band is empty and the
 * children stay hidden.
 */
using UnityEngine;

public class ReportPageScrolling : MonoBehaviour {

    [SerializeField]
    private float minPointToActivate;
    [SerializeField]
    private float maxPointToActivate;
    /// <summary>
    /// Tracks whether the children are currently active. Start sets it, and Update checks it to
    /// skip repeated SetActive calls.
    /// </summary>
    private bool childrenActivated = false;

    void Start ()
    {
        if (transform.position.y >= minPointToActivate && transform.position.y <= maxPointToActivate)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            childrenActivated = true;
        }

        if (transform.position.y < minPointToActivate || transform.position.y > maxPointToActivate)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
            childrenActivated = false;
        }
    }
    void Update ()
    {
        if (transform.position.y >= minPointToActivate && transform.position.y <= maxPointToActivate && childrenActivated == false)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            childrenActivated = true;
        }

        if (transform.position.y < minPointToActivate || transform.position.y > maxPointToActivate)
        {
            if (childrenActivated == true)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(false);
                }
                childrenActivated = false;
            }
        }
    }
}
