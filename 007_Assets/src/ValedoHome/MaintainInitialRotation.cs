using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Restores the initial rotation when it was changed. 
    /// Useful for effects that get their orientation through a parent transform node.
    /// </summary>
    [AddComponentMenu("ValedoHome/Effects/3DEffects/MaintainInitialRotation")]
    public class MaintainInitialRotation : MonoBehaviour
    {
        Quaternion m_initialRotation;

        protected virtual void Awake()
        {
            // This is the world rotation, so any rotation coming from a parent is undone.
            m_initialRotation = transform.rotation;
        }

        protected virtual void Update()
        {
            // Reapplied every frame. Position still follows the parent.
            transform.rotation = m_initialRotation;
        }
    }
}
