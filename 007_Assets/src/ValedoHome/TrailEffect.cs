/*
 * Draws a trail as one mesh with two parts. The first part is a camera-facing diamond at every
 * draw point, in the first 4N vertices and 6N indices. The second is a round tube through the
 * points, stored after the diamonds with R vertices per ring. AddPoints fills a ring of
 * world-space draw points, and PreRenderTail rebuilds every vertex, colour and UV from them each
 * LateUpdate. OnEnable must run first, since it caches the transform and builds the mesh.
 */
using UnityEngine;
using UnityEngine.Serialization;




namespace ValedoHome
{
	[AddComponentMenu ("ValedoHome/Effects/3DEffects/TrailEffect")]
	public class TrailEffect : EffectBase
	{
		[Range (2, 500)]
		public int m_numOfDrawPoints = 100;
		[Range (2, 50)]
		public int m_numOfRibbonPoints = 10;
		/// <summary>
		/// Tube radius as a fraction of m_width, before the width curve and the pulse are applied.
		/// </summary>
		public float m_ribbonRadiusFraction = 0.3f;
		public float m_totalLength = 30.0f;
		public float m_width = 3.0f;
		public AnimationCurve m_redCurve = new AnimationCurve (new Keyframe (0f, 1f), new Keyframe (1f, 1f));
		public AnimationCurve m_greenCurve = new AnimationCurve (new Keyframe (0f, 1f), new Keyframe (1f, 1f));
		public AnimationCurve m_blueCurve = new AnimationCurve (new Keyframe (0f, 1f), new Keyframe (1f, 1f));
		/// <summary>
		/// How many times the texture's v range repeats over the full length of N points.
		/// </summary>
		[Range (1.0f, 100.0f)]
		public int m_numberOfVRepeats = 10;
		private float m_globalAlpha = 1.0f;

		public AnimationCurve m_alphaCurve;
		public AnimationCurve m_widthCurve;

		public bool m_hideTrailBeforeBranch = true;
		public GameObject m_reduceAlphaNearObject;
		[Range (0.0f, 1.0f)]
		public float m_nearObjectAlphaScale = 0.2f;

		[Range (1.0f, 100.0f)]
		public int m_ribbonPulseCount = 3;
		public float m_ribbonPulseRadius;
		[Range (1.0f, 100.0f)]
		public int m_particlePulseCount = 3;
		public float m_particlePulseRadius;
		public int m_particleRotationCount;
		public int m_ribbonRotationCount;

		float m_invNoofRibbonPointsMinusOne = 1.0f;
		float m_distanceBetweenDrawPoints;

		Vector3 m_forward = Vector3.forward;
		public Vector3 forward {
			get {
				return m_forward;
			}
			set {
				m_forward = Vector3.Normalize (value);
			}
		}

		Vector3[] m_drawPoints;
		Vector3[] m_drawPointsForward;
		Color32[] m_colors;
		Vector3[] m_vertices;
		Vector2[] m_uvs;
		int[] m_triangles;

		int m_drawPointStart;
		int m_activeDrawPoints;

		Mesh m_mesh;

		Vector3 m_localPosition;
		Quaternion m_localRotation;

		Vector3 m_prevPos;

		bool m_paused;

		int m_ribbonVertStart;
		int m_ribbonTriStart;
		int m_particleVertStart;
		int m_particleTriStart;
		
		bool m_addPoints = true;

		Transform m_transform;
		Camera m_overrideCamera;

		protected override void Awake ()
		{
			base.Awake ();

			m_distanceBetweenDrawPoints = m_totalLength / m_numOfDrawPoints;
			m_drawPoints = new Vector3[m_numOfDrawPoints];
			m_drawPointsForward = new Vector3[m_numOfDrawPoints];

			m_particleVertStart = 0;
			m_particleTriStart = 0;
			// Example: N 100 and R 10 give 400 diamond vertices plus 1,000 ring vertices. The
			// index count is 600 for the diamonds plus 99·9·6 = 5,346 for the tube quads between
			// rings.
			m_ribbonVertStart = m_numOfDrawPoints * 4;
			m_ribbonTriStart = m_numOfDrawPoints * 2 * 3;

			int totalNumOfVertices = (m_numOfDrawPoints * 4) + (m_numOfDrawPoints * m_numOfRibbonPoints);

			m_colors = new Color32[totalNumOfVertices];
			m_vertices = new Vector3[totalNumOfVertices];
			m_uvs = new Vector2[totalNumOfVertices];
			m_triangles = new int[(m_numOfDrawPoints * 2 * 3) + (m_numOfDrawPoints - 1) * ((m_numOfRibbonPoints - 1) * 2) * 3];

			m_localPosition = transform.localPosition;
			m_localRotation = transform.localRotation;
		}

