/*
 * A camera image effect that draws light rays with a two-pass shader. Pass 0 can downsample the
 * frame into a temporary texture. The light's screen position and the ray parameters are then set,
 * and pass 1 draws the source to the destination, reading rays from the downsampled or full image.
 * The shader is looked up by name if none is assigned, Start disables the component on unsupported
 * hardware, and a material is created on each enable and destroyed on disable.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/ImageEffects/LightrayEffect")]
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class LightrayEffect : MonoBehaviour
    {
        public Shader           m_effectShader = null;

        private Material        m_effectMaterial;

        [Range(0, 4)]
        public int m_downsampleCount = 2;
        [Range(-1, 2)]
        public float m_screenLightU = 0.5f;
        [Range(-1, 2)]
        public float m_screenLightV = 0.7f;
        [Range(0, 1)]
        public float m_rayDensity = 0.3f;
        [Range(0, 1)]
        public float m_rayWeight = 0.3f;
        [Range(0, 1)]
        public float m_rayDecay = 0.75f;
        [Range(0, 1)]
        public float m_rayIntensity = 0.35f;

        protected virtual void Awake()
        {
            if (m_effectShader == null) {
                // The lookup runs only when no shader was assigned in the inspector.
                m_effectShader = Shader.Find ("ValedoHome/ImageEffect/Lightrays");
            }
        }

        protected virtual void Start()
        {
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
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes, so
            // it is destroyed explicitly in OnDisable.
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
            RenderTexture downsample = null;
            // A count of zero skips downsampling, and the full-size source feeds the rays.
            if (m_downsampleCount > 0) {
                // The filter mode is restored after the blit, so later users of the source see it
                // unchanged.
                FilterMode prevFilterMode = source.filterMode;
                source.filterMode = FilterMode.Bilinear;

                // Each shift halves the size: 1920x1080 with a count of 2 gives 480x270.
                downsample = RenderTexture.GetTemporary( source.width >> m_downsampleCount, source.height >> m_downsampleCount, 0, source.format );
                downsample.filterMode = FilterMode.Bilinear;

                Graphics.Blit(source, downsample, m_effectMaterial, 0);

                source.filterMode = prevFilterMode;
            }
            // Light position in screen UVs; the -1 to 2 range lets the light sit off screen.
            m_effectMaterial.SetVector ("_ScreenLightUVs", new Vector4 (m_screenLightU, m_screenLightV, 0.0f, 0.0f));
            m_effectMaterial.SetVector ("_RayValues", new Vector4 (m_rayDensity, m_rayWeight, m_rayDecay, m_rayIntensity));
            m_effectMaterial.SetTexture ("_LightRaySource", (downsample != null) ? downsample : source);
            Graphics.Blit( source, destination, m_effectMaterial, 1 );
            if( downsample != null )
            {
                // Released every frame back to the temporary pool.
                RenderTexture.ReleaseTemporary( downsample );
            }
        }
    }
}
