/*
 * Moves the object toward m_targetPos at m_speed units per second, in local or world space as
 * useLocal chooses, and snaps exactly onto the target once it is within one frame's step.
 */
using UnityEngine;
namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/MoveToPoint")]
    public class MoveToPoint : MonoBehaviour
    {
        public float m_speed = 0.25f;
        public Vector3 m_targetPos;
        public bool useLocal;
		protected virtual void Update()
        {
            Vector3 diff;

            if (useLocal)
            {
                diff = m_targetPos - transform.localPosition;
            }
            else
            {
                diff = m_targetPos - transform.position;
            }
            

            // Optimsation, don't move unless you need to
            float sqrMag = diff.sqrMagnitude;
            float maxStep = m_speed * Time.deltaTime;
            // Compares squared lengths to avoid a square root; e.g. at speed 0.25 and a 0.02 s
            // frame the step is 0.005. A larger gap moves by 0.005 along diff, and a smaller one
            // snaps to the target.
            if (sqrMag > maxStep * maxStep)
            {
                if (useLocal)
                {
                    transform.localPosition += diff * (maxStep / Mathf.Sqrt(sqrMag));
                }
                else
                {
                    transform.position += diff * (maxStep / Mathf.Sqrt(sqrMag));
                }
            }
            else
            {
                if (useLocal)
                {
                    transform.localPosition = m_targetPos;
                }
                else
                {
                    transform.position = m_targetPos;
                }
            }


        }
    }
}