		protected void OnEnable ()
		{
			m_transform = transform;
			m_prevPos = m_transform.position;
			// Runs on every enable: it rebuilds the mesh and re-anchors m_prevPos so the first
			// move is measured from here.
			m_invNoofRibbonPointsMinusOne = 1.0f / (m_numOfRibbonPoints - 1);

			MeshFilter trailMesh = gameObject.GetComponent<MeshFilter> ();
			if (trailMesh != null) {
				Vector3 point = m_transform.position;
				for (int i = 0; i < m_numOfDrawPoints; ++i) {
					int particleVertIndex = m_particleVertStart + i * 4;
					m_vertices [particleVertIndex] = point;
					m_vertices [particleVertIndex + 1] = point;
					m_vertices [particleVertIndex + 2] = point;
					m_vertices [particleVertIndex + 3] = point;
					
					m_colors [particleVertIndex] = new Color32 (255, 255, 255, 0);
					m_colors [particleVertIndex + 1] = new Color32 (255, 255, 255, 0);
					m_colors [particleVertIndex + 2] = new Color32 (255, 255, 255, 0);
					m_colors [particleVertIndex + 3] = new Color32 (255, 255, 255, (byte)Mathf.RoundToInt (255f * m_globalAlpha));
					
					m_uvs [particleVertIndex] = new Vector2 (0.5f, 0.5f);
					m_uvs [particleVertIndex + 1] = new Vector2 (0.5f, 1f);
					m_uvs [particleVertIndex + 2] = new Vector2 (1f, 0.5f);
					m_uvs [particleVertIndex + 3] = new Vector2 (1f, 1f);
					
					int ribbonVertIndex = m_ribbonVertStart + i * m_numOfRibbonPoints;
					for (int j = 0; j < m_numOfRibbonPoints; j++) {
						int index = ribbonVertIndex + j;
						m_vertices [index] = point;
						m_colors [index] = new Color32 (255, 255, 255, 0);
						m_uvs [index] = new Vector2 (0, 0);
					}
				}
				
				// Diamonds are stored in reverse order, so the newest comes first. Each uses its
				// four vertices as triangles 0-1-2 and 2-1-3.
				for (int i = 0; i < m_numOfDrawPoints; ++i) {
					int index = m_numOfDrawPoints - 1 - i;
					
					int triIndex = m_particleTriStart + i * 2 * 3;
					int rootVertIndex = index * 4;
					m_triangles [triIndex] = m_particleVertStart + rootVertIndex;
					m_triangles [triIndex + 1] = m_particleVertStart + rootVertIndex + 1;
					m_triangles [triIndex + 2] = m_particleVertStart + rootVertIndex + 2;
					m_triangles [triIndex + 3] = m_particleVertStart + rootVertIndex + 2;
					m_triangles [triIndex + 4] = m_particleVertStart + rootVertIndex + 1;
					m_triangles [triIndex + 5] = m_particleVertStart + rootVertIndex + 3;
				}
				
				for (int i = 0; i < m_numOfDrawPoints - 1; ++i) {
					int index = m_numOfDrawPoints - 2 - i;
					
					int triIndex = m_ribbonTriStart + i * (m_numOfRibbonPoints - 1) * 2 * 3;
					// Each quad joins ring vertices j and j+1 to the same two vertices of the next
					// ring, R indices further on. Ring pairs are also stored newest first.
					for (int j = 0; j < m_numOfRibbonPoints - 1; j++) {
						int index2 = triIndex + j * 6;
						m_triangles [index2] = m_ribbonVertStart + index * m_numOfRibbonPoints + j;
						m_triangles [index2 + 1] = m_ribbonVertStart + index * m_numOfRibbonPoints + j + 1;
						m_triangles [index2 + 2] = m_ribbonVertStart + index * m_numOfRibbonPoints + j + m_numOfRibbonPoints;
						
						m_triangles [index2 + 3] = m_ribbonVertStart + index * m_numOfRibbonPoints + j + m_numOfRibbonPoints;
						m_triangles [index2 + 4] = m_ribbonVertStart + index * m_numOfRibbonPoints + j + 1;
						m_triangles [index2 + 5] = m_ribbonVertStart + index * m_numOfRibbonPoints + j + m_numOfRibbonPoints + 1;
					}
				}

				m_mesh = trailMesh.mesh;
				m_mesh.Clear ();
				m_mesh.vertices = m_vertices;
				m_mesh.colors32 = m_colors;
				m_mesh.uv = m_uvs;
				m_mesh.triangles = m_triangles;
			}
		}

