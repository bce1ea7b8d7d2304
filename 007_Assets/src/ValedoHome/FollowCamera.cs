/*
 * Each frame, places this object at the follow target's position plus a world-space offset and
 * copies the target's rotation. Nothing moves while no target is set.
 */
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Simple camera following script.
    /// </summary>
    public class FollowCamera : MonoBehaviour
    {
        [SerializeField] private GameObject m_FollowObject;
        [SerializeField] private Vector3 m_PositionOffset;

        public void SetFollowObject(GameObject go)
        {
            this.m_FollowObject = go;
        }

        void Start()
        {
            if (m_FollowObject == null)
            {
                return;    
            }

            // Replaces the serialized offset with the scene's starting offset, but only when a
            // target is already set at Start. A target given later through SetFollowObject uses
            // the existing offset.
            m_PositionOffset = this.transform.position - m_FollowObject.transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            if (m_FollowObject == null)
            {
                return;
            }

            this.transform.position = m_FollowObject.transform.position + m_PositionOffset;
            this.transform.rotation = m_FollowObject.transform.rotation;
        }
    }
}
