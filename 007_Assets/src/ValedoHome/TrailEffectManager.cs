/*
 * Controls emission of a trail particle system on the same object. Width sets the particle start
 * size and an emission rate derived from difficulty. Each LateUpdate stops emission while the game
 * is paused, or while the path of the player's animated snitch has two or more next paths;
 * otherwise it starts emission after a one-second delay. The isPlaying flag keeps start and stop
 * from repeating their work.
 */
using UnityEngine;
using System.Collections;

namespace ValedoHome
{
    [RequireComponent (typeof(ParticleSystem))]
    public class TrailEffectManager : MonoBehaviour
    {
        private ParticleSystem m_ParticleSystem;
        /// <summary>
        /// Starts true so that StopPlaying in Awake actually turns emission off.
        /// </summary>
        private bool isPlaying = true;
      
        public float Width
        {
            get
            {
                if (m_ParticleSystem != null) {
                    return m_ParticleSystem.startSize;
                }
                // Returns 1 when no particle system is attached.
                return 1;
            }

            set
            {
                if (m_ParticleSystem != null && m_ParticleSystem.startSize != value)
                {
                    m_ParticleSystem.startSize = value;
                    // The rate is recomputed only when the size changes: a difficulty of 3 gives
                    // 0.5 + 1.5 = 2.0.
                    m_ParticleSystem.emissionRate = 0.5f + GameplayManager.Instance.CurrentDifficulty / 2f;
                }
            }
        }

        void Awake()
        {
            // This is the particle system shortcut property of the GameObject.
            m_ParticleSystem = gameObject.particleSystem;

            StopPlaying();
        }   

        void LateUpdate()
        {
            if (Global.IsPaused())
            {
                StopPlaying();
            }
            
            if (Player.Instance.m_animatedSnitch != null) {
                Path path = Player.Instance.m_animatedSnitch.m_path;
                if (path != null) {                 
                    if (path.m_nextPath.Length >= 2) {
                        StopPlaying();
                    }
                    else {
                        // Emission begins one second later, through the coroutine's wait.
                        StartCoroutine(StartPlaying());
                    }
                }
            }
        }

        public IEnumerator StartPlaying()
        {
            if (m_ParticleSystem != null && !isPlaying) {
                yield return new WaitForSeconds(1f);    
                m_ParticleSystem.enableEmission = true;
                isPlaying = true;
            }            
        }

        public void StopPlaying()
        {
			if (m_ParticleSystem != null && isPlaying) {
                m_ParticleSystem.enableEmission = false;
                isPlaying = false;
            }
        }
    }
}
