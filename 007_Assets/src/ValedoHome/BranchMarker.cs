/*
 * Controls a pair of left and right branch markers under one parent object. The parent can be
 * shown or hidden, placed and scaled, and each marker can be offset, highlighted, and used as the
 * spot for a spawned effect or a positional sound. SetActive must run before the per-marker
 * methods, because it fills the active marker references they read, and those references are null
 * until then.
 */
using UnityEngine;

namespace ValedoHome {
    public class BranchMarker : MonoBehaviour {
        #region public vars
        #endregion

        #region private vars

        [SerializeField]
        private GameObject m_leftMarker;
        [SerializeField]
        private GameObject m_rightMarker;

        /// <summary>
        /// Markers that positioning, highlighting, effect and sound calls act on; they are assigned
        /// only in SetActive, which points them at m_leftMarker and m_rightMarker.
        /// </summary>
        private GameObject m_activeLeftMarker;
        private GameObject m_activeRightMarker;

        /// <summary>
        /// Both arrays must hold four assigned objects, because SetScale walks all four indices of
        /// each.
        /// </summary>
        [SerializeField, FixedSizeArray(4)]
        private GameObject[] m_leftMarkerDifficulty = new GameObject[4];
        [SerializeField, FixedSizeArray(4)]
        private GameObject[] m_rightMarkerDifficulty = new GameObject[4];
        #endregion


        #region constructors
        #endregion

        #region unity functions
        #endregion

        #region public functions

        /// <summary>
        /// Shows or hides the whole parent object, then points the active references at the two
        /// base markers.
        /// </summary>
        public void SetActive(bool active, int difficulty = 1) {


            gameObject.SetActive(active);
            m_activeLeftMarker = m_leftMarker;
            m_activeRightMarker = m_rightMarker;

        }

        public bool IsActive() {

            return gameObject.activeSelf;
        }

        public void SetPosition(Vector3 position) {
            transform.position = position;
        }

        /// <summary>
        /// The offset is relative to this object's transform, so the manager passes the branch
        /// position minus the middle position.
        /// </summary>
        public void SetLeftPosition(Vector3 position) {
            m_activeLeftMarker.transform.localPosition = position;
        }

        public void SetRightPosition(Vector3 position) {
            m_activeRightMarker.transform.localPosition = position;
        }

        /// <summary>
        /// Returns the marker's world position as Unity computes it from the full transform
        /// hierarchy.
        /// </summary>
        private Vector3 GetPositon(bool left) {
            if (left) {
                return m_activeLeftMarker.transform.position;
            } else {
                return m_activeRightMarker.transform.position;
            }
        }

        /// <summary>
        /// Adds the stored local offset directly to this object's position, without applying its
        /// scale or rotation; e.g. parent at (0,0,10) with offset (-2,0,2) gives (-2,0,12).
        /// </summary>
        public Vector3 GetWorldLeftPosition() {
            return transform.position + m_activeLeftMarker.transform.localPosition;
        }

        public Vector3 GetWorldRightPosition() {
            return transform.position + m_activeRightMarker.transform.localPosition;
        }

        /// <summary>
        /// Applies one scale to the parent, both base markers and all eight difficulty markers; a
        /// zero scale, which the manager sets on activation, collapses them.
        /// </summary>
        public void SetScale(Vector3 scale) {
            transform.localScale = scale;
            m_leftMarker.transform.localScale = scale;
            m_rightMarker.transform.localScale = scale;


            for (int i = 0; i < 4; i++) {
                m_leftMarkerDifficulty[i].transform.localScale = scale;
                m_rightMarkerDifficulty[i].transform.localScale = scale;
            }
        }

        public Vector3 GetScale() {
            return transform.localScale;
        }

        /// <summary>
        /// Recolours every renderer under the two active markers: the chosen side becomes fully
        /// opaque white and the other side white at 35% alpha.
        /// </summary>
        public void HighLight(bool left) {
            Renderer[] activeRenderer, passiveRenderer;
            if (left) {
                activeRenderer = m_activeLeftMarker.GetComponentsInChildren<Renderer>();
                passiveRenderer = m_activeRightMarker.GetComponentsInChildren<Renderer>();
            } else {
                passiveRenderer = m_activeLeftMarker.GetComponentsInChildren<Renderer>();
                activeRenderer = m_activeRightMarker.GetComponentsInChildren<Renderer>();
            }

            foreach (Renderer r in activeRenderer) {
                r.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }

            foreach (Renderer r in passiveRenderer) {
                r.material.color = new Color(1.0f, 1.0f, 1.0f, 0.35f);
            }

        }

        /// <summary>
        /// Spawns a copy of the effect at the chosen marker, using the parent's rotation; a null
        /// effect does nothing.
        /// </summary>
        public void PlayEffect(GameObject effect, bool left) {
            if (effect != null) {
                Vector3 position = GetPositon(left);
                Instantiate(effect, position, transform.rotation);
            }
        }

        /// <summary>
        /// Null or empty names are skipped; otherwise the sound is requested at the chosen marker's
        /// world position.
        /// </summary>
        public void PlaySound(string soundName, bool left) {
            if (!string.IsNullOrEmpty(soundName)) {
                Vector3 position = GetPositon(left);
                AudioController.Play(soundName, position, null);
            }
        }
        #endregion

        #region protected functions
        #endregion

        #region private functions
        #endregion

        #region event functions
        #endregion

        #region utility classes
        #endregion



    } //end of class

} //end of namespace
