/*
 * An instant shield for the player. Awake disables the component because there is no per-frame
 * work.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/MainGame/PowerUps/PowerUpShield")]
    public class PowerUpShield : PowerUpBase
    {
        protected virtual void Awake()
        {
            this.enabled = false;
        }

        /// <summary>
        /// Bombs are counted as in the explode power-up: halved with integer division in
        /// hole-in-the-wall groups and zero with the side camera. One such bomb halves to 0 and
        /// gives priority 0. Priority is also 0 when the player already has a shield or when 60 s
        /// or less remain; otherwise it is 1.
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
            if (numOfBombs == 0)
            {
                return 0f;
            }
            if (Player.Instance.HasShield())
            {
                return 0f;
            }
			if (GameplayManager.Instance.GetTimeLeft() > 60)
			{
            	return 1f;
			}
			return 0f;
        }

        public override void TriggerPowerUp()
        {
            base.TriggerPowerUp();
            Player player = Player.Instance;
            player.SetShield(true, false, false);
        }
    }
}
