/*
 * Desaturates a camera's rendered image by blitting it through a material built from a grayscale
 * shader, passing the current saturation to the shader's _Saturation property every frame.
 * Saturation can be set directly or moved toward a target at a fixed rate per second in Update,
 * and setting it directly cancels any animation in progress. The material is created in OnEnable
 * and destroyed in OnDisable. Start turns the component off when image effects or the shader are
 * unsupported.
 */
using UnityEngine;

/// <summary>
/// Camera image effect that desaturates the picture: saturation 1 is full colour, 0 is grey.
/// </summary>
[AddComponentMenu("ValedoHome/Effects/ImageEffects/GrayscaleEffect")]
[RequireComponent(typeof(Camera))]
public class GrayscaleEffect : MonoBehaviour
{
    public Shader           m_effectShader = null;
    public float            m_animateSpeed = 2.0f;      // saturation change per second in AnimateTo

    private Material        m_effectMaterial;
    private float           m_saturation = 1.0f;
    private float           m_targetSaturation = 1.0f;
    private bool            m_animating;

    public float saturation
    {
        get { return m_saturation; }
        set { m_saturation = value; m_animating = false; }
    }

    public void AnimateTo( float targetSaturation )
    {
        // Targets outside 0..1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        m_targetSaturation = Mathf.Clamp01( targetSaturation );
        m_animating = true;
    }

    protected virtual void Awake()
    {
        if( m_effectShader == null )
        {
            // The shader is looked up by name only when none was assigned in the Inspector.
            m_effectShader = Shader.Find( "ValedoHome/ImageEffect/Grayscale" );
        }
    }

    protected virtual void Update()
    {
        if( m_animating )
        {
            // At the default speed of 2 and 60 frames per second, each step is about 0.033, so
            // going from 1 to 0 takes half a second. MoveTowards never overshoots, so the equality
            // test on the next line ends the animation exactly at the target.
            m_saturation = Mathf.MoveTowards( m_saturation, m_targetSaturation, m_animateSpeed * Time.deltaTime );
            m_animating = m_saturation != m_targetSaturation;
        }
    }

    protected virtual void Start()
    {
        // Disable if we don't support image effects or the shader
        if( !SystemInfo.supportsImageEffects || m_effectShader == null || !m_effectShader.isSupported )
        {
            enabled = false;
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
        m_effectMaterial.SetFloat( "_Saturation", m_saturation );
        Graphics.Blit( source, destination, m_effectMaterial );
    }
}
