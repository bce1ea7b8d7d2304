/*
 * Draws a camera-facing ribbon behind the object as a mesh that is rebuilt every frame. AddPoints
 * fills a fixed-size ring of world-space draw points, tracked by m_drawPointStart and
 * m_activeDrawPoints, and PreRenderTail turns them into two vertices per point. Start must build
 * the mesh first, and until it has, PreRenderTail does nothing. Each LateUpdate restores the saved
 * local pose, samples the position, then parks the transform at the origin so the world-space
 * vertices render in place.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ValedoHome
{
	[AddComponentMenu ("ValedoHome/Effects/3DEffects/RibbonEffect")]
	public class RibbonEffect : EffectBase
	{
		public int m_numOfDrawPoints = 100;
		public float m_totalLength = 30.0f;
		public float m_width = 3.0f;
		public float m_UVStepPerUnitLength = 0.1f;
		public float m_secondsBetweenPointDecay = 0.01f;

		public AnimationCurve m_alphaCurve;
		public AnimationCurve m_widthCurve;

		public bool m_useIntensityCurve;
		public AnimationCurve m_intensityCurve;

		float m_distanceBetweenDrawPoints;
		float m_UVStep;

		Vector3[] m_drawPoints;
		Vector3[] m_drawPointsForward;
		Vector3[] m_normals;
		Color32[] m_colors;
		Vector3[] m_vertices;
		Vector2[] m_uvs;
		int[] m_triangles;

		float m_globalAlpha = 1.0f;

		int m_drawPointStart;
		int m_activeDrawPoints;

		Mesh m_mesh;

		Vector3 m_localPosition;
		Quaternion m_localRotation;

		Vector3 m_prevPos;

		bool m_paused;

		float m_secondsSinceLastRemove;

		protected override void Awake ()
		{
			base.Awake ();

			// Spacing between points and the v step per point. With length 30 and 100 points, the
			// spacing is 0.3, and at 0.1 UV per unit the step is 0.03.
			m_distanceBetweenDrawPoints = m_totalLength / m_numOfDrawPoints;
			m_UVStep = m_UVStepPerUnitLength * m_distanceBetweenDrawPoints;
			m_drawPoints = new Vector3[m_numOfDrawPoints];
			m_drawPointsForward = new Vector3[m_numOfDrawPoints];
			m_normals = new Vector3[m_numOfDrawPoints * 2];
			m_colors = new Color32[m_numOfDrawPoints * 2];
			m_vertices = new Vector3[m_numOfDrawPoints * 2];
			m_uvs = new Vector2[m_numOfDrawPoints * 2];
			m_triangles = new int[6 * (m_numOfDrawPoints - 1)];

			m_localPosition = transform.localPosition;
			m_localRotation = transform.localRotation;
		}

		// Use this for initialization
		protected virtual void Start ()
		{
			m_prevPos = transform.position;
		
			MeshFilter trailMesh = gameObject.GetComponent<MeshFilter> ();
			// Without a MeshFilter, m_mesh stays null and nothing is drawn. Every vertex starts at
			// the current position with alpha 0, and u is 0 or 1 across the width.
			if (trailMesh != null) {
				float vValue = 0.0f;
			
				for (int i = 0; i < m_numOfDrawPoints; ++i) {
					m_colors [i * 2] = new Color32 (255, 255, 255, 0);
					m_colors [i * 2 + 1] = new Color32 (255, 255, 255, 0);

					m_normals [i * 2] = Vector3.right;
					m_normals [i * 2 + 1] = Vector3.right;

					m_vertices [i * 2] = transform.position;
					m_vertices [i * 2 + 1] = transform.position;

					m_uvs [i * 2] = new Vector2 (0, vValue);
					m_uvs [i * 2 + 1] = new Vector2 (1, vValue);

					vValue += m_UVStep;
				}
			
				for (int i = 0; i < m_numOfDrawPoints - 1; ++i) {
					// Segment i joins vertex pairs i and i+1, but its triangles go into slot
					// N-2-i, so the list runs from the newest segment back to the oldest.
					int index = m_numOfDrawPoints - 2 - i;
					m_triangles [index * 2 * 3] = i * 2;
					m_triangles [index * 2 * 3 + 1] = i * 2 + 1;
					m_triangles [index * 2 * 3 + 2] = i * 2 + 2;

					m_triangles [(index * 2 + 1) * 3] = i * 2 + 2;
					m_triangles [(index * 2 + 1) * 3 + 1] = i * 2 + 1;
					m_triangles [(index * 2 + 1) * 3 + 2] = i * 2 + 3;
				}

				m_mesh = trailMesh.mesh;
				m_mesh.Clear ();
				m_mesh.vertices = m_vertices;
				m_mesh.uv = m_uvs;
				m_mesh.normals = m_normals;
				m_mesh.colors32 = m_colors;
				m_mesh.triangles = m_triangles;
			}
		}

		void AddPoints ()
		{
			// Drops last frame's head point at the current position, so the head is replaced
			// rather than stacked. When the ring is full, stepping the start back makes the next
			// AddPoint overwrite that same slot.
			if (m_activeDrawPoints > 0) {
				if (m_activeDrawPoints == m_numOfDrawPoints) {
					m_drawPointStart--;
				} else {
					m_activeDrawPoints--;
				}
			}

			//Determine the total distance travelled since the last frame
			Vector3 totalMove = transform.position - m_prevPos;
			float sqrDist = totalMove.sqrMagnitude;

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
				
					m_secondsSinceLastRemove = 0.0f;
				}
			
				m_prevPos = transform.position;
			}

			// While the object stands still, each elapsed decay interval adds an extra point at
			// the current position, so a full ring pushes old points out and the tail shrinks.
			// Moving resets the timer, and this frame's time only counts toward the next frame.
			while (m_secondsSinceLastRemove > m_secondsBetweenPointDecay) {
				AddPoint (transform.position);

				m_secondsSinceLastRemove -= m_secondsBetweenPointDecay;
			}

			m_secondsSinceLastRemove += Time.deltaTime;

			AddPoint (transform.position);
		}

		void AddPoint (Vector3 point)
		{
			// Writes after the newest point and stores the unit direction from the previous point,
			// or Vector3.forward for the first one. A full ring overwrites the oldest slot and
			// advances the start.
			int index = (m_drawPointStart + m_activeDrawPoints) % m_numOfDrawPoints;

			Vector3 forward;
			if (m_activeDrawPoints != 0) {
				int prevPointIndex = (index + m_numOfDrawPoints - 1) % m_numOfDrawPoints;
				forward = (point - m_drawPoints [prevPointIndex]).normalized;
			} else {
				forward = Vector3.forward;
			}
			
			m_drawPoints [index] = point;
			m_drawPointsForward [index] = forward;
		
			if (m_activeDrawPoints == m_numOfDrawPoints) {
				m_drawPointStart++;
			} else {
				m_activeDrawPoints++;
			}
		}

		void PreRenderTail ()
		{
		
			//Only once the mesh has been set up
			if (m_mesh != null) {
				Vector3 camPos = Camera.main.transform.position;
			
				// v follows the absolute start index, so each point keeps its v as the window
				// moves and the texture travels with the trail.
				float uvOffset = m_drawPointStart * m_UVStep;

				for (int i = 0; i < m_numOfDrawPoints; i++) {
					Vector3 position;
					Vector3 forward;
					if (i <= m_activeDrawPoints - 1) {
						position = m_drawPoints [(m_drawPointStart + i) % m_numOfDrawPoints];
						forward = m_drawPointsForward [(m_drawPointStart + i) % m_numOfDrawPoints];

						//Make sure forward is the section we are creating, instead of the next section we create, i.e. blend between
						if (i != 0) {
							forward = m_drawPoints [(m_drawPointStart + i + 1) % m_numOfDrawPoints] - m_drawPoints [(m_drawPointStart + i - 1) % m_numOfDrawPoints];
							forward.Normalize ();
						}
					} else {
						position = transform.position;
						forward = Vector3.forward;
					}
				
					// The normal is perpendicular to both the camera ray and the trail direction,
					// so the two vertices spread sideways across the view.
					Vector3 viewDir = (position - camPos).normalized;

					//Calculate normal for creating the ribbon to actually face the camera
					Vector3 normal = Vector3.Normalize (Vector3.Cross (viewDir, forward));
				
					//Calculate width based on the history life of the draw point
					float width = Mathf.Max (0.0f, (float)(m_activeDrawPoints - i) / m_numOfDrawPoints);
					// The age parameter runs from active/N at the oldest slot down to 1/N at the
					// newest, and is 0 for unused slots. With 100 of 100 points, slot 0 gets 1.0
					// and slot 99 gets 0.01.
					float value = Mathf.Max (0.0f, m_widthCurve.Evaluate (width));

					m_vertices [i * 2] = position - normal * m_width * value;
					m_vertices [i * 2 + 1] = position + normal * m_width * value;

					//Calculate alpha based on the history life of the draw point
					byte alpha = (byte)Mathf.RoundToInt (255.0f * Mathf.Clamp01 (m_alphaCurve.Evaluate (width)) * m_globalAlpha);
					m_colors [i * 2].a = alpha;
					m_colors [i * 2 + 1].a = alpha;
					
					m_uvs [i * 2] [1] = uvOffset;
					m_uvs [i * 2 + 1] [1] = uvOffset;
					uvOffset += m_UVStep;
				}

				m_mesh.vertices = m_vertices;
				m_mesh.uv = m_uvs;
				m_mesh.colors32 = m_colors;

				transform.position = Vector3.zero; //moves with our gobal vertex positions
				transform.rotation = Quaternion.identity; //moves with our gobal vertex positions

				m_mesh.RecalculateBounds ();
			}
		}

		protected virtual void LateUpdate ()
		{
			// Skipped while turned off through EnableEffect or while Global reports a pause, which
			// leaves the last built mesh as it is.
			if (m_paused || Global.IsPaused ()) {
				return;
			}

			transform.localPosition = m_localPosition;
			transform.localRotation = m_localRotation;

			AddPoints ();
			PreRenderTail ();
		}

		public override void EnableEffect (bool enabled)
		{
			base.EnableEffect (enabled);
			m_paused = !enabled;
		}

		protected override float GetEffectIntensityFromCurve (float parameter)
		{
			if (m_useIntensityCurve && m_intensityCurve != null) {
				return m_intensityCurve.Evaluate (parameter);
			} else {
				return base.GetEffectIntensityFromCurve (parameter);
			}
		}

		public override void SetEffectIntensity (float intensity)
		{
			base.SetEffectIntensity (intensity);
			m_globalAlpha = Mathf.Clamp01 (intensity);
		}
	}
}
