/*
 * Swaps in a randomly chosen mesh at start and forces the same index onto paired RandomMesh
 * components so linked parts match. The mesh goes to a MeshFilter if there is one, otherwise to a
 * SkinnedMeshRenderer.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/3DEffects/RandomMesh")]
    public class RandomMesh : MonoBehaviour
    {
        public Mesh[] m_meshes = new Mesh[0];
        public RandomMesh[] m_pairedRandomMeshes = new RandomMesh[0];

        /// <summary>
        /// m_selected stops a paired object's own Start from re-rolling after a partner has already
        /// chosen for it. m_selecting stops cycles, such as two objects listing each other, from
        /// recursing forever.
        /// </summary>
        private bool m_selected;
        private bool m_selecting;

        protected virtual void Start()
        {
            if (m_meshes.Length == 0)
            {
                return;
            }

            int randomIndex = m_meshes.Length != 1 ? Random.Range(0, m_meshes.Length) : 0;
            SelectMeshIndex(randomIndex, false);
        }

        private bool SelectMeshIndex(int meshIndex, bool force)
        {
            if ((!force && m_selected) || m_selecting)
            {
                return false;
            }

            // A partner with fewer meshes rejects the index without changing anything, so it keeps
            // its own choice or makes one later.
            if (meshIndex >= m_meshes.Length)
            {
                return false;
            }

            //Mesh filter
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                filter.sharedMesh = m_meshes[meshIndex];
            }
            else
            {
                //Skinned mesh renderer
                SkinnedMeshRenderer skinnedRenderer = GetComponent<SkinnedMeshRenderer>();
                if (skinnedRenderer != null)
                {
                    skinnedRenderer.sharedMesh = m_meshes[meshIndex];
                }
            }

            m_selected = true;
            m_selecting = true;

            //Apply to all paired effects
            for (int i = 0; i < m_pairedRandomMeshes.Length; i++)
            {
                if (m_pairedRandomMeshes[i] != null)
                {
                    m_pairedRandomMeshes[i].SelectMeshIndex(meshIndex, true);
                }
            }
            m_selecting = false;

            return true;
        }
    }
}
