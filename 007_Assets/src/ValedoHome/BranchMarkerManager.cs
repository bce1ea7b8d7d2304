/*
 * Drives one branch choice at a time through two BranchMarker objects. The regular one puts its
 * left and right markers at the branch positions, and the twist one keeps both markers on the
 * middle point. Activate decides which one is shown and records that in m_useTwist, which
 * HighlightNextPath and BranchChosen then follow. HighlightNextPath is called repeatedly with the
 * player's position to highlight the favoured side, playing a swap sound when the side changes,
 * and BranchChosen plays the pick effect and sound on the chosen side. Markers stay at zero scale
 * until SetBranchMarkerScale gives them a size.
 */
using UnityEngine;

namespace ValedoHome {
    public class BranchMarkerManager : MonoBehaviour {

        #region public vars
        #endregion

        #region private vars
        [SerializeField]
        private BranchMarker m_regularBranchmarker;
        [SerializeField]
        private BranchMarker m_twistBranchMarker;
        [SerializeField]
        private GameObject m_onChooseEffect;
        [SerializeField]
        private string m_onChooseSound = "fuel_circle_pickup";
        [SerializeField]
        private string m_swapSound = "go_beep";

        private bool m_isActive = false;
        private bool m_useTwist;
        /// <summary>
        /// Side last highlighted, which is null until the first highlight so that call always
        /// applies; nothing in this class resets it, so it keeps its value across Deactivate and
        /// Activate.
        /// </summary>
        private bool? m_leftActive;
        #endregion

        #region constructors
        #endregion

        #region unity functions
        #endregion

        #region public functions
        /// <summary>
        /// difficulty is only forwarded to BranchMarker.SetActive.
        /// </summary>
        public void Activate(Vector3 middlePosition, Vector3 leftPosition, Vector3 rightPosition, bool useTwist, int difficulty) {
            m_useTwist = useTwist;
            m_isActive = true;

            if (useTwist) {
                m_regularBranchmarker.SetActive(false, difficulty);
                m_twistBranchMarker.SetActive(true, difficulty);
                m_twistBranchMarker.SetPosition(middlePosition);
                // Twist mode ignores leftPosition and rightPosition, so both markers stay on the
                // middle point.
                m_twistBranchMarker.SetLeftPosition(Vector3.zero);
                m_twistBranchMarker.SetRightPosition(Vector3.zero);
                m_twistBranchMarker.SetScale(Vector3.zero);
            } else {
                m_regularBranchmarker.SetActive(true, difficulty);
                m_twistBranchMarker.SetActive(false, difficulty);
                m_regularBranchmarker.SetPosition(middlePosition);
                // Offsets are measured from the middle; e.g. middle (0,0,10) and left (-2,0,12)
                // give (-2,0,2).
                m_regularBranchmarker.SetLeftPosition(leftPosition - middlePosition);
                m_regularBranchmarker.SetRightPosition(rightPosition - middlePosition);
                // Zero scale keeps the markers collapsed until SetBranchMarkerScale is called.
                m_regularBranchmarker.SetScale(Vector3.zero);
            }
        }

        public void Deactivate() {
            m_isActive = false;
            m_regularBranchmarker.SetActive(false);
            m_twistBranchMarker.SetActive(false);
        }

        public bool IsActive() {
            return m_isActive;
        }

        /// <summary>
        /// Sets a uniform scale on both markers, whichever mode is active; 0 collapses them and
        /// also keeps HighlightNextPath from playing swap sounds.
        /// </summary>
        public void SetBranchMarkerScale(float scale) {
            Vector3 newScale = new Vector3(scale, scale, scale);
            m_regularBranchmarker.SetScale(newScale);
            m_twistBranchMarker.SetScale(newScale);
        }

        /// <summary>
        /// Compares squared distances, which avoids a square root, and a tie goes to the left side.
        /// </summary>
        public void HighlightNextPath(Vector3 playerPosition, float twist) {

            if (!m_isActive) {
                return;
            }

            float distSqrLeft = 0;
            float distSqrRight = 0; ;
            bool left = false;


            if (m_useTwist) {
                // Both twist markers share one point, so their distances are equal and twist alone
                // decides; e.g. twist 0.5 with distance 4 gives 3.5 for left against 4.5 for
                // right, so left wins, a negative twist picks right and zero picks left.
                distSqrLeft = Vector3.SqrMagnitude(m_twistBranchMarker.GetWorldLeftPosition() - playerPosition) - twist;
                distSqrRight = Vector3.SqrMagnitude(m_twistBranchMarker.GetWorldRightPosition() - playerPosition) + twist;

                if (distSqrLeft <= distSqrRight) {
                    left = true;
                }

                // Returns early while the favoured side is unchanged, so the highlight and sound
                // are not repeated every call.
                if (m_leftActive == left && m_leftActive != null) {
                    return;
                }

                m_leftActive = left;
                m_twistBranchMarker.HighLight(left);


                // The highlight is applied even when the marker is hidden or unscaled, but the
                // swap sound plays only when it is active with a positive x scale.
                if (!m_twistBranchMarker.IsActive() || m_twistBranchMarker.GetScale().x <= 0) {
                    return;
                }
                m_twistBranchMarker.PlaySound(m_swapSound, left);
            } else {
                distSqrLeft = Vector3.SqrMagnitude(m_regularBranchmarker.GetWorldLeftPosition() - playerPosition);
                distSqrRight = Vector3.SqrMagnitude(m_regularBranchmarker.GetWorldRightPosition() - playerPosition);

                if (distSqrLeft <= distSqrRight) {
                    left = true;
                }

                if (m_leftActive == left && m_leftActive != null) {
                    return;
                }

                m_leftActive = left;
                m_regularBranchmarker.HighLight(left);

                if (!m_regularBranchmarker.IsActive() || m_regularBranchmarker.GetScale().x <= 0) {
                    return;
                }

                m_regularBranchmarker.PlaySound(m_swapSound, left);
            }
        }

        /// <summary>
        /// Index 0 means left and any other index means right; the marker used follows the mode
        /// from the last Activate, whether or not the manager is still active.
        /// </summary>
        public void BranchChosen(int chosenBranchIndex) {
            bool left = false;

            if (chosenBranchIndex == 0) {
                left = true;
            }

            if (m_useTwist) {
                m_twistBranchMarker.PlayEffect(m_onChooseEffect, left);
                m_twistBranchMarker.PlaySound(m_onChooseSound, left);
            } else {
                m_regularBranchmarker.PlayEffect(m_onChooseEffect, left);
                m_regularBranchmarker.PlaySound(m_onChooseSound, left);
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
