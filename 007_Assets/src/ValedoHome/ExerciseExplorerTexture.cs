/*
 * Places the current village group's explorer prefab under this object while the object is
 * enabled. The prefab is instantiated and parented here in OnEnable and destroyed in OnDisable,
 * except while the application is quitting.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ExerciseExplorerTexture")]
    public class ExerciseExplorerTexture : MonoBehaviour
    {
        /// <summary>
        /// Set by OnApplicationQuit so that OnDisable skips Destroy during shutdown.
        /// </summary>
        private bool m_shuttingDown = false;
        private GameObject m_prefabRoot = null;

        protected virtual void OnEnable()
        {
            if (ExerciseManager.Instance == null)
            {
                return;
            }

            GameObject prefab = ExerciseManager.Instance.CurrentVillageGroupData().m_explorerPrefab;
            if (prefab != null)
            {
                m_prefabRoot = Instantiate(prefab) as GameObject;
                if (m_prefabRoot != null)
                {
                    // Setting the parent keeps the world pose, so the local transform is reset to
                    // put the instance at this object's origin with unit scale.
                    m_prefabRoot.transform.parent = transform;
                    m_prefabRoot.transform.localPosition = Vector3.zero;
                    m_prefabRoot.transform.localRotation = Quaternion.identity;
                    m_prefabRoot.transform.localScale = Vector3.one;
                }
            }
        }

        protected virtual void OnApplicationQuit()
        {
            m_shuttingDown = true;
        }

        protected virtual void OnDisable()
        {
            if (!m_shuttingDown && m_prefabRoot != null)
            {
                Destroy(m_prefabRoot);
                m_prefabRoot = null;
            }
        }
    }
}
