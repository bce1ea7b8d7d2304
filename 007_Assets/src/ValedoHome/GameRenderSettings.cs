using UnityEngine;

namespace ValedoHome {

	/// Sets up custom render settings for the game. Applied data based on a RenderValues
    /// object per level.
	[ AddComponentMenu( "ValedoHome/Rendering/GameRenderSettings" ) ]
	[ ExecuteInEditMode ]
	[ RequireComponent( typeof( Camera ) ) ]
	public class GameRenderSettings : MonoBehaviour {

		/// <summary>
		/// Render settings.
		/// </summary>
        [ System.Serializable ]
        public class RenderValues {
			
			[ Range( 0.0f, 1.0f ) ]
			public float m_curveZStart = 0.356f;
			[ Range( 0.0f, 30.0f ) ]
			public float m_curveZFactor = 3.8f;
			public float m_curveAmount = -200.0f;
			
			public bool m_fogEnabled = true;
			public Texture2D m_fogRampTexture = null;
			
			[ SerializeField ]
			public float[] m_layerCullDistances = new float[32];
		}
		
		/// <summary>
		/// The settings. Values are cached on the model so they can be restored at runtime.
		/// Hit "Fixup" should this property be null.
		/// </summary>
		[ SerializeField ]
		public RenderValues m_renderValues = new RenderValues();
		
		/// <summary>
		/// Fixup this instance. If the values don't exist, assign them to defaults.
		/// </summary>
		public void Fixup() {
			// A null or empty list becomes 32 zeros, one per layer, matching the camera's
			// per-layer array.
			if ( m_renderValues.m_layerCullDistances == null || m_renderValues.m_layerCullDistances.Length == 0 ) {
				m_renderValues.m_layerCullDistances = new float[32];
			}
		}
		
		private bool m_dirtyValues;
		
		/// <summary>
		/// Force data set into the shader and vars.
		/// </summary>
		public void MarkDirty() {
			m_dirtyValues = true;
		}
		
		private static GameRenderSettings ms_current = null;
		
		/// <summary>
		/// Gets the current.
		/// </summary>
		public static GameRenderSettings Current { get { return ms_current; } }
	
		/// <summary>
		/// Clears the current settings when the application quits.
		/// </summary>
		protected virtual void OnApplicationQuit () {
			// Clears the static so a new session starts with no current instance and the first
			// cull pushes the values.
			ms_current = null;
		}

		/// <summary>
		/// Applies the settings before the camera culls the scene.
		/// </summary>
		protected virtual void OnPreCull () {
			// Values are pushed only when this instance takes over as current or MarkDirty was
			// called.
			bool needsToUpdate = ms_current != this || m_dirtyValues;

			ms_current = this;

			// Runs on every cull so the cull distance list is never null or empty before it is
			// read.
			Fixup();
			// Only run if it has -not- got the data set.
			if ( !needsToUpdate ) {
				return;
			}
			
			Shader.SetGlobalFloat( "_CurveZStart", m_renderValues.m_curveZStart );
			Shader.SetGlobalFloat( "_CurveZFactor", m_renderValues.m_curveZFactor );
			Shader.SetGlobalFloat( "_CurveAmount", m_renderValues.m_curveAmount );
			
			// Force the native fog system off to avoid conflicts.
			if ( RenderSettings.fog ) {
				// The native fog is switched off whenever it is found on; fog is supplied through
				// the custom globals below.
				RenderSettings.fog = false;
			}

			Shader.SetGlobalFloat( "_CustomFogEnabled", m_renderValues.m_fogEnabled ? 1.0f : 0.0f );
			Shader.SetGlobalTexture( "_CustomFogRamp", m_renderValues.m_fogRampTexture );
			
			// The loop runs over the camera's array length, so m_layerCullDistances must hold at
			// least that many entries.
			float[] cachedLayerCullDistances = camera.layerCullDistances;
			for ( int i = 0; i < cachedLayerCullDistances.Length; ++i ) {
				if ( cachedLayerCullDistances[i] != m_renderValues.m_layerCullDistances[i] ) {
					// Then reassign the entire array to make it stick.
					camera.layerCullDistances = m_renderValues.m_layerCullDistances;
					break;
				}
			}

			// Cleared only after every global is set, so an early exception leaves the values
			// marked dirty.
			m_dirtyValues = false;
		}
	}
}
