using UnityEngine;

namespace ValedoHome{

	/// Provides simple animation of texture images through script. Requires that shaders
	/// use texture atlases, set up in a grid with a number of rows a number of columns.
	/// So, in each cell of the atlas texture is a frame of animation, counting down from
	/// perhaps from the top or bottom. Those values are chosen based on the atlas texture
	/// image properties.
	[AddComponentMenu("ValedoHome/Rendering/AnimatedTPageMaterialTexture")]
	public class AnimatedTPageMaterialTexture : MonoBehaviour {

        /// The material to target and animate. Assumes it already supports texture atlases.
        public Material m_material;
        /// An optional texture setting to set in the material. If not defined then the
        /// default——by name——will be set.
        public string m_texture = string.Empty;

        /// How may animation frames to advance on per second.
        public float m_fps = 30.0f;
        /// The frame index used to cycle over the texture atlas. Starts counting at the
        /// minor x axis value of the atlas texture and proceeds to the maximum x axis value.
        /// Starts at the minor y axis value and finishes with the maximum y axis value.
        /// What values these axes represent depend on the texture engine. Usually, it takes
        /// the top left corner of the texture as the start, and goes to the bottom right.
        /// This class was designed to replicate that behaviour.
        private int m_frameIndex;

        /// The number of columns in the texture atlas.
        [Range(1.0f, 16.0f)]
        public int m_xTiles = 1;
        /// The number of rows in the texture atlas.
        [Range(1.0f, 16.0f)]
        public int m_yTiles = 1;

        // Cache the original tiling and offset of the texture.
        private Vector2 m_initialScale;
        private Vector2 m_initialOffset;

        /// <summary>
        /// Reused every frame to hold the tile scale and offset being applied.
        /// </summary>
        private Vector2 m_currentScale;
        private Vector2 m_currentOffset;

        /// Start animating.
        protected virtual void OnEnable()
        {
            // Without an explicit material, the renderer's shared material is animated, which
            // affects all users of it.
            if (m_material == null && renderer != null)
            {
                m_material = renderer.sharedMaterial;
            }

            if (m_material != null)
            {
                // An empty texture name means the material's main texture is targeted throughout,
                // both here and in NextFrame and OnDisable.
                if (string.IsNullOrEmpty(m_texture))
                {
                    // Cached before any frame is applied, so OnDisable can restore the untouched
                    // tiling and offset.
                    m_initialScale = m_material.mainTextureScale;
                    m_initialOffset = m_material.mainTextureOffset;
                }
                else
                {
                    m_initialScale = m_material.GetTextureScale(m_texture);
                    m_initialOffset = m_material.GetTextureOffset(m_texture);
                }

                // Each enable restarts from the first tile.
                m_frameIndex = 0;
                NextFrame();
                float time = (1.0f / m_fps);
                InvokeRepeating("NextFrame", time, time);
            }
        }

        /// Stop animating and restore the original tiling/offset.
        protected virtual void OnDisable()
        {
            // The timer is stopped first, so a pending NextFrame cannot overwrite the restored
            // values.
            CancelInvoke("NextFrame");
            if (m_material != null)
            {
                if (string.IsNullOrEmpty(m_texture))
                {
                    m_material.mainTextureScale = m_initialScale;
                    m_material.mainTextureOffset = m_initialOffset;
                }
                else
                {
                    m_material.SetTextureScale(m_texture, m_initialScale);
                    m_material.SetTextureOffset(m_texture, m_initialOffset);
                }
            }
        }

        /// The frame animation model depends on the ordering of the atlas texture. Currently
        /// the operation takes the last frame index and applies the texture scale and 
        /// texture offset to the material. The co-orindates are set in relation to the
        /// top left of the image, which would have a value of (0,0), the bottom left (0,1),
        /// the top right (1,0) and the bottom right (1,1). The co-orindates increment along
        /// the x and then the y axis. This means the grid slice size of the texture atlas
        /// has to be divided accordingly. The texture offset values submitted to the
        /// material need to be lowered accordingly (by flipping them negatively). Sets
        /// a new offset to the material.
		private void NextFrame () {
            // Wraps the ever-growing frame count onto the grid; a 4x2 atlas has 8 tiles, so frame
            // 9 shows tile 1.
            int tileIndex = m_frameIndex % (m_xTiles * m_yTiles);
            // Tiles run left to right, then row by row; tile 5 in a 4-column grid is column 1, row
            // 1.
            int columnIndex = tileIndex % m_xTiles;
            int rowIndex = tileIndex / m_xTiles;

            // Big note here — in the ValedoHome pipeline the textures at the the Flash
            // level, built out of the animations, have a top left coordinate of (0,0).
            // Unity, however, has a bottom left of (0,0). Hence a y flip.
            m_currentScale.Set( 1.0f / m_xTiles, 1.0f / m_yTiles );
            // Row 0 maps to the top band; with 4 rows, row 0 gives a y offset of 0.75 and row 3
            // gives 0.
            m_currentOffset.Set( columnIndex / (float) m_xTiles, (m_yTiles - rowIndex - 1.0f) / m_yTiles );
			
			// Must target the same texture slot that OnEnable cached, or the restore would miss
			// it.
			if ( string.IsNullOrEmpty( m_texture ) ) {
				m_material.mainTextureScale = m_currentScale;
			    m_material.mainTextureOffset = m_currentOffset;
			} else {
				m_material.SetTextureScale( m_texture, m_currentScale );
				m_material.SetTextureOffset( m_texture, m_currentOffset );
			}

            // Advance to the next frame.
            m_frameIndex++;
		}
	}
}
