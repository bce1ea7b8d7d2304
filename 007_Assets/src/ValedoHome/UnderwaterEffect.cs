/*
 * A camera image effect that distorts the screen in a single shader draw. Each frame it passes a
 * time-offset texture, a time scale, and X and Y amplitudes scaled to the screen size. The shader
 * is looked up by name if none is assigned, Start disables the component when image effects or the
 * shader are unsupported, and a material is created on enable and destroyed on disable.
 */
using UnityEngine;

namespace ValedoHome
{
    [ExecuteInEditMode]
    [AddComponentMenu("ValedoHome/Effects/ImageEffects/UnderwaterEffect")]
    [RequireComponent(typeof(Camera))]
    public class UnderwaterEffect : MonoBehaviour
    {
        public Shader                 m_effectShader = null;
        /// <summary>
        /// Bound to the shader every frame in OnRenderImage.
        /// </summary>
        public Texture2D              m_timeOffsetTexture = null;

        private Material              m_effectMaterial;
        private int                   m_propertyID_Amplitude;
        private int                   m_propertyID_TimeOffset;
        private int                   m_propertyID_TimeScale;

        /// <summary>
        /// Amplitudes are fractions of the screen size, converted to pixels in OnRenderImage.
        /// </summary>
        [Range(0.001f, 0.3f)]
        public float m_amplitudeX = 0.05f;
        [Range(0.001f, 0.3f)]
        public float m_amplitudeY = 0.05f;
        [Range(0.0f, 100.0f)]
        public float m_timeScale = 0.5f;

        protected virtual void Awake()
        {
            if( m_effectShader == null )
            {
                m_effectShader = Shader.Find( "ValedoHome/ImageEffect/Underwater" );
            }
        }

        protected virtual void Start()
        {
            // IDs are cached here because OnRenderImage sets these properties every frame.
            m_propertyID_Amplitude = Shader.PropertyToID( "_Amplitude" );
            m_propertyID_TimeOffset = Shader.PropertyToID( "_TimeOffsetTex" );
            m_propertyID_TimeScale = Shader.PropertyToID( "_TimeScale" );

            // Disable if we don't support image effects
            if( !SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures )
            {
                // Setting enabled to false runs OnDisable, which destroys the material made in
                // OnEnable.
                enabled = false;
                return;
            }

            // Disable if we don't support the required shaders
            if( m_effectShader == null || !m_effectShader.isSupported )
            {
                enabled = false;
                return;
            }
        }

        protected virtual void OnEnable()
        {
            m_effectMaterial = new Material( m_effectShader );
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes, so
            // OnDisable destroys it explicitly.
            m_effectMaterial.hideFlags = HideFlags.HideAndDontSave;
        }

        protected virtual void OnDisable()
        {
            if( m_effectMaterial != null )
            {
                DestroyImmediate( m_effectMaterial );
                m_effectMaterial = null;
            }
        }

        protected virtual void OnRenderImage( RenderTexture source, RenderTexture destination )
        {
            m_effectMaterial.SetTexture( m_propertyID_TimeOffset, m_timeOffsetTexture );
            // Example: 0.05 on a 1920x1080 screen gives 96 and 54.
            m_effectMaterial.SetVector( m_propertyID_Amplitude, new Vector4(m_amplitudeX*Screen.width, m_amplitudeY*Screen.height, 0.0f, 0.0f) );
            m_effectMaterial.SetFloat( m_propertyID_TimeScale, m_timeScale );
            // With no pass index given, every pass of the material runs.
            Graphics.Blit( source, destination, m_effectMaterial );
        }
    }
}
