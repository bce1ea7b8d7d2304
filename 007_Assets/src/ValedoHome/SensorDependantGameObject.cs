using UnityEngine;

namespace ValedoHome
{
    /// Used for FRE so that certain game objects/components appear once there is a valid
    /// user.
    [AddComponentMenu("ValedoHome/Misc/SensorDependantGameObject")]
    public class SensorDependantGameObject : MonoBehaviour {

        /// GameObjects to be enabled after the first sensor has been added/have a valid user.
        public GameObject[] m_objectsToEnable = new GameObject[] {};
        /// GameObjects to be disabled after the first sensor has been added/have a valid user.
        public GameObject[] m_objectsToDisable = new GameObject[] {};

        /// Used to set up the initially correct state.
        protected virtual void Start () {
            CheckStatus();
        }

        /// Used to set up the initially correct state. May be useful in the Edit view.
        protected virtual void OnEnable () {
            CheckStatus();
        }

        /// <summary>
        /// Polled every frame, so the objects follow the profile as it is loaded, changed or
        /// cleared.
        /// </summary>
        protected virtual void Update () {
            CheckStatus();
        }
        
        /// Enables/Disables the references game objects based on the state of the game.
        private void CheckStatus () {
            // A valid user needs a manager, an active profile and a profile that is not a trial
            // user; any missing piece counts as no user.
            bool sensorsHaveValidUser = SaveGameManager.Instance != null 
            && SaveGameManager.Instance.ActiveSaveProfile != null 
            && !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;
            
            for(int i = 0; i < m_objectsToEnable.Length; i++) {
                GameObject obj = m_objectsToEnable[i];
                // Empty slots in the list are skipped.
                if (obj == null) {
                    continue;
                }
                // SetActive is called only when the state differs, avoiding repeated activation
                // callbacks every frame.
                if (obj.activeSelf != sensorsHaveValidUser) {
                    obj.SetActive(sensorsHaveValidUser);
                }
            }
            
            for(int i = 0; i < m_objectsToDisable.Length; i++) {
                GameObject obj = m_objectsToDisable[i];
                if (obj == null) {
                    continue;
                }
                // The inverse of the list above: these are active only while there is no valid
                // user.
                if (obj.activeSelf == sensorsHaveValidUser) {
                    obj.SetActive(!sensorsHaveValidUser);
                }
            }
        }
    }
}
