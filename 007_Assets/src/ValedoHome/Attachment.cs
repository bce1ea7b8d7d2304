using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// A prop attached to an avatar (the chair for sitting exercises) that is shown only when the exercise needs it
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Generic/Attachment")]
    public class Attachment : MonoBehaviour
    {
        /// <summary>
        /// Shows or hides the attachment
        /// </summary>
        /// <param name="enable">Whether the attachment should be shown</param>
        public void SetEnableState(bool enable)
        {
            // Deactivating the GameObject also stops this component's own updates, so showing it
            // again has to be called from elsewhere.
            gameObject.SetActive(enable);
        }
    }
}
