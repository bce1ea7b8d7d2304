/*
 * Each frame, maps the alpha of a mesh renderer's material onto this object's particle emission
 * rate and start speed; Start caches both the material and the particle system.
 */
using UnityEngine;

[RequireComponent( typeof( ParticleSystem ) )]
public class MaterialBasedParticleChanger : MonoBehaviour {

	[SerializeField]
	private MeshRenderer m_MeshRenderer;
	
	[SerializeField]
	private int m_MinEmissionRate; 
    [SerializeField]
	private int m_MaxEmissionRate; 
    [SerializeField]
	private float m_MinSpeed; 
    [SerializeField]
	private float m_MaxSpeed; 
    [SerializeField]
	private float m_AlphaOffset;

    private Material m_Material;
    private ParticleSystem m_ParticleSystem;

    private void Start()
    {
		if(m_MeshRenderer == null) {
			Debug.LogError("MaterialBasedParticleChanger needs a mesh renderer!");
			return;
		}
		
		m_Material = m_MeshRenderer.material;
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        float alpha = m_Material.color.a - m_AlphaOffset;
        // Rescales alpha so the offset becomes zero, e.g. offset 0.2 and alpha 0.6 give 0.4 / 0.8
        // = 0.5, halfway between min and max; Lerp clamps, so alpha at or below the offset yields
        // the minimums.
        alpha /= 1.0f - m_AlphaOffset;

        m_ParticleSystem.emissionRate = Mathf.Lerp( m_MinEmissionRate, m_MaxEmissionRate, alpha );
        m_ParticleSystem.startSpeed = Mathf.Lerp( m_MinSpeed, m_MaxSpeed, alpha );
    }
}