		public void SetCameraOverride (Camera overrideCamera)
		{
			m_overrideCamera = overrideCamera;
		}

		void AddPoints ()
		{
			// Drops last frame's head point so the point at the current position is replaced, not
			// stacked. When the ring is full, stepping the start back makes the next AddPoint
			// overwrite that slot.
			if (m_activeDrawPoints > 0) {
				if (m_activeDrawPoints == m_numOfDrawPoints) {
					m_drawPointStart--;
				} else {
					m_activeDrawPoints--;
				}
			}

			// A jump of over 50 units in one frame clears the trail instead of filling the gap,
			// and that frame adds no point.
			const float kMaxMoveMagnitudeBeforeRemove = 50f;
			const float kMaxMoveMagnitudeBeforeRemoveSqrd = kMaxMoveMagnitudeBeforeRemove * kMaxMoveMagnitudeBeforeRemove;

			//Determine the total distance travelled since the last frame
			Vector3 totalMove = m_transform.position - m_prevPos;
			float sqrDist = totalMove.sqrMagnitude;

			//Remove trail if the velocity  is beyond the threshold
			if(sqrDist > kMaxMoveMagnitudeBeforeRemoveSqrd) {
				RemoveTrail ();
				return;
			}

			//If the travel distance is larger than draw point distance then add lots of draw point
			//However, will leave a gap between what we draw in this end and the new draw points
			//So recently added draw points should be badly aligned with the rest
			if (sqrDist > m_distanceBetweenDrawPoints * m_distanceBetweenDrawPoints) {
				float dist = Mathf.Sqrt (sqrDist);

				Vector3 filler = m_prevPos;

				totalMove *= m_distanceBetweenDrawPoints / dist;
			
				for (; dist > m_distanceBetweenDrawPoints; dist -= m_distanceBetweenDrawPoints) {
					//Calculate where a new point should be added
					filler += totalMove;

					//Add it
					AddPoint (filler);
				}
			
				m_prevPos = m_transform.position;
			}

			AddPoint (m_transform.position);
		}

		void AddPoint (Vector3 pointPosition)
		{
			// Writes after the newest point and stores the unit direction from the previous point,
			// or m_forward for the first. A full ring overwrites the oldest slot and advances the
			// start.
			int index = (m_drawPointStart + m_activeDrawPoints) % m_numOfDrawPoints;
		
			if (m_activeDrawPoints != 0) {
				int prevPointIndex = (index + m_numOfDrawPoints - 1) % m_numOfDrawPoints;
				Vector3 forward = pointPosition - m_drawPoints [prevPointIndex];
				m_drawPointsForward [index] = forward.normalized;
			} else {
				m_drawPointsForward [index] = m_forward;
			}
		
			m_drawPoints [index] = pointPosition;

		
			if (m_activeDrawPoints == m_numOfDrawPoints) {
				m_drawPointStart++;
			} else {
				m_activeDrawPoints++;
			}
		}

