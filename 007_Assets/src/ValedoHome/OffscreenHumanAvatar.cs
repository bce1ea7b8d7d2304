using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Generic/OffscreenHumanAvatar")]
    public class OffscreenHumanAvatar : MonoBehaviour
    {
        public enum Mode
        {
            Stretch,
            Tutorial,
            Calibration,
            Fixed
        };

        public Mode m_mode = Mode.Fixed;
        public GameObject m_3DObject;

        public GameObject[] m_synced3DObjects = new GameObject[0];

        public AnimationClip m_animClip;
        public bool m_isTutorialAvatar;
        /// <summary>
        /// Used as the index into the village group's m_calibrateAnim in Calibration mode.
        /// </summary>
        public int m_calibrateStage = 0; // ranges from 0 (stand still) to 3 (foward lean)
        public Attachment m_chair;
        public bool m_animateDuringPause;

        public Transform m_attachCameraToTransform;
        /// <summary>
        /// Indexed by the group's m_tutorialAvatarCameraIndex. An index at or past the length
        /// leaves the camera where it is.
        /// </summary>
        public Transform[] m_tutorialAttachCameraPoints = new Transform[4];
        public Vector3 m_attachCameraRotationOffset;

        public GameObject m_tablet;

        public GameObject m_hipBar;

        [HideInInspector]
        public bool m_animPaused = false;

        /// <summary>
        /// The current exercise group data
        /// </summary>
        private ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;

        /// <summary>
        /// The name of th currently playing animation
        /// </summary>
        private string m_animName = string.Empty;

        /// <summary>
        /// The animations that apply to this avatar
        /// </summary>
        /// In STRETCH mode both the 3DObject and syncObjects, in the other modes just the 3DObject
        private Animation[] m_animations;

        #region Tutorial
        /// <summary>
        /// The number of animations in the current tutorial
        /// </summary>
        private int m_tutorialAnimClipCount = 0;
        /// <summary>
        /// The current tutorial animation clip being played
        /// </summary>
        private int m_tutorialAnimClipIndex = 0;
        /// <summary>
        /// The amount of time remaining until switching to the next tutorial
        /// animation
        /// </summary>
        private float m_tutorialAnimSwitchTimeRemaining = 0f;
        #endregion

        /// <summary>
        /// Whether the animation needs to be restarted
        /// </summary>
        private bool m_animNeedsReplaying = false;

        /// <summary>
        /// Whether the animation should be played forward or in reverse
        /// </summary>
        private bool m_animationReversed;

        /// <summary>
        /// The time since the animation was last updated, used to manually update normalized time
        /// </summary>
        private float m_timeAtLastUpdate;
        /// <summary>
        /// The amount of normailzed play time forward
        /// </summary>
        private float m_normalizedAnimTime;

        /// <summary>
        /// Whether the object has been started, used to determine whether onEnable should run
        /// </summary>
        private bool m_started = false;

        /// <summary>
        /// The amount of time in seconds that the application was paused for
        /// </summary>
        private float m_pauseTimeSeconds = -1;

        /// <summary>
        /// Unity calls OnEnable before Start, so the first activation happens here and not in
        /// OnEnable.
        /// </summary>
        protected virtual void Start()
        {
            m_started = true;
            Activate();
        }
        protected virtual void OnEnable()
        {
            // Only re-enables after Start has run reactivate; the first enable is left to Start.
            if (m_started)
            {
                Activate();
            }
        }
        /// <summary>
        /// Activates the game objects and the camera if needed
        /// This is called from onEnable or from start depending
        /// on what system is being used
        /// </summary>
        public void Activate()
        {
            // Before Start this does nothing, but data passed to SetExerciseGroupData is kept and
            // used by Start's activation.
            if (!m_started)
            {
                return;
            }

            // If the current exercise group data is not set, cache it for future activations
            if (m_exerciseGroupData == null)
            {
                // Fetched only when null, so data given through SetExerciseGroupData is not
                // overwritten. OnDisable clears it, so the next enable fetches the current group
                // again.
                m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
            }

            // Initialise for tutorial mode
            m_tutorialAnimClipCount = 0;

            // Setup based on the mode the avatar is rendering
            Transform attachTransform = null;
            Vector3 rotationOffset = Vector3.zero;
            switch(m_mode)
            {
                case Mode.Calibration:
                    {
                        ExerciseManager.VillageExerciseGroupTableEntry villageData = ExerciseManager.Instance.CurrentVillageGroupData();
                        m_animClip = villageData.m_calibrateAnim[m_calibrateStage];
                        m_3DObject.transform.localPosition = villageData.m_calibrateAvatarPosition;
                    }
                    break;
                case Mode.Tutorial:
                    {
                        m_tutorialAnimClipCount = m_exerciseGroupData.GetNoofTutorialAnimClips();
                        m_tutorialAnimClipIndex = 0;
                        m_animClip = m_exerciseGroupData.GetTutorialAnimClip(m_tutorialAnimClipIndex);

                        // If we have more than one animation clip in a tutorial we have to cycle
                        // over to the next one. This sets up that time
                        m_tutorialAnimSwitchTimeRemaining = (m_tutorialAnimClipCount <= 1 || m_animClip == null) ? 0f : m_animClip.length;

                        int cameraIndex = m_exerciseGroupData.m_tutorialAvatarCameraIndex;
                        if (cameraIndex < m_tutorialAttachCameraPoints.Length)
                        {
                            attachTransform = m_tutorialAttachCameraPoints[cameraIndex];
                        }
                        m_3DObject.transform.localPosition = new Vector3(0, m_exerciseGroupData.m_tutorialYOffset, 0);
                    }
                    break;
                case Mode.Stretch:
                    {
                        attachTransform = m_attachCameraToTransform;
                        rotationOffset = m_attachCameraRotationOffset;
                    }
                    break;
                case Mode.Fixed:
                    {
                        // We do no camera setup in fixed mode
                    }
                    break;
            }

            // Re-attach the camera
            if (attachTransform != null)
            {
                // The true argument includes inactive children. The camera is moved under
                // attachTransform, so later activations find it again only if that transform lies
                // inside this object's hierarchy.
                Camera camera = gameObject.GetComponentInChildren<Camera>(true);
                if (camera != null)
                {
                    camera.transform.parent = attachTransform;
                    camera.transform.localPosition = Vector3.zero;
                    camera.transform.localEulerAngles = rotationOffset;
                }
            }

            // Enable the chair depending on whether the exercise group needs it or not
            if (m_chair != null)
            {
                m_chair.SetEnableState(m_exerciseGroupData.m_villageGroup == ExerciseManager.VillageExerciseGroup.Sitting);
            }

            // Enable the tablet depending on whether the group uses it or not
            if (m_tablet != null)
            {
                // The tablet is shown only for the SpecialMiniSquat and SpecialMatch groups.
                if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat ||
                    ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
                {
                    m_tablet.SetActive(true);
                }
                else
                {
                    m_tablet.SetActive(false);
                }
            }

            // Determien whether the hip bar should be enabled or not
            if (m_hipBar != null)
            {
                ExerciseManager.SensorInputAxis sensorInputX, sensorInputY;
                bool useSensorX,useSensorY;

                if (m_exerciseGroupData.m_villageGroup == ExerciseManager.VillageExerciseGroup.Special)
                {
                    m_hipBar.SetActive(false);
                }
                else if (m_exerciseGroupData.IsCustomGameType())
                {
                    // Custom games always show the hip bar
                    m_hipBar.SetActive(true);
                }
                else
                {
                    sensorInputX = m_exerciseGroupData.m_sensorInputX;
                    sensorInputY = m_exerciseGroupData.m_sensorInputY;

                    // A side camera ignores the X sensor axis and a top-down camera ignores the Y
                    // axis. The bar is shown only if an axis still in use reads a Pelvis sensor.
                    useSensorX = m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.Side;
                    useSensorY = m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.TopDown;

                    // If the x-axis uses a Hip bar sensor then show the bar
                    if ((useSensorX       && sensorInputX.m_sensorType == ExerciseManager.SensorType.Pelvis) ||
                        (useSensorY       && sensorInputY.m_sensorType == ExerciseManager.SensorType.Pelvis))
                    {
                        m_hipBar.SetActive(true);
                    }
                    else
                    {
                        m_hipBar.SetActive(false);
                    }
                }
            }

            // Get any animations setup
            List<Animation> animations = new List<Animation>();
            // All modes have the 3DObject
            Animation anim = m_3DObject.GetComponent<Animation>();
            // m_3DObject must be assigned. If it has no Animation, this mode gets no animations at
            // all.
            if (anim != null)
            {
                animations.Add(anim);
            }
            // This avatar is playing an animation under user controls so synchronise another avatar
            switch(m_mode)
            {
                case Mode.Stretch:
                    {
                        for (int objectIndex = 0; objectIndex < m_synced3DObjects.Length; ++objectIndex)
                        {
                            GameObject syncObject = m_synced3DObjects[objectIndex];
                            anim = syncObject.GetComponent<Animation>();
                            if (anim != null)
                            {
                                animations.Add(anim);
                                // Only synced objects that carry an Animation are switched on
                                // here. OnDisable switches all of them off.
                                syncObject.SetActive(true);
                            }
                        }
                    }
                    break;
                default:
                    {
                        // do nothing
                    }break;
            }
            m_animations = animations.ToArray();

            // Play the animation
            m_animationReversed = false;
            m_timeAtLastUpdate  = Time.realtimeSinceStartup;
            // Always 0 here, because the direction was just reset to forward.
            m_normalizedAnimTime = m_animationReversed ? 1.0f : 0.0f;
            m_animNeedsReplaying = false;

            m_animName = m_animClip != null ? m_animClip.name : string.Empty;
            if (m_animClip != null)
            {
                for(int animIndex = 0; animIndex < m_animations.Length; ++animIndex)
                {
                    Animation ani = m_animations[animIndex];
                    // The clip must be registered in each Animation under its own name. Otherwise
                    // the state lookup returns null and the speed is left untouched.
                    ani.Play(m_animName);
                    AnimationState animState = ani[m_animName];
                    if (animState != null)
                    {
                        // Set the animation to play forward or backwards
                        if (m_animateDuringPause == false)
                        {
                            animState.normalizedTime = m_animationReversed ? 1.0f : 0.0f;
                            animState.speed = m_animationReversed ? -1.0f : 1.0f;
                        }
                        else
                        {
                            // Speed 0 stops Unity's scaled clock from moving the pose. Update then
                            // sets normalizedTime from realtimeSinceStartup, which keeps running
                            // when the time scale is 0.
                            animState.speed = 0;
                        }
                    }
                }
            }
        }
        protected virtual void OnDisable()
        {
            switch (m_mode)
            {
                case Mode.Stretch:
                    {
                        for (int objectIndex = 0; objectIndex < m_synced3DObjects.Length; ++objectIndex)
                        {
                            GameObject syncObject = m_synced3DObjects[objectIndex];
                            syncObject.SetActive(false);
                        }
                    }
                    break;
                default:
                    {

                    }
                    break;
            }

            // Clear out the exercise group data so it is updated when the animation starts again
            m_exerciseGroupData = null;
        }
        protected virtual void OnApplicationPause(bool pause)
        {
            // Record the time the application went to pause or record how long it was paused
            // for and remove it from animation time update
            if (pause)
            {
                // A value of -1 means no pause is recorded, so a resume without a matching pause
                // changes nothing.
                m_pauseTimeSeconds = Time.realtimeSinceStartup;
            }
            else if (m_pauseTimeSeconds >= 0.0f)
            {
                float applicationPauseTime = Time.realtimeSinceStartup - m_pauseTimeSeconds;
                m_pauseTimeSeconds = -1;
                // Shifting the last update time past the pause keeps the pause out of the next
                // frame's elapsed time. Example: last update at 99.98 s, paused at 100 s, resumed
                // at 130 s gives 129.98 s. A frame at 130.02 s then advances 0.04 s instead of
                // 30.04 s.
                m_timeAtLastUpdate += applicationPauseTime;
            }
        }

        /// <summary>
        /// Performs the per frame update for the avatar animation specific tasks
        /// </summary>
        protected virtual void Update()
        {
            // Enable the chair depending on whether the exercise group needs it or not
            if (m_chair != null)
            {
                // Applied every frame as well as in Activate. This needs m_exerciseGroupData,
                // which OnDisable clears and Activate restores.
                m_chair.SetEnableState(m_exerciseGroupData.m_villageGroup == ExerciseManager.VillageExerciseGroup.Sitting);
            }

            // If this is a tutorial and the current animation is over start
            // a new one unless we are playing a ping pong animation
            if (m_tutorialAnimSwitchTimeRemaining > 0)
            {
                // When real time drives the pose, the countdown uses RealTime.deltaTime as well,
                // so the switch stays in step with the animation.
                m_tutorialAnimSwitchTimeRemaining -= m_animateDuringPause ? RealTime.deltaTime : Time.deltaTime;
                if (m_tutorialAnimSwitchTimeRemaining <= 0f)
                {
                    // With ping-pong, each clip plays forward and then reversed before the index
                    // advances. Without it, every expiry moves to the next clip.
                    if (m_exerciseGroupData.DoTutorialAnimClipsPingPong() && !m_animationReversed)
                    {
                        m_animationReversed = true;
                        // Dont move to the next clips
                    }
                    else
                    {
                        // Reset the flag in case it was in ping pong mode and increment the index
                        m_animationReversed = false;
                        // The count is at least 2 here, because a nonzero switch time is only set
                        // when there is more than one clip. Example: index 2 of 3 wraps to 0.
                        m_tutorialAnimClipIndex = (m_tutorialAnimClipIndex + 1) % m_tutorialAnimClipCount;
                        m_animClip = m_exerciseGroupData.GetTutorialAnimClip(m_tutorialAnimClipIndex);
                    }

                    m_animName = m_animClip != null ? m_animClip.name : string.Empty;
                    m_tutorialAnimSwitchTimeRemaining = (m_tutorialAnimClipCount <= 1 || m_animClip == null) ? 0f : m_animClip.length;
                    m_animNeedsReplaying = true;
                }
            }

            // Update tutorial and calibration mode to use the real clock
            if (m_animClip != null && m_animNeedsReplaying)
            {
                // Reset and play the new animation
                m_timeAtLastUpdate = Time.realtimeSinceStartup;
                // A reversed play starts from the end, at normalized time 1.
                m_normalizedAnimTime = m_animationReversed ? 1.0f : 0.0f;
                m_animNeedsReplaying = false;

                for (int animIndex = 0; animIndex < m_animations.Length; ++animIndex)
                {
                    Animation ani = m_animations[animIndex];
                    ani.Play(m_animName);
                    AnimationState animState = ani[m_animName];
                    if (animState != null)
                    {
                        if (!m_animateDuringPause)
                        {
                            // Play the animation forwards or backwards
                            animState.normalizedTime = m_normalizedAnimTime;
                            animState.speed = m_animationReversed ? -1f : 1f;
                        }
                        else
                        {
                            // Zero the speed so normal time doesnt affect it
                            // and use the real time to drive the animation
                            animState.speed = 0.0f;
                        }
                    }
                }
            }

            // Play the avatar animation if not paused
            if (m_animateDuringPause && m_animClip != null)
            {
                float timeNow = Time.realtimeSinceStartup;
                float timeSinceLastCheck = timeNow - m_timeAtLastUpdate;
                // Updated even while m_animPaused is set, so the paused span is not played back
                // all at once on unpause.
                m_timeAtLastUpdate = timeNow;

                if (!m_animPaused)
                {
                    // Calculate the number of normalised time units passed
                    // Some animations are slower or faster than normal time so we have to handle
                    // That here too
                    float normalizedTimeUnitsPassedPerSecond = m_animClip.length > 0 ? 
                        ((m_animName == "miniSquat") ? 0.5f/m_animClip.length : 1.0f / m_animClip.length) : 
                        0.0f;
                    // Animations are playback forwards and backwards for tutorials and calibration so handle that here
                    if (m_animationReversed)
                    {
                        m_normalizedAnimTime -= timeSinceLastCheck * normalizedTimeUnitsPassedPerSecond;
                        // A loop is used because a long frame can cover more than one period.
                        // Clamping ends the loop, so a non-looping clip stops at 0.
                        while (m_normalizedAnimTime < 0)
                        {
                            // Loop the animation if it should be looped else clamp to zero
                            if (m_animClip != null && m_animClip.wrapMode == WrapMode.Loop)
                            {
                                m_normalizedAnimTime += 1.0f;
                            }
                            else
                            {
                                m_normalizedAnimTime = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        // Animation play forwards, animate until the normalized time has run past the
                        // end of the animation and then loop it back around return 0 or just play if 
                        // the animation should not be played until the end (loop) or clamp it to 1f 
                        // (play once and clamp).
                        m_normalizedAnimTime += timeSinceLastCheck * normalizedTimeUnitsPassedPerSecond;
                        while (m_normalizedAnimTime > 1.0f)
                        {
                            // Loop the animation if it should be looped else clamp to one
                            if (m_animClip != null && m_animClip.wrapMode == WrapMode.Loop)
                            {
                                // Example: 0.9 plus 0.3 s on a 2 s clip gives 1.05. A looping clip
                                // goes on from 0.05; any other clip holds at 1.
                                m_normalizedAnimTime -= 1.0f;
                            }
                            else
                            {
                                m_normalizedAnimTime = 1.0f;
                            }
                        }
                    }
                }

                for (int animIndex = 0; animIndex < m_animations.Length; ++animIndex)
                {
                    Animation ani = m_animations[animIndex];
                    AnimationState animState = ani[m_animName];
                    if (animState != null)
                    {
                        // Calculate the animation normalized time manually so we can control overriding
                        // the waking state and controlling the animation from code using the ping pong feature
                        animState.normalizedTime = m_normalizedAnimTime;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the animation has finished
        /// </summary>
        /// <returns>True if the animation has played for at least one full play through and has come to an end. False otherwise.</returns>
        public bool IsAnimFinished()
        {
            // A pending replay counts as not finished, even if the old time already reached its
            // end.
            if (m_animNeedsReplaying)
            {
                return false;
            }
            if (m_animClip == null)
            {
                return false;
            }

            // Reads the manually advanced time, which only moves when m_animateDuringPause is set;
            // otherwise it stays at its start value. A looping clip wraps back below 1, so it
            // reports finished only when the time lands exactly on 1.
            if (m_animationReversed)
            {
                return (m_normalizedAnimTime <= 0.0f);
            }
            else
            {
                return (m_normalizedAnimTime >= 1.0f);
            }
        }

        /// <summary>
        /// Sets a new animation clip for this avatar
        /// </summary>
        /// <param name="clip">The animation ro use for this avatar</param>
        public void SetAnimation(AnimationClip clip)
        {
            // Keeps the current direction, and the clip restarts on the next Update.
            m_animClip = clip;
            m_animName = m_animClip != null ? m_animClip.name : string.Empty;
            m_animNeedsReplaying = true;
            // Stops tutorial clip cycling, so the given clip is not replaced when the old
            // countdown expires.
            m_tutorialAnimSwitchTimeRemaining = 0f;
        }
        /// <summary>
        /// Sets a new exercise group data for this avatar
        /// </summary>
        /// <param name="exerciseGroupData">The exercise group data to use for this avatar</param>
        public void SetExerciseGroupData(ExerciseManager.ExerciseGroupTableEntry exerciseGroupData)
        {
            // Being non-null, this data survives Activate's fetch until OnDisable clears it.
            m_exerciseGroupData = exerciseGroupData;
            Activate();
        }
    }
}
