/*
 * Provides two path shapes that replace the base straight line. PathEndNode runs straight from its
 * own position to a separate end node, with t interpolating linearly between them. PathSpline
 * chains cubic Bézier segments defined by nodes in local space. It remaps t so that equal t steps
 * cover equal shares of the straight-line distance between nodes, and extrapolates past either
 * end. Both rely on the base class transform cache. The end node transform is only assigned when
 * that cache is built, which is why every end-node query first checks m_cacheValid.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
    /// <summary>
    /// A straight path that runs from this object to an end node.
    /// </summary>
    [AddComponentMenu("ValedoHome/Gameplay/MainGame/Path/PathEndNode")]
    public class PathEndNode : Path
    {
        public GameObject m_endNode;
        private Transform m_endNodeTransform;	
#region Classic Path Things
        void OnDrawGizmosSelected()
        {
            if (m_endNode == null)
            {
                return;
            }
            bool even = true;
            Gizmos.color = Color.blue;
            for (float i = 0; i < 1; i += 0.1f)
            {
                even = !even;
                Gizmos.DrawLine(GetPoint(i), GetPoint(i + 0.1f));
            }
        }
        /// <summary>
        /// Caches before the projection below, because GetClosestPoint calls GetPoint and
        /// GetEndPoint, which read m_endNodeTransform.
        /// </summary>
        protected override void Start()
        {
            if (!m_cacheValid)
            {
                CachePathTransforms();
                m_cacheValid = true;
            }
            Vector3 ob, fo;
            GetClosestPoint(m_endNodeTransform.position, out ob, out fo);
            base.Start();
        }
        /// <summary>
        /// The end node transform is captured only here. Any code that reads it must first make
        /// sure this has run.
        /// </summary>
        protected override void CachePathTransforms()
        {
            base.CachePathTransforms();
            m_endNodeTransform = m_endNode.transform;
        }
        /// <summary>
        /// Blends start and end linearly: t = 0.25 lies a quarter of the way to the end node.
        /// Values outside 0 to 1 extend the same line.
        /// </summary>
        public override Vector3 GetPoint(float t)
        {
            Vector3 posOffset = m_cacheValid ? m_cachedTransformPosition : transform.position;
            return posOffset * (1.0f - t) + GetEndPoint() * t + m_yOffsetVector;
        }
        public override Vector3 GetEndPoint()
        {
            if (!m_cacheValid)
            {
                CachePathTransforms();
                m_cacheValid = true;
            }
            return m_endNodeTransform.position;
        }
        /// <summary>
        /// Projects the player onto the start-to-end direction and divides by the length. For a
        /// start at z = 0, an end at z = 20 and a player at z = 5, this gives 5 / 20 = 0.25. The
        /// value is unclamped.
        /// </summary>
        public override float GetClosestPoint(Vector3 playerPos)
        {
            Vector3 start = GetPoint(0);
            Vector3 plPos = playerPos - start;
            Vector3 end = GetPoint(1);
            Vector3 direction = end - start;
            float invLength = 1 / direction.magnitude;
            direction *= invLength;
            float distT = Vector3.Dot(plPos, direction);
            return distT * invLength;
        }

        /// <summary>
        /// Computes the same projection as the single-argument version, but also returns the unit
        /// direction and the matching point. It returns true once the player is past the end node
        /// (t &gt; 1).
        /// </summary>
        public override bool GetClosestPoint(Vector3 playerPos, out Vector3 pathPoint, out Vector3 forward){
            Vector3 start = GetPoint(0);
            Vector3 end = GetPoint(1);
            forward = end - start;
            float invLength = 1 / forward.magnitude;
            forward = forward * invLength;
            Vector3 plPos = playerPos - start;
            float distT = Vector3.Dot(plPos, forward) * invLength;
            pathPoint = GetPoint(distT);
            return (distT > 1.0f) ? true : false;
        }
#endregion
    }

    /// <summary>
    /// Builds a spline path from a list of nodes. The curve is evaluated in local space, then
    /// rotated into the world and offset by the cached position.
    /// </summary>
    [AddComponentMenu("ValedoHome/Gameplay/MainGame/Path/PathEndNode")]
    public class PathSpline : Path
    {
        /// <summary>
        /// pos is the node's local position. The forward axis of rot is the tangent direction.
        /// HandleOut and HandleIn set how far the outgoing and incoming Bézier control points sit
        /// from the node.
        /// </summary>
        [System.Serializable]
        public class SplineNode
        {
            public Vector3 pos;
            public Quaternion rot;
            public float HandleIn;
            public float HandleOut;
            public static SplineNode zero {
				get {
					SplineNode node = new SplineNode();
					node.pos = Vector3.zero;
					node.rot = Quaternion.identity;
				    node.HandleIn = 50;
				    node.HandleOut = 50;
					return node;
				}
			}
        }

        [SerializeField]
        public List<SplineNode> m_nodes = new List<SplineNode>(){SplineNode.zero, SplineNode.zero};

        /// <summary>
        /// Holds each segment's share of the total straight-line node-to-node length; the shares
        /// sum to 1. It stays null with fewer than two nodes, and is filled in Start or in the
        /// gizmo draw.
        /// </summary>
        private float[] m_sectionLens;
#region Classic Path Things
        protected override void Start()
        {
            CalculateLengths();
            base.Start();
        }
        /// <summary>
        /// The step shrinks with the square of the node count; for example, 2 nodes gives 1/200.
        /// </summary>
        float GizmoDrawStep()
        {
            // We can't be evaluating this every frame so we'll just guess at roughly the right value
            return (1.0f / (50.0f * m_nodes.Count * m_nodes.Count));
        }
        /// <summary>
        /// Straight-line distances between node positions are used, not the curve length. For
        /// example, segments of 3 and 1 units become shares of 0.75 and 0.25.
        /// </summary>
        void CalculateLengths()
        {
            if (m_nodes.Count < 2)
            {
                m_sectionLens = null;
                return;
            }
            if (m_sectionLens == null || m_sectionLens.Length != m_nodes.Count - 1)
            {
                m_sectionLens = new float[m_nodes.Count - 1];
            }
            float lenSum = 0;
            for (int i = 0; i < m_nodes.Count - 1; ++i)
            {
                m_sectionLens[i] = (m_nodes[i].pos - m_nodes[i + 1].pos).magnitude;
                lenSum += m_sectionLens[i];
            }
            for (int i = 0; i < m_nodes.Count - 1; ++i)
            {
                m_sectionLens[i] /= lenSum;
            }
        }
        protected void OnDrawGizmosSelected()
        {
    		if (m_nodes.Count < 2)
    		{
    			return;
    		}
    		CalculateLengths();
    		bool even = true;
    		float step = GizmoDrawStep();
    		for (float t = 0; t < 1f; t += step){
    			if (even) {
    				Gizmos.color = Color.white;
    			}
    			else {
    				Gizmos.color = Color.green;
    			}
    			even = !even;
    			Gizmos.DrawLine(GetPoint(t), GetPoint(t+step));
    		}
    		// This blue stub just past t = 1 shows where extrapolation continues beyond the last
    		// node.
    		Gizmos.color = Color.blue;
    		Gizmos.DrawLine(GetPoint(1), GetPoint(1+step));
        }
        /// <summary>
        /// Evaluates a cubic Bézier between node segIndex and node segIndex + 1. An index past the
        /// last node continues in a straight line along the last node's forward axis, scaled by the
        /// last segment's length. A negative index offsets along the first node's back axis by
        /// segIndex + t.
        /// </summary>
        public Vector3 LocalGetSegPoint(float t, int segIndex, bool message)
        {
            int nnodes = m_nodes.Count;
            if (segIndex + 1 >= nnodes)
            {
                return m_nodes[nnodes - 1].pos + m_nodes[nnodes - 1].rot * Vector3.forward * ((segIndex + 1) - nnodes + t) * (m_nodes[m_nodes.Count - 2].pos - m_nodes[m_nodes.Count - 1].pos).magnitude;
            }
            if (segIndex < 0)
            {
                return m_nodes[0].pos + (segIndex + t) * (m_nodes[0].rot * Vector3.back);
            }

            Vector3 dir = Vector3.forward;
            Vector3 lp0 = m_nodes[segIndex].pos;
            Vector3 lp1 = lp0 + m_nodes[segIndex].rot * dir * m_nodes[segIndex].HandleOut;
            Vector3 lp3 = m_nodes[segIndex + 1].pos;
            Vector3 lp2 = lp3 - m_nodes[segIndex + 1].rot * dir * m_nodes[segIndex + 1].HandleIn;

            float nt = 1.0f - t;
            float nt2 = nt * nt;
            float t2 = t * t;

            return
                (nt2 * nt) * lp0 +
                (3.0f * nt2 * t) * lp1 +
                (3.0f * nt * t2) * lp2 +
                (t2 * t) * lp3;
        }
        /// <summary>
        /// Splits t evenly across the node count minus one. For example, with 3 nodes, t = 0.75
        /// gives gs = 1.5, which is segment 1 at local t = 0.5. At t = 1, gs lands on the last
        /// node, so the extrapolation branch returns that node's position.
        /// </summary>
        public Vector3 LocalGetPoint(float t)
        {
            int nnodes = m_nodes.Count;
            if (nnodes >= 2)
            {
                float gs = t * (nnodes - 1);
                int gsi = Mathf.FloorToInt(gs);
                return LocalGetSegPoint(gs - gsi, gsi, (t == 1.0f));
            }
            else
            {
                return Vector3.zero;
            }
        }
        /// <summary>
        /// Converts a distance share into an even per-segment t. With shares 0.75 and 0.25, distT =
        /// 0.8 leaves 0.05 in segment 1, giving (1 + 0.05 / 0.25) / 2 = 0.6. Values outside (0, 1)
        /// pass through unchanged, which produces extrapolation. Segments with a zero share are
        /// skipped.
        /// </summary>
        public float GetSegTFromDistT(float distT)
        {
            if (distT <= 0)
            {
                return distT;
            }
            else if (distT >= 1.0f)
            {
                return distT;
            }
            for (int i = 0; i < m_nodes.Count - 1; ++i)
            {
                if (m_sectionLens[i] <= 0.0f)
                {
                    continue;
                }
                if (distT > m_sectionLens[i])
                {
                    distT -= m_sectionLens[i];
                }
                else
                {
                    return ((float)i + distT / m_sectionLens[i]) / (m_nodes.Count - 1);
                }
            }
            return 1.0f;
        }
        //return position of spline at time t
        public override Vector3 GetPoint(float distT)
        {
            float t = GetSegTFromDistT(distT);
            Vector3 posOffset = m_cacheValid ? m_cachedTransformPosition : transform.position;
            Matrix4x4 localToWorldMatrix = m_cacheValid ? m_cachedTransformLocalToWorld : transform.localToWorldMatrix;
            // The Vector3 is multiplied with w = 0, so only rotation and scale apply; the cached
            // position is added afterwards instead of the matrix translation.
            Vector3 result = localToWorldMatrix * LocalGetPoint(t);
            result += posOffset + m_yOffsetVector;
            return result;
        }
        /// <summary>
        /// Transforms the last node the same way as GetPoint, but without the Y offset.
        /// </summary>
        public override Vector3 GetEndPoint()
        {
            Vector3 posOffset = m_cacheValid ? m_cachedTransformPosition : transform.position;
            Matrix4x4 localToWorldMatrix = m_cacheValid ? m_cachedTransformLocalToWorld : transform.localToWorldMatrix;
            Vector3 result = localToWorldMatrix * m_nodes[m_nodes.Count - 1].pos;
            result += posOffset;
            return result;
        }

        /// <summary>
        /// A brute-force scan that samples steps + 1 evenly spaced t values from min to max and
        /// keeps the nearest one. It returns true when the best t is past the end.
        /// </summary>
        public bool GetClosestPointSearchRange(Vector3 playerPos, out float tOut, float min, float max, int steps)
        {
            Vector3 point = GetPoint(min);
            float bestDist = Vector3.Distance(playerPos, point);
            float bestT = min;
            float stepSize = (max - min) / steps;
            for (float t = min; t <= max; t += stepSize)
            {
                point = GetPoint(t);
                float d = Vector3.Distance(playerPos, point);
                if (d < bestDist)
                {
                    bestDist = d;
                    bestT = t;
                }
            }
            tOut = bestT;
            return (tOut > 1.0f) ? true : false;
        }
        /// <summary>
        /// First scans 0 to 1.1 with 10 samples per node; for example, 3 nodes gives 30 steps of
        /// about 0.0367. It then rescans up to 5 times around the best sample with 10 steps,
        /// narrowing the window fivefold each pass. It returns early once the best t is beyond the
        /// end.
        /// </summary>
        public override float GetClosestPoint(Vector3 playerPos)
        {
            int nsteps = m_nodes.Count * 10;
            float min = 0.0f;
            float max = 1.1f;

            float result;
            if (GetClosestPointSearchRange(playerPos, out result, min, max, nsteps))
            {
                return result;
            }

            float range = max - min;
            float step = range / nsteps;
            min = Mathf.Max(result - step, 0.0f);
            max = result + step;
            nsteps = 10;
            for (int i = 0; i < 5; ++i)
            {
                if(GetClosestPointSearchRange(playerPos, out result, min, max, nsteps))
                {
                    return result;
                }
                range = max - min;
                step = range / nsteps;
                min = Mathf.Max(result - step, 0.0f);
                max = result + step;
            }
            return result;
		}
#endregion
	}
}