		void PreRenderTail ()
		{
			Camera camera = m_overrideCamera ?? Camera.main;
			if (m_mesh == null || camera == null) {
				return;
			}

			Vector3 camPos = camera.transform.position;
			float vStep = 1f / m_numOfDrawPoints;
			const float twoPi = Mathf.PI * 2;

			// Per-point increments. With N 100, 10 v repeats and 2 particle rotations, v grows by
			// 0.1 and the diamond angle by 7.2 degrees per point.
			float uvStep = m_numberOfVRepeats * vStep;
			float rotationStep = (360f * m_particleRotationCount) * vStep;
			float normalRotationStep = (twoPi * m_ribbonRotationCount) * vStep;
			float pulseStep = 1f / m_numOfDrawPoints;
			float ribbonPulseScale = twoPi * m_ribbonPulseCount;
			float particlePulseScale = twoPi * m_particlePulseCount;
			
			// Offsets start from the window start modulo N, so each pattern stays attached to the
			// points as the window advances. Because the counts are whole numbers, a wrap of the
			// modulo shifts each pattern by whole cycles.
			int drawPointStart = m_drawPointStart % m_numOfDrawPoints;
			float vOffset = drawPointStart * uvStep;
			float rotationOffset = drawPointStart * rotationStep;
			float normalRotationOffset = drawPointStart * normalRotationStep;
			float pulseOffset = drawPointStart * pulseStep;

			float meshWidth = Mathf.Max (m_width, m_distanceBetweenDrawPoints * 2);
			Vector3 nearObjectPosition = new Vector3 (0f, 0f, 0f);
			if (m_reduceAlphaNearObject != null) {
				nearObjectPosition = m_reduceAlphaNearObject.transform.position;
			}
			Vector3 position = m_transform.position;
			for (int i = 0; i < m_numOfDrawPoints; i++) {
				Vector3 pos;
				Vector3 forward;
				// Active slots read the ring from the oldest point, and inner points take the
				// direction between their two neighbours. Unused slots collapse onto the current
				// position with m_forward.
				if (i + 1 <= m_activeDrawPoints) {
					int pointIndex = m_drawPointStart + i;
					int wrappedIndex = pointIndex % m_numOfDrawPoints;
					pos = m_drawPoints [wrappedIndex];
					if (i != 0) {
						forward = m_drawPoints [(pointIndex + 1) % m_numOfDrawPoints] - m_drawPoints [(pointIndex - 1) % m_numOfDrawPoints];
						forward.Normalize ();
					} else {
						forward = m_drawPointsForward [wrappedIndex];
					}
				} else {
					pos = position;
					forward = m_forward;
				}


				// Colour curves are read at i/N, starting from 0 at the oldest slot. Width and
				// alpha curves use (active-i)/N, which falls to 1/N at the newest slot and 0 past
				// it.
				byte colR = (byte)Mathf.RoundToInt ((255f * m_redCurve.Evaluate ((float)i / (float)m_numOfDrawPoints)));
				byte colG = (byte)Mathf.RoundToInt ((255f * m_greenCurve.Evaluate ((float)i / (float)m_numOfDrawPoints)));
				byte colB = (byte)Mathf.RoundToInt ((255f * m_blueCurve.Evaluate ((float)i / (float)m_numOfDrawPoints)));

				Vector3 viewDir = (pos - camPos);
				viewDir.Normalize ();

				float width = Mathf.Max (0f, (m_activeDrawPoints - i) * vStep);
				float value = Mathf.Max (0f, m_widthCurve.Evaluate (width));
				float alphaValue = Mathf.Clamp01 (m_alphaCurve.Evaluate (width));
				if (m_reduceAlphaNearObject != null) {
					// Fades points where the directions to them from the head and from the near
					// object agree. For a dot d > 0 the scale is (1-d)(1-s)+s. Example: s 0.2
					// gives 0.2 at d 1 and 0.6 at d 0.5, and unused slots at the head normalise to
					// zero, so their alpha is unchanged.
					float dotTowardsNearObject = Vector3.Dot (Vector3.Normalize (pos - position), Vector3.Normalize (pos - nearObjectPosition));
					if (dotTowardsNearObject > 0.0f) {
						alphaValue *= (1.0f - dotTowardsNearObject) * (1.0f-m_nearObjectAlphaScale) + m_nearObjectAlphaScale;
					}
				}

				// side comes from ValedoUnityExtensions.GetRotatedAroundAxis with an angle that
				// advances per point. up, as its cross product with the view ray, is perpendicular
				// to that ray.
				Vector3 side = ValedoUnityExtensions.GetRotatedAroundAxis (Vector3.up, rotationOffset, viewDir);
				Vector3 up = Vector3.Cross (viewDir, side);

				//particles
				int particleVertIndex = m_particleVertStart + i * 4;
				// Half-extent of the diamond: the width curve times the width (floored at twice
				// the point spacing) plus a sine pulse that completes m_particlePulseCount cycles
				// over N points.
				float particlePulseValue = Mathf.Sin (pulseOffset * particlePulseScale) * m_particlePulseRadius;
				float particleSize = value * (particlePulseValue + meshWidth);

				m_vertices [particleVertIndex] = pos + up * particleSize;
				m_vertices [particleVertIndex + 1] = pos + side * particleSize;
				m_vertices [particleVertIndex + 2] = pos - side * particleSize;
				m_vertices [particleVertIndex + 3] = pos - up * particleSize;
				byte alpha = (byte)Mathf.RoundToInt (255f * alphaValue * m_globalAlpha);
				Color32 particleColour = new Color32 (colR, colG, colB, alpha);
				m_colors [particleVertIndex] = particleColour;
				m_colors [particleVertIndex + 1] = particleColour;
				m_colors [particleVertIndex + 2] = particleColour;
				m_colors [particleVertIndex + 3] = particleColour;

				//ribbon
				Vector3 rightDir = Vector3.Cross (forward, Vector3.up);
				Vector3 upDir = Vector3.Cross (rightDir, forward);
				float ribbonPulseValue = Mathf.Sin (pulseOffset * ribbonPulseScale) * m_ribbonPulseRadius;
				float ribbonRadius = value * (ribbonPulseValue + m_width * m_ribbonRadiusFraction);

				int ribbonVertIndex = m_ribbonVertStart + i * m_numOfRibbonPoints;
				// An angle step of 2π/(R-1) makes point R-1 land on point 0 as a seam, so u runs
				// from 0 to 0.5 without wrapping. With R 10 the step is 40 degrees.
				float angle = twoPi * m_invNoofRibbonPointsMinusOne;
				alpha = (byte)Mathf.RoundToInt (255f * alphaValue * m_globalAlpha);
				Color32 ribbonColour = new Color32 (colR, colG, colB, alpha);
				for (int j = 0; j < m_numOfRibbonPoints; j++) {
					float pointAngle = j * angle + normalRotationOffset;
					float sin = Mathf.Sin (pointAngle);
					float cos = Mathf.Cos (pointAngle);
					Vector3 offset = rightDir * sin + upDir * cos;
					int ribbonIndex = ribbonVertIndex + j;
					m_vertices [ribbonIndex] = pos + offset * ribbonRadius;
					m_colors [ribbonIndex] = ribbonColour;
					m_uvs [ribbonIndex] [0] = j * m_invNoofRibbonPointsMinusOne * 0.5f;
					m_uvs [ribbonIndex] [1] = vOffset;
				}

				vOffset += uvStep;
				rotationOffset += rotationStep;
				normalRotationOffset += normalRotationStep;
				pulseOffset += pulseStep;
			}

			m_mesh.vertices = m_vertices;
			m_mesh.colors32 = m_colors;
			m_mesh.uv = m_uvs;

			m_transform.position = Vector3.zero; //moves with our gobal vertex positions
			m_transform.rotation = Quaternion.identity; //moves with our gobal vertex positions

			m_mesh.RecalculateBounds ();
		}

