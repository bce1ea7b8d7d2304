/*
 * Plays a one-shot sound through AudioController at a chosen moment: on enable, disable or start,
 * or when a reference point first comes within range. Proximity is checked every frame and fires
 * once per entry, rearming only after the point leaves. Sounds play with this transform unless
 * detaching is requested, and OnDisable playback is always detached. Scene unload and application
 * quit blank the sound name, so later OnDisable calls play nothing.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/AudioTrigger")]
    public class AudioTrigger : MonoBehaviour
    {
        public enum TriggerType
        {
            OnEnable,
            OnDisable,
            OnProximity,
            OnStart,
        }
        [SerializeField] private TriggerType m_triggerType = TriggerType.OnEnable;

        [SerializeField] private string m_triggerSound = string.Empty;
        /// <summary>
        /// The radius is in world units and is compared squared against the distance.
        /// </summary>
        [SerializeField] private float m_triggerRange = 5f;
        /// <summary>
        /// This is optional; when it is empty, the main camera's position is used.
        /// </summary>
        [SerializeField] private Transform m_triggerPoint = null;
        [SerializeField] private bool m_detachSoundOnPlay = false;

        /// <summary>
        /// Remembers whether the point was inside on the previous frame, so the sound fires only on
        /// entering.
        /// </summary>
        private bool m_inRange = false;

        private void Awake()
        {
            // Registered here and removed in OnDestroy, so the handler stays registered even while
            // the component is disabled.
            Global.m_onSceneUnloadCallbacks += OnSceneUnload;
        }

        private void Start()
        {
            if(m_triggerType == TriggerType.OnStart)
                PlaySound(false);
        }

        private void OnEnable()
        {
            if(m_triggerType == TriggerType.OnEnable)
                PlaySound(false);
        }

        private void OnDisable()
        {
            // Always played detached here, regardless of m_detachSoundOnPlay.
            if(m_triggerType == TriggerType.OnDisable)
                PlaySound(true);
        }

        private void OnDestroy()
        {
            Global.m_onSceneUnloadCallbacks -= OnSceneUnload;
        }

        private void OnApplicationQuit()
        {
            DisableSound();
        }

        public void OnSceneUnload()
        {
            DisableSound();
        }

        public void DisableSound()
        {
            // A null name turns every later PlaySound into a no-op.
            m_triggerSound = null;
        }

        private void Update()
        {
            if (m_triggerType == TriggerType.OnProximity)
            {
                Vector3 triggerPosition;
                if (m_triggerPoint != null )
                {
                    triggerPosition = m_triggerPoint.position;
                }
                else
                {
                    // In this case Camera.main must exist.
                    triggerPosition = Camera.main.transform.position;
                }
                // Example: a range of 5 compares against 25, so a point 4 units away (16) triggers
                // and one 6 units away (36) does not.
                float distSqr = ( triggerPosition - transform.position ).sqrMagnitude;
                if (distSqr <= m_triggerRange * m_triggerRange)
                {
                    if (m_inRange == false)
                    {
                        PlaySound(false);
                        m_inRange = true;
                    }
                }
                else if(m_inRange)
                {
                    // Leaving the range rearms the trigger for the next entry.
                    m_inRange = false;
                }
            }
        }

        private void PlaySound(bool detach)
        {
            if ( !string.IsNullOrEmpty( m_triggerSound ) )
            {
                if ( detach || m_detachSoundOnPlay )
                {
                    // play unparented so that the volume of the damping object is not affected
                    AudioController.Play( m_triggerSound, transform.position, null );
                }
                else
                {
                    // Played with this transform as its parent.
                    AudioController.Play( m_triggerSound, transform );
                }
            }
        }
    }
}
