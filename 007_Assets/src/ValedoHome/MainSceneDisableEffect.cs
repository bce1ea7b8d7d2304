/*
 * An EffectBase image effect that blurs and vignettes the camera image. It optionally downsamples
 * the frame, then runs alternating vertical and horizontal blur passes between two temporary
 * buffers, then composites with a vignette. Shader pass 0 downsamples, passes 1 and 2 blur, and
 * pass 3 composites. SetEffectIntensity scales both the blur size and the vignette. EnableEffect
 * also toggles the component, so recursive fades such as the pause fade can drive this effect.
 * Start caches the shader property IDs that OnRenderImage uses.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/ImageEffects/MainSceneDisableEffect")]
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class MainSceneDisableEffect : EffectBase
    {
        public Shader           m_effectShader = null;

        private Material        m_effectMaterial;
        private int             m_propertyID_BlurSize;
        private int             m_propertyID_VignetteIntensity;
        private int             m_propertyID_VignetteColour;

        [Range(0, 20)]
        public float m_vignetteIntensity = 3;
        public Color m_vignetteColour = Color.black;

        [Range(0, 2)]
        public int m_downsampleCount = 1;
        [Range(0, 10)]
        public float m_blurSize = 3.0f;
        [Range(1, 4)]
        public int m_blurIterations = 2;

        private float m_globalIntensityScale = 1.0f;
        
        protected virtual void Start()
        {
            // IDs are cached here and used by every OnRenderImage call, avoiding string lookups
            // each frame.
            m_propertyID_BlurSize = Shader.PropertyToID( "_BlurSize" );
            m_propertyID_VignetteIntensity = Shader.PropertyToID( "_VignetteIntensity" );
            m_propertyID_VignetteColour = Shader.PropertyToID( "_VignetteColour" );

            // Disable if we don't support image effects
            if( !SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures )
            {
                // The override disables the component; the base method alone would do nothing for
                // false.
                EnableEffect( false );
                return;
            }

            // Disable if we don't support the required shaders
            if( m_effectShader == null || !m_effectShader.isSupported )
            {
                EnableEffect( false );
                return;
            }
        }

        protected virtual void OnEnable()
        {
            m_effectMaterial = new Material( m_effectShader );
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
            // Computed even without downsampling, where a count of 0 gives full size; the blur
            // buffers use these sizes.
            int width = source.width >> m_downsampleCount;
            int height = source.height >> m_downsampleCount;

            RenderTexture blurSource = source;
            RenderTexture downsample = null;
            RenderTexture blurDest = null;
            if( m_downsampleCount > 0 )
            {
                source.filterMode = FilterMode.Bilinear;

                downsample = RenderTexture.GetTemporary( width, height, 0, source.format );
                downsample.filterMode = FilterMode.Bilinear;

                // Downsample to buffer
                Graphics.Blit( source, downsample, m_effectMaterial, 0 );

                blurSource = downsample;
            }

            if( m_blurIterations > 0 )
            {
                // Without downsampling, a buffer of the same name is still allocated as the second
                // ping-pong target.
                if( downsample == null )
                {
                    downsample = RenderTexture.GetTemporary( width, height, 0, source.format );
                    downsample.filterMode = FilterMode.Bilinear;
                }
                
                blurDest = RenderTexture.GetTemporary( width, height, 0, source.format );
                blurDest.filterMode = FilterMode.Bilinear;
                // The first target must differ from the blur source: after downsampling the source
                // is downsample, so blurDest is written; otherwise downsample is written.
                RenderTexture currBuffer = (blurSource != downsample) ? downsample : blurDest;

                // Equals 1/2^count, so the blur size stays the same relative to the screen: a
                // count of 1 gives 0.5.
                float scale = 1.0f / (1.0f * (1 << m_downsampleCount));
                for( int i = 0; i < m_blurIterations; ++i )
                {
                    // Each iteration widens the blur by one. Example: size 3, count 1 and
                    // intensity 1 give 1.5, then 2.5.
                    m_effectMaterial.SetFloat( m_propertyID_BlurSize, ((m_blurSize * scale) + (i * 1.0f)) * m_globalIntensityScale );

                    // Vertical blur pass
                    Graphics.Blit( blurSource, currBuffer, m_effectMaterial, 1 );
                    blurSource = currBuffer;
                    // Flips to the other buffer; the one about to be overwritten has its old
                    // contents discarded.
                    currBuffer = (currBuffer != downsample) ? downsample : blurDest;
                    currBuffer.DiscardContents();

                    // Horizontal blur pass
                    Graphics.Blit( blurSource, currBuffer, m_effectMaterial, 2 );
                    blurSource = currBuffer;
                    currBuffer = (currBuffer != downsample) ? downsample : blurDest;
                    currBuffer.DiscardContents();
                }
            }

            // Now perform the composite pass
            m_effectMaterial.SetFloat( m_propertyID_VignetteIntensity, m_vignetteIntensity * m_globalIntensityScale );
            m_effectMaterial.SetColor( m_propertyID_VignetteColour, m_vignetteColour );
            // Composites from whichever buffer holds the last blur result.
            Graphics.Blit( blurSource, destination, m_effectMaterial, 3 );

            // Both temporaries are released only after the composite has read from them.
            if( downsample != null ) 
            {
                RenderTexture.ReleaseTemporary( downsample );
            }
            if( blurDest != null )
            {
                RenderTexture.ReleaseTemporary( blurDest );
            }
        }

        public override void EnableEffect( bool enabled )
        {
            base.EnableEffect( enabled );

            // Disabling the component stops OnRenderImage and runs OnDisable, which destroys the
            // material.
            this.enabled = enabled;
        }
        public override void SetEffectIntensity( float intensity )
        {
            base.SetEffectIntensity( intensity );

            // Use intensity for simple scaling of effect
            m_globalIntensityScale = Mathf.Clamp01( intensity );
        }
    }
}