		/// <summary>
		/// Empties the ring and re-anchors m_prevPos. The slots keep their old data, but every slot
		/// is then drawn at the current position with the curves read at 0.
		/// </summary>
		public void RemoveTrail ()
		{
			m_drawPointStart = 0;
			m_activeDrawPoints = 0;
			m_prevPos = this.transform.position;
		}

		// Update is called once per frame
		protected virtual void LateUpdate ()
		{
			if (m_paused || Global.IsPaused ()) {
				return;
			}

			// Undoes PreRenderTail's move to the origin, so m_transform.position is the followed
			// position again before points are sampled.
			m_transform.localPosition = m_localPosition;
			m_transform.localRotation = m_localRotation;

			//For animators. Stop adding points while a branch lies ahead
			if ((m_hideTrailBeforeBranch) && (Player.Instance.m_animatedSnitch != null)) {
				// While the followed path has two or more next paths, points stop being added but
				// the existing trail is still drawn. On leaving such a path, the trail is cleared
				// once and adding resumes.
				Path active = Player.Instance.m_animatedSnitch.m_path;
				if (active != null) {
					if (active.m_nextPath.Length >= 2) {
						m_addPoints = false;
					} else {
						//Clear trail if trail has been hidden
						if (!m_addPoints) {
							m_drawPointStart = 0;
							m_activeDrawPoints = 0;
							m_prevPos = m_transform.position;
						}
						m_addPoints = true;
					}
				}
			}

			if (m_addPoints) {
				AddPoints ();
			}
			PreRenderTail ();
		}

		public override void EnableEffect (bool enabled)
		{
			m_paused = !enabled;
		}

		/// <summary>
		/// Intensity is clamped to 0..1 and scales every vertex alpha at the next rebuild.
		/// </summary>
		public override void SetEffectIntensity (float intensity)
		{
			base.SetEffectIntensity (intensity);
			m_globalAlpha = Mathf.Clamp01 (intensity);
		}
	}
}
