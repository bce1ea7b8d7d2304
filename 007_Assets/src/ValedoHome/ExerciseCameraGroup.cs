/*
 * Holds one camera per camera mode, indexed by the mode's integer value, and keeps at most one of
 * them active. ActivateCameraForMode activates the matching camera, deactivates the rest and
 * remembers it. DeactivateCameras turns every camera off and clears the remembered one.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/ExerciseCameraGroup")]
    public class ExerciseCameraGroup : MonoBehaviour
    {
        [SerializeField]
        [AutoSizeArrayByEnum(typeof(ExerciseManager.CameraModeType))]
        private Camera[] m_cameras = new Camera[Enum.GetValues( typeof( ExerciseManager.CameraModeType ) ).Length];
        private Camera m_activeCamera;

        public void DeactivateCameras()
        {
            // The loop runs to the enum count rather than the array length, so every slot must
            // hold a camera or this throws.
            for (int modeIndex = 0; modeIndex < Enum.GetValues( typeof( ExerciseManager.CameraModeType ) ).Length; ++modeIndex)
            {
                m_cameras[modeIndex].gameObject.SetActive( false );
            }
            m_activeCamera = null;
        }

        public void ActivateCameraForMode( ExerciseManager.CameraModeType cameraMode )
        {
            for (int modeIndex = 0; modeIndex < Enum.GetValues( typeof( ExerciseManager.CameraModeType ) ).Length; ++modeIndex)
            {
                // A camera's slot index must equal its mode's integer value.
                if (modeIndex == (int)cameraMode)
                {
                    m_cameras[modeIndex].gameObject.SetActive( true );
                    m_activeCamera = m_cameras[modeIndex];
                }
                else
                {
                    m_cameras[modeIndex].gameObject.SetActive( false );
                }
            }
        }

        public Camera GetActiveCamera()
        {
            return m_activeCamera;
        }
    }
}
