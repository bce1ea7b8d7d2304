/*
 * A base component for effects that caches every EffectBase in its own hierarchy, including itself
 * and inactive children, and fans enable and intensity calls out to them. Intensity is a stored
 * value that subclasses act on. The curve variants first map a raw parameter through an
 * overridable function, which clamps to 0–1 by default.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu( "" )]
    public class EffectBase : MonoBehaviour
    {
        protected EffectBase[] m_effects = new EffectBase[0];
        protected float m_intensity = 1.0f;

        protected virtual void Awake()
        {
            InitialiseIfRequired();
        }

        private void InitialiseIfRequired()
        {
            // The cache is filled only while empty, and each recursive method calls this too, so
            // those methods work even before Awake has run.
            if( m_effects.Length == 0 )
            {
                // The result includes this component itself, so recursive calls also reach this
                // object; passing true includes inactive children.
                m_effects = GetComponentsInChildren<EffectBase>( true );
            }
        }

        public virtual void EnableEffect( bool enabled )
        {
            // Only activation happens here; passing false leaves the GameObject as it is, so
            // overrides decide what disabling means.
            if( enabled && !gameObject.activeSelf )
            {
                gameObject.SetActive( enabled );
            }
        }
        public virtual void EnableEffectRecursive( bool enabled )
        {
            InitialiseIfRequired();
            for( int i = 0; i < m_effects.Length; ++i )
            {
                EffectBase effect = m_effects[i];
                if( effect != null )
                    effect.EnableEffect( enabled );
            }
        }

        public virtual void SetEffectIntensity( float intensity )
        {
            m_intensity = intensity;
        }
        public virtual float GetEffectIntensity()
        {
            return m_intensity;
        }
        /// <summary>
        /// Used for any specialist intensity calculations.
        /// </summary>
        protected virtual float GetEffectIntensityFromCurve( float parameter )
        {
            // Example: 1.4 maps to 1 and -0.2 maps to 0.
            return Mathf.Clamp01( parameter );
        }
        public void SetEffectIntensityRecursive(float intensity)
        {
            InitialiseIfRequired();
            for( int i = 0; i < m_effects.Length; ++i )
            {
                EffectBase effect = m_effects[i];
                if( effect != null )
                    effect.SetEffectIntensity( intensity );
            }
        }

        public void SetEffectIntensityFromCurve( float parameter )
        {
            // Both calls are virtual, so a subclass's curve and intensity overrides both apply.
            float intensity = GetEffectIntensityFromCurve( parameter );
            SetEffectIntensity( intensity );
        }
        public void SetEffectIntensityFromCurveRecursive( float parameter )
        {
            InitialiseIfRequired();
            for( int i = 0; i < m_effects.Length; ++i )
            {
                EffectBase effect = m_effects[i];
                // Each effect maps the same raw parameter through its own curve override.
                if( effect != null )
                    effect.SetEffectIntensityFromCurve( parameter );
            }
        }
    }
}
