/*
 * Emits a one-off burst from each configured particle system. One shared scale value is mapped by
 * each entry onto its own emission range.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	public class ScalableParticleSystemBurst : MonoBehaviour
	{
        [Serializable]
        private class ParticleSystemScaleParameters
        {
            [SerializeField]
            public ParticleSystem particleSystem;
            [SerializeField]
            public float startScale;
            [SerializeField]
            public float endScale = 1f;
            [SerializeField]
            public bool exponentialScale;
            [SerializeField]
            public float minBurstEmission;
            [SerializeField]
            public float maxBurstEmission;


            private float GetLocalScaleForTotalScale(float totalScale)
            {
                return Mathf.Clamp01((totalScale - this.startScale) / (this.endScale - this.startScale));
            }

            /// <summary>
            /// Below startScale nothing is emitted. Otherwise the scale is normalised over
            /// startScale..endScale, optionally squared, and used to lerp the count. Example: range
            /// 0..1 and emission 5..25 at scale 0.5 emit 15, or 10 when exponential.
            /// </summary>
            public void Burst(float scale)
            {
                if (scale < this.startScale)
                {
                    return;
                }

                scale = this.GetLocalScaleForTotalScale(scale);

                if (this.exponentialScale)
                {
                    scale = scale * scale;
                }

                this.particleSystem.Emit(Mathf.RoundToInt(Mathf.Lerp(this.minBurstEmission, this.maxBurstEmission, scale)));
            }
        }

	    [SerializeField]
	    private ParticleSystemScaleParameters[] m_particleSystemsToScale;

        public void Burst(float scale)
        {
            // Each entry decides for itself, so one call may fire only some of the systems.
            for (int i = 0; i < m_particleSystemsToScale.Length; ++i)
            {
                this.m_particleSystemsToScale[i].Burst(scale);
            }
        }
	}
}
