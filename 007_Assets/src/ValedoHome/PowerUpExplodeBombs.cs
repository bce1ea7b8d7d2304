/*
 * An explosion that grows over m_maxTime. While the component is enabled, each frame asks
 * GameplayManager to explode bombs within a radius around this transform, and that radius grows
 * linearly to m_maxRange.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpExpolde")]
    public class PowerUpExplodeBombs : PowerUpBase
    {
        float m_triggeredTime = 0;
        public float m_maxTime = 2.0f;
        public float m_maxRange = 200.0f;
        // Use this for initialization
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        /// <summary>
        /// Hole-in-the-wall groups count half the bombs, using integer division, and side-camera
        /// groups count none. Five or more bombs give 1 and exactly four give 0.5; for example, 9
        /// bombs halve to 4 and give 0.5.
        /// </summary>
        public override float Priority()
        {
            int numOfBombs = GameplayManager.Instance.NumberOfBombs();
            if (ExerciseManager.Instance.CurrentExerciseGroupData().m_holeInTheWall)
            {
                if (ExerciseManager.Instance.CurrentExerciseGroupData().m_cameraMode == ExerciseManager.CameraModeType.Side)
                {
                    numOfBombs = 0;
                }
                else
                {
                    numOfBombs /= 2;
                }
            }
            if (numOfBombs > 3)
            {
                if (numOfBombs > 4)
                {
                    return 1f;
                }
                return 0.5f;
            }
            return 0f;
        }
        public override void TriggerPowerUp()
        {
            base.TriggerPowerUp();
            this.enabled = true;
            m_triggeredTime = 0;
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            m_triggeredTime += Time.deltaTime;
            // Clamping on the last frame makes its call use the full m_maxRange. With the
            // defaults, the radius after 1 s is 1/2 × 200 = 100.
            if (m_triggeredTime > m_maxTime)
            {
                m_triggeredTime = m_maxTime;
                this.enabled = false;
            }
            float distance = m_triggeredTime / m_maxTime * m_maxRange;
            GameplayManager gm = GameplayManager.Instance;
            gm.ExplodeBombsInRange(this.transform.position, distance);
        }
    }
}
