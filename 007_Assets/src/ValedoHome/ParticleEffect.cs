/*
 * Drives an attached particle system from an effect intensity. Awake records the system's emission
 * rate, start lifetime, size, speed and alpha as a baseline. Each SetEffectIntensity call then
 * either scales a value by its own curve at that intensity or restores the baseline, so repeated
 * calls never compound. Emission is switched on and off with the effect, and an optional curve can
 * replace the base mapping from parameter to intensity.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/3DEffects/ParticleEffect")]
    public class ParticleEffect : EffectBase
    {
        /// <summary>
        /// Each switch turns on scaling for one value and is paired with the curve that scales it.
        /// Only emission rate is scaled by default.
        /// </summary>
        [System.Serializable]
        public class ParticleIntensityControls
        {
            public bool m_emissionRate = true;
            public AnimationCurve m_emissionRateCurve;
            public bool m_lifetime = false;
            public AnimationCurve m_lifetimeCurve;
            public bool m_size = false;
            public AnimationCurve m_sizeCurve;
            public bool m_speed = false;
            public AnimationCurve m_speedCurve;
            public bool m_alpha = false;
            public AnimationCurve m_alphaCurve;
        }

        /// <summary>
        /// This inspector value is fed through the intensity mapping by OnValidate.
        /// </summary>
        [SerializeField]
        private float m_intensityParameter = default(float);
        [SerializeField]
        private bool m_useIntensityCurve;
        [SerializeField]
        private AnimationCurve m_intensityCurve;
        [SerializeField]
        private ParticleIntensityControls m_intensityControls;

        private ParticleSystem m_particleSystem;

        private struct ParticleInitialValues
        {
            public float m_emissionRate;
            public float m_lifetime;
            public float m_size;
            public float m_speed;
            public float m_alpha;
        }

        private ParticleInitialValues m_particleInitialValues;

        protected override void Awake()
        {
            base.Awake();
            m_particleSystem = GetComponent<ParticleSystem>();

            // Without a particle system, the baseline stays at zero and every particle step below
            // is skipped.
            if (m_particleSystem != null)
            {
                m_particleInitialValues.m_emissionRate = m_particleSystem.emissionRate;
                m_particleInitialValues.m_lifetime = m_particleSystem.startLifetime;
                m_particleInitialValues.m_size = m_particleSystem.startSize;
                m_particleInitialValues.m_speed = m_particleSystem.startSpeed;
                m_particleInitialValues.m_alpha = m_particleSystem.startColor.a;
            }
        }

        public override void EnableEffect(bool enabled)
        {
            base.EnableEffect(enabled);

            if (m_particleSystem)
            {
                m_particleSystem.enableEmission = enabled;
            }
        }

        public override void SetEffectIntensity(float intensity)
        {
            base.SetEffectIntensity(intensity);

            if (m_particleSystem != null)
            {
                // For example, a baseline emission of 20 with the curve giving 0.25 at this
                // intensity sets 5. Results below zero are clamped to 0.
                if (m_intensityControls.m_emissionRate)
                {
                    m_particleSystem.emissionRate = Mathf.Max(0.0f, m_particleInitialValues.m_emissionRate * m_intensityControls.m_emissionRateCurve.Evaluate(intensity));
                }
                else
                {
                    m_particleSystem.emissionRate = m_particleInitialValues.m_emissionRate;
                }

                if (m_intensityControls.m_lifetime)
                {
                    m_particleSystem.startLifetime = Mathf.Max(0.0f, m_particleInitialValues.m_lifetime * m_intensityControls.m_lifetimeCurve.Evaluate(intensity));
                }
                else
                {
                    m_particleSystem.startLifetime = m_particleInitialValues.m_lifetime;
                }

                if (m_intensityControls.m_size)
                {
                    m_particleSystem.startSize = Mathf.Max(0.0f, m_particleInitialValues.m_size * m_intensityControls.m_sizeCurve.Evaluate(intensity));
                }
                else
                {
                    m_particleSystem.startSize = m_particleInitialValues.m_size;
                }

                // Speed is the only scaled value left unclamped, so a curve that goes below zero
                // makes the start speed negative.
                if (m_intensityControls.m_speed)
                {
                    m_particleSystem.startSpeed = m_particleInitialValues.m_speed * m_intensityControls.m_speedCurve.Evaluate(intensity);
                }
                else
                {
                    m_particleSystem.startSpeed = m_particleInitialValues.m_speed;
                }

                // Alpha is clamped to 0–1. Only the alpha channel of the start color is replaced,
                // and its RGB is kept.
                if (m_intensityControls.m_alpha)
                {
                    Color color = m_particleSystem.startColor;
                    color.a = Mathf.Clamp01(m_particleInitialValues.m_alpha * m_intensityControls.m_alphaCurve.Evaluate(intensity));
                    m_particleSystem.startColor = color;
                }
                else
                {
                    Color color = m_particleSystem.startColor;
                    color.a = m_particleInitialValues.m_alpha;
                    m_particleSystem.startColor = color;
                }
            }
        }

        /// <summary>
        /// Uses the local curve only when it is both enabled and assigned; otherwise the base
        /// mapping is used.
        /// </summary>
        protected override float GetEffectIntensityFromCurve(float parameter)
        {
            if (m_useIntensityCurve && m_intensityCurve != null)
                return m_intensityCurve.Evaluate(parameter);

            return base.GetEffectIntensityFromCurve(parameter);
        }

        /// <summary>
        /// Runs in the editor whenever a serialized value changes, so changing m_intensityParameter
        /// previews the result. It can run before Awake, and the null checks on the particle system
        /// cover that case.
        /// </summary>
        protected virtual void OnValidate()
        {
            SetEffectIntensityFromCurveRecursive(m_intensityParameter);
        }
    }
}
