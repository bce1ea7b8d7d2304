/*
 * Animates the snitch. Each frame it ramps a movement factor, counts down a temporary mood,
 * advances a one-second spin of the core and drives random blinks. Then, only while unpaused and
 * after the game has started, it turns the top and bottom from torso and pelvis sensor angles
 * normalised by the player's range of motion. GameModeManagerTwist reads GetSpin to pace its
 * rounds and sets m_blockMovement and the moods.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/SnitchGame/SnitchControls")]
    public class SnitchControls : MonoBehaviour
    {

        private Quaternion m_sensorTorsoRot = Quaternion.identity;
        private Quaternion m_sensorPelvisRot = Quaternion.identity;

        private Vector3 m_sensorTorsoEuler;
        private Vector3 m_sensorPelvisEuler;

        /// <summary>
        /// Movement factor in 0..1 that scales every sensor tilt. It moves 4 per second toward 0
        /// while m_blockMovement is set and toward 1 otherwise, so a full change takes 0.25 s.
        /// </summary>
        private float m_currentMovement = 0;

        public GameObject m_core;
        public GameObject m_top;
        public GameObject m_bottom;

        public bool m_blockMovement = true;
        public GameObject m_face;
        public GameObject[] m_mouth = new GameObject[3];
        public GameObject m_blink;

        private bool m_blinkState = false;
        private float m_blinkTime = 5;

        /// <summary>
        /// Seconds into the current spin. From 0 to 1 the core makes one full turn, and above 1 it
        /// rests at zero rotation.
        /// </summary>
        private float m_spinTime = 0;

        // Use this for initialization
        protected virtual void Start()
        {
            // Parenting the bottom under the core makes it turn with the spin.
            m_bottom.transform.parent = m_core.transform;
            SetMood(Mood.Neutral);
        }

        private float GetNormalisedSensorAngle(ExerciseManager.SensorInputAxis axis)
        {

            float angle = SensorManager.Instance.GetRawAngle(axis);
            RangeOfMotion rom = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROM(axis.m_sensorType, true);
            int romAngleIndex = (int)axis.m_sensorAxis;
            float boundAngle;
            // Divides by the player's maximum for that axis when the angle is not negative, and by
            // the negated minimum otherwise. Example: a maximum of 40 and a raw angle of 20 give
            // 0.5.
            if (angle >= 0)
            {
                boundAngle = rom.m_maxAngles[romAngleIndex];
            }
            else
            {
                boundAngle = -rom.m_minAngles[romAngleIndex];
            }
            return angle / boundAngle;
        }

        public enum Mood { Happy, Neutral, Sad }

        private Mood m_mood = Mood.Happy;
        private Mood m_tempMood = Mood.Happy;

        /// <summary>
        /// While this is at least 0 a temporary mood is shown. Below 0, SetMood shows its mood at
        /// once.
        /// </summary>
        private float m_tempMoodTime = -1;

        private void ShowMood(Mood mood)
        {
            int mouthIndex = 0;
            switch (mood)
            {
                case Mood.Happy:
                    mouthIndex = 0;
                    break;
                case Mood.Neutral:
                    mouthIndex = 1;
                    break;
                case Mood.Sad:
                    mouthIndex = 2;
                    break;
            }

            // Exactly one of the three mouths is active.
            m_mouth[0].gameObject.SetActive(mouthIndex == 0);
            m_mouth[1].gameObject.SetActive(mouthIndex == 1);
            m_mouth[2].gameObject.SetActive(mouthIndex == 2);
        }

        public void SetMood(Mood mood)
        {
            m_mood = mood;
            if (m_tempMoodTime < 0)
            {
                ShowMood(mood);
            }
        }

        public void SetTempMood(Mood mood, float time)
        {
            m_tempMood = mood;
            m_tempMoodTime = time;
            if (m_tempMoodTime >= 0.0f)
            {
                ShowMood(m_tempMood);
            }
        }

        public void StartSpin()
        {
            // Restarts only a spin past halfway. Clamp01 minus one gives 0 for a finished spin, or
            // -0.3 from 0.7, in which case the counter needs 1.3 s to pass 1.
            if (m_spinTime > 0.5f)
            {
                m_spinTime = Mathf.Clamp01(m_spinTime) - 1.0f;
            }
        }

        public float GetSpin()
        {
            return m_spinTime;
        }

        // Update is called once per frame
        protected virtual void Update()
        {

            float frameTime = Time.deltaTime;
            m_currentMovement = Mathf.Clamp01(m_currentMovement + frameTime * (m_blockMovement ? -4 : 4));

            if (m_tempMoodTime >= 0.0f)
            {
                m_tempMoodTime -= frameTime;
                if (m_tempMoodTime < 0.0f)
                {
                    ShowMood(m_mood);
                }
            }

            m_spinTime += frameTime;
            if (m_spinTime > 1.0f)
            {
                m_core.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            else
            {
                m_core.transform.localRotation = Quaternion.Euler(0, -m_spinTime * 360, 0);
            }

            // A blink shows while the timer is in (0, 0.1). When the timer is about to cross 0, it
            // restarts at 4 to 6 s 70% of the time. Otherwise it runs on, shows a second blink in
            // (-0.6, -0.5) and restarts below -1.
            if (m_blinkTime > 0.0f && (m_blinkTime - frameTime) <= 0.0f && Random.Range(0.0f, 1.0f) > 0.3f)
            {
                m_blinkTime = Random.Range(4.0f, 6.0f);
            }

            m_blinkTime -= frameTime;
            if (m_blinkTime < -1.0f)
            {
                m_blinkTime = Random.Range(4.0f, 6.0f);
            }

            bool blinkNow = false;
            if (m_blinkTime > 0 && m_blinkTime < 0.1f)
            {
                blinkNow = true;
            }
            if (m_blinkTime > -0.6f && m_blinkTime < -0.5f)
            {
                blinkNow = true;
            }

            if (m_blinkState != blinkNow)
            {
                m_blink.SetActive(blinkNow);
                m_blinkState = blinkNow;
            }

            // Everything above runs even while paused. The sensor steering below does not.
            if (Global.IsPaused() || !GameplayManagerGeneric.Instance.HasGameStarted())
            {
                return;
            }
            
            SensorManager sensorManager = SensorManager.Instance;

            // At a normalised angle of 1 and full movement, torso tilts reach 50 degrees and
            // pelvis tilts 30. The minus signs set each axis's direction.
            float torsoZDeviation = -GetNormalisedSensorAngle(sensorManager.m_torsoZAxis) * 50 * m_currentMovement;
            float torsoYDeviation = -GetNormalisedSensorAngle(sensorManager.m_torsoYAxis) * 50 * m_currentMovement;
            float torsoXDeviation = GetNormalisedSensorAngle(sensorManager.m_torsoXAxis) * 50 * m_currentMovement;

            float pelvisZDeviation = GetNormalisedSensorAngle(sensorManager.m_pelvisZAxis) * 30 * m_currentMovement;
            float pelvisYDeviation = -GetNormalisedSensorAngle(sensorManager.m_pelvisYAxis) * 30 * m_currentMovement;
            float pelvisXDeviation = GetNormalisedSensorAngle(sensorManager.m_pelvisXAxis) * 30 * m_currentMovement;

            var mode = ExerciseManager.Instance.CurrentExerciseMode;

            // Only SpecialSnitchGame4 updates the stored angles. In other modes the last values
            // are applied again.
            switch (mode)
            {

                case ExerciseManager.ExerciseMode.SpecialSnitchGame4:
												m_sensorTorsoEuler.Set(torsoXDeviation, torsoYDeviation, torsoZDeviation);
												m_sensorPelvisEuler.Set(pelvisXDeviation, pelvisYDeviation, pelvisZDeviation);
													
                    break;
            }

            m_sensorTorsoRot.eulerAngles = m_sensorTorsoEuler;
            m_sensorPelvisRot.eulerAngles = m_sensorPelvisEuler;

            if (m_top != null)
            {
                m_top.transform.localRotation = m_sensorTorsoRot;
            }

            if (m_bottom != null)
            {
                m_bottom.transform.localRotation = m_sensorPelvisRot;
            }
        }
    }
}
