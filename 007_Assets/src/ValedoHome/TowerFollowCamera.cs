/*
 * Eases the camera toward its target every frame, keeping the offset it had from the first target
 * and pushing back along that offset by m_DistancePerItem for each stack index.
 */
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Camera following the top of the Tadasana tower, pulling back as the stack grows.
    /// </summary>
    public class TowerFollowCamera : MonoBehaviour
    {
        [SerializeField] private Transform m_Target;
        [SerializeField] private float m_DistancePerItem = 1.0f;
        [SerializeField] private float m_FollowSpeed = 2.0f;
        private Vector3 m_PositionOffset;
        private int m_StackIndex;

        /// <summary>
        /// The offset is captured only when the first non-null target arrives; later targets reuse
        /// it.
        /// </summary>
        public void SetTarget(Transform target, int stackIndex)
        {
            if (m_Target == null && target != null)
            {
                m_PositionOffset = this.transform.position - target.position;
            }

            m_Target = target;
            m_StackIndex = stackIndex;
        }

        void Start()
        {
            if (m_Target == null)
            {
                return;
            }

            m_PositionOffset = this.transform.position - m_Target.position;
        }

        void LateUpdate()
        {
            if (m_Target == null)
            {
                return;
            }

            // Example: offset (0,2,-4), index 3 and distance 1 put the goal 3 units further back
            // along the offset's direction.
            Vector3 wanted = m_Target.position + m_PositionOffset + m_PositionOffset.normalized * m_DistancePerItem * m_StackIndex;
            // Clamping the factor makes a long frame snap to the goal instead of overshooting it.
            this.transform.position = Vector3.Lerp(this.transform.position, wanted, Mathf.Clamp01(m_FollowSpeed * Time.deltaTime));
        }
    }
}
