/*
 * Defines a straight path segment that players and AI follow, plus how paths link to one another.
 * Each enabled path registers in a shared static list. FixupNextPaths scans that list for paths
 * whose start lies within m_nextPathSearchRange of this path's end, and stores up to two of them
 * as next paths. Positions along a path use a parameter t, where 0 is the start and 1 is the end;
 * values above 1 extend past the end. LogIdealPath samples a gameplay Section into 100 stored
 * points. GetIdealPoint, GetDistOffsetAlongIdeal and the optional camera-facing debug ribbon then
 * read those points, and fall back to the resting path when none are logged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
    /// <summary>
    /// The base script for the path/track component that the players and AI follow. There are many types of paths however and these are inherited from this base class.
    /// </summary>
    [AddComponentMenu("ValedoHome/Gameplay/MainGame/Path/Path")]
    public class Path : MonoBehaviour
    {
        public const float DefaultPathLength = 200;

        public bool m_drawLine = false;
        public Transform m_joinMarker;
        public Transform m_verticalJoinMarker;

        /// <summary>
        /// A candidate path counts as a successor only if its transform position is within this
        /// distance of GetEndPoint; the range is squared before comparing.
        /// </summary>
        public float m_nextPathSearchRange = 5.0f;
        /// <summary>
        /// Holds zero, one or two successors, as set by FixupNextPaths. It is cleared in OnDisable
        /// and refilled on demand in GetDistOffsetAlongIdeal and FindNextPath.
        /// </summary>
        public Path[] m_nextPath = new Path[0];
        public InfiniteLandscapeChunk Chunk { get { return m_infiniteLandscapeChunk; } }

		/// <summary>
		/// These values are copied from GameplayManager in Awake and re-polled every Update. The
		/// matching vectors are kept so that point queries avoid rebuilding them.
		/// </summary>
		public float m_addedYOffset = 0.0f;
		public float m_pathYsize;
        protected Vector3 m_yOffsetVector;
        protected Vector3 m_pathYsizeVector;
        protected Vector2 m_pathYsizeVector2;

        /// <summary>
        /// Once m_cacheValid is set, every point query reads these snapshots instead of the live
        /// transform. Moving the GameObject afterwards does not move the path unless
        /// CachePathTransforms runs again.
        /// </summary>
        protected Vector3 m_cachedTransformPosition;
        protected Vector3 m_cachedTransformForward;
        protected Vector3 m_cachedTransformRight;
        protected Vector3 m_cachedTransformUp;
        protected Matrix4x4 m_cachedTransformWorldToLocal = Matrix4x4.identity;
        protected Matrix4x4 m_cachedTransformLocalToWorld = Matrix4x4.identity;
        protected bool m_cacheValid = false;

        private InfiniteLandscapeChunk m_infiniteLandscapeChunk;

        /// <summary>
        /// These three arrays are written by LogIdealPath, one entry per draw point. The stored 3D
        /// points exclude the vertical offset, and the raw points are the locked 2D section
        /// offsets.
        /// </summary>
        private Vector3[] m_idealPathPoints = null;
        private Vector3[] m_idealPathForward = null;
        private Vector2[] m_rawPoints = null;
        private bool m_hasIdealPath = false;

        [HideInInspector]
        public int m_sectionIndex = -1;

        private Mesh m_idealPath = null;
        /// <summary>
        /// This count sets the sample count for the logged ideal path, the ribbon mesh and the
        /// index math in GetIdealPoint and Get2DPoint. All three must share it for the array
        /// indexing to stay in range.
        /// </summary>
        private int m_drawPoints = 100;

        private GameplayManager m_gameplayManager;

    #region Path Things
		/// <summary>
		/// Copies the manager's offsets so the first point queries already include them. The chunk
		/// lookup also checks this GameObject itself before its parents.
		/// </summary>
		protected virtual void Awake()
		{
            m_gameplayManager = GameplayManager.Instance;
            if (m_gameplayManager != null)
            {
	            m_addedYOffset = m_gameplayManager.m_addedYOffset;
	            m_yOffsetVector = Vector3.up * m_addedYOffset;
	            m_pathYsize = m_gameplayManager.m_pathYsize;
	            m_pathYsizeVector = Vector3.up * m_pathYsize;
                m_pathYsizeVector2 = Vector2.up * m_pathYsize;
            }
            m_infiniteLandscapeChunk = GetComponentInParent<InfiniteLandscapeChunk>();
        }
        /// <summary>
        /// Caches the transform before linking, because FixupNextPaths and GetPoint read the cache.
        /// It then optionally builds a ribbon mesh of m_drawPoints vertex pairs that Update keeps
        /// re-orienting.
        /// </summary>
        protected virtual void Start()
        {
            if (!m_cacheValid)
            {
                CachePathTransforms();
                m_cacheValid = true;
            }
            FixupNextPaths(false);
            m_idealPath = null;

            if (m_drawLine)
            {
                MeshFilter cMesh = gameObject.GetComponent<MeshFilter>();
                if (cMesh != null)
                {
                    // Each sample gets two vertices, one unit above and one unit below the path
                    // point. With 100 samples that gives 200 vertices and 99 quads, which is 594
                    // triangle indices.
                    int nverts = m_drawPoints;		
                    Vector3[] verts = new Vector3[nverts * 2];
		            Vector2[] uvs = new Vector2[nverts * 2];
		            int[] triangles = new int[6 * (nverts - 1)];
                    Vector3[] normals = new Vector3[nverts * 2];
                    Color32[] colors = new Color32[nverts * 2];
                    byte brightness = 255;

                    float uvy = 0.0f;

                    Vector3 posOffset = (m_cacheValid ? m_cachedTransformPosition : transform.position);
                    Matrix4x4 worldToLocalMatrix = (m_cacheValid ? m_cachedTransformWorldToLocal : transform.worldToLocalMatrix);
                    float stepSize = 1.0f / (nverts - 1.0f);
                    for (int i = 0; i < nverts; i++)
                    {
                        colors[i * 2] = new Color32(brightness, brightness, brightness, brightness);
                        colors[i * 2 + 1] = new Color32(brightness, brightness, brightness, brightness);
                        normals[i * 2] = Vector3.right;
                        normals[i * 2 + 1] = Vector3.right;
                        verts[i * 2] =      (GetPoint(i * stepSize) + Vector3.up);
                        verts[i * 2 + 1] =  (GetPoint(i * stepSize) + Vector3.down);
                        // Subtracting the position and then multiplying by the matrix acts as a
                        // world-to-local conversion. The Vector3 passes through Matrix4x4
                        // multiplication with w = 0, so the matrix's own translation is ignored.
                        verts[i * 2] -= posOffset;
                        verts[i * 2 + 1] -= posOffset;
                        verts[i * 2] = worldToLocalMatrix * verts[i * 2];
                        verts[i * 2 + 1] = worldToLocalMatrix * verts[i * 2 + 1];
                        uvs[i * 2] = new Vector2(0, uvy);
                        uvs[i * 2 + 1] = new Vector2(1, uvy);
                        // Alternates the V coordinate between 0 and 0.25: |0 - 0.25| = 0.25, then
                        // |0.25 - 0.25| = 0.
                        uvy = Mathf.Abs(uvy - 0.25f);
                    }
                    // Each quad between sample pairs i and i + 1 becomes two triangles. For i = 0
                    // they are (0,1,2) and (2,1,3).
                    for (int i = 0; i < nverts - 1; i++)
					{
                        triangles[i * 2 * 3] = i * 2;
                        triangles[i * 2 * 3 + 1] = i * 2 + 1;
                        triangles[i * 2 * 3 + 2] = i * 2 + 2;

                        triangles[(i * 2 + 1) * 3] = i * 2 + 2;
                        triangles[(i * 2 + 1) * 3 + 1] = i * 2 + 1;
                        triangles[(i * 2 + 1) * 3 + 2] = i * 2 + 3;
					}
                    m_idealPath = cMesh.mesh;
					m_idealPath.Clear();
					m_idealPath.vertices = verts;
					m_idealPath.uv = uvs;
					m_idealPath.normals = normals;
                    m_idealPath.colors32 = colors;
					m_idealPath.triangles = triangles;
                }
            }
        }
        [System.NonSerialized]
        protected static List<Path> ms_enabledPaths = new List<Path>();
        protected void OnEnable()
        {
            ms_enabledPaths.Add(this);
        }
        protected void OnDisable()
        {
            ms_enabledPaths.Remove(this);
            m_nextPath = new Path[0];
        }
        protected virtual void CachePathTransforms()
        {
            Transform tr = transform;
            m_cachedTransformPosition = tr.position;
            m_cachedTransformForward = tr.forward;
            m_cachedTransformRight = tr.right;
            m_cachedTransformUp = tr.up;
            m_cachedTransformWorldToLocal = tr.worldToLocalMatrix;
            m_cachedTransformLocalToWorld = tr.localToWorldMatrix;
        }
        /// <summary>
        /// Polls the manager for offset changes, because nothing here is notified of them. When the
        /// ribbon exists, it rebuilds the vertices every frame so the strip faces Camera.main.
        /// </summary>
        protected virtual void Update()
        {
            if (m_gameplayManager != null)
            {
                if (m_addedYOffset != m_gameplayManager.m_addedYOffset)
                {
                    m_addedYOffset = m_gameplayManager.m_addedYOffset;
                    m_yOffsetVector = Vector3.up * m_addedYOffset;
                }
                if (m_pathYsize != m_gameplayManager.m_pathYsize)
                {
                    m_pathYsize = m_gameplayManager.m_pathYsize;
                    m_pathYsizeVector = Vector3.up * m_pathYsize;
                }
            }
		    
            if (m_drawLine)
            {
                if (m_idealPath != null)
	            {
                    Vector3 camPos = Camera.main.transform.position;
                    int nverts = m_drawPoints;
                    Vector3[] verts = new Vector3[nverts * 2];
                    Vector3[] normals = new Vector3[nverts * 2];
                    Vector3 posOffset = (m_cacheValid ? m_cachedTransformPosition : transform.position);
                    Matrix4x4 worldToLocalMatrix = (m_cacheValid ? m_cachedTransformWorldToLocal : transform.worldToLocalMatrix);
                    float stepSize = 1.0f / (nverts - 1.0f);
                    for (int i = 0; i < nverts; i++)
                    {
                        Vector3 pointPos;
                        Vector3 forward;
                        // Before any section is logged the ribbon follows the resting path.
                        // Afterwards it follows the stored ideal points, with the vertical offset
                        // added back.
                        if (!m_hasIdealPath)
                        {
                            pointPos = GetRestIdealPoint(i * stepSize);
                            forward = GetForward(i * stepSize);
                        }
                        else
                        {
                            pointPos = m_idealPathPoints[i];
                            pointPos += m_yOffsetVector;
                            forward = m_idealPathForward[i];
                        }
                        Vector3 toPoint = pointPos - camPos;
                        // The cross product of the view ray and the path direction gives a unit
                        // sideways vector. Placing the two vertices at plus and minus this vector
                        // makes a strip 2 units wide that always faces the camera.
                        Vector3 sideNormal = Vector3.Normalize(Vector3.Cross(toPoint, forward));
                        verts[i * 2] = pointPos - sideNormal;
                        verts[i * 2 + 1] = pointPos + sideNormal;

                        verts[i * 2]     -= posOffset;
                        verts[i * 2 + 1] -= posOffset;

                        verts[i * 2] = worldToLocalMatrix * verts[i * 2];
                        verts[i * 2 + 1] = worldToLocalMatrix * verts[i * 2 + 1];
                    }
                    m_idealPath.normals = normals;
                    m_idealPath.vertices = verts;
                }
            }
	    }
        /// <summary>
        /// The Side camera keeps only the vertical offset and TopDown keeps only the horizontal
        /// offset. For example, (3, 4) becomes (0, 4) in Side mode and (3, 0) in TopDown mode.
        /// </summary>
        private Vector2 LockOffset(Vector2 offset, ExerciseManager.CameraModeType cameraType)
        {
            if (cameraType == ExerciseManager.CameraModeType.Side)
            {
                return new Vector2(0, offset.y);
            }
            else if (cameraType == ExerciseManager.CameraModeType.TopDown)
            {
                return new Vector2(offset.x, 0);
            }
            else
            {
                return offset;
            }
        }
        public bool HasGameplayPath() { return m_hasIdealPath; }
        public void ClearIdealPath()
        {
            m_hasIdealPath = false;
        }
        /// <summary>
        /// Refreshes the offsets first so the stored points use current values. It then samples the
        /// section at m_drawPoints evenly spaced t values from 0 to 1; with 100 points the step is
        /// 1/99.
        /// </summary>
        public void LogIdealPath(Section section, ExerciseManager.CameraModeType cameraType, int exerciseSection)
        {
			if (m_gameplayManager != null)
			{
				m_addedYOffset = m_gameplayManager.m_addedYOffset;
				m_yOffsetVector = Vector3.up * m_addedYOffset;
				m_pathYsize = m_gameplayManager.m_pathYsize;
				m_pathYsizeVector = Vector3.up * m_pathYsize;
			}
            int nverts = m_drawPoints;
            if (m_idealPathPoints == null || nverts != m_idealPathPoints.Length)
            {
                m_idealPathPoints = new Vector3[nverts];
            }
            if (m_idealPathForward == null || nverts != m_idealPathForward.Length)
            {
                m_idealPathForward = new Vector3[nverts];
            }
            if (m_rawPoints == null || nverts != m_rawPoints.Length)
            {
                m_rawPoints = new Vector2[nverts];
            }
            float stepSize = 1.0f / (nverts - 1.0f);
            for (int i = 0; i < nverts; i++)
            {
                float t = i * stepSize;
                Vector2 offset = LockOffset(section.GetOffset(t, exerciseSection), cameraType);
                Vector2 offsetLater = LockOffset(section.GetOffset(t + 0.005f, exerciseSection), cameraType);
                Vector2 offsetEarlier = LockOffset(section.GetOffset(t - 0.005f, exerciseSection), cameraType);

                // The direction is a central difference between points 0.005 before and after t,
                // each built with its own locked offset.
                m_idealPathForward[i] = (GetPoint(t + 0.005f, offsetLater) - GetPoint(t - 0.005f, offsetEarlier)).normalized;
                // The vertical offset that GetPoint adds is removed here; the Update ribbon adds
                // it back when drawing.
                m_idealPathPoints[i] = (GetPoint(t, offset) - m_yOffsetVector);
                m_rawPoints[i] = offset;
            }

            m_hasIdealPath = true;
        }
        public Vector3 GetForward(float t)
        {
            // Samples points 0.01 to either side of t, so the result also works at t = 0 and t = 1
            // on paths that extrapolate past their ends.
            return (GetPoint(t + 0.01f) - GetPoint(t - 0.01f)).normalized;
        }
        /// <summary>
        /// Only paths within the squared search range are considered. A candidate that beats either
        /// stored distance goes into the second slot while the first slot's distance is smaller,
        /// and into the first slot otherwise. The array is reallocated only when the count changes.
        /// The player is notified only when the count or an entry actually changed; the force
        /// parameter is not read here.
        /// </summary>
        public virtual void FixupNextPaths(bool force)
        {
            Vector3 endPoint = GetEndPoint();
            Path closestPath = null;
            Path secondClosestPath = null;
            float closestDistSqr = float.PositiveInfinity;
            float secondClosestDistSqr = float.PositiveInfinity;
            float searchRangeSqr = m_nextPathSearchRange * m_nextPathSearchRange;
            for (int i = 0, e = ms_enabledPaths.Count; i < e; ++i) 
            {
                var path = ms_enabledPaths[i];
                Vector3 deltaToStart = path.transform.position - endPoint;
                float distSqr = deltaToStart.sqrMagnitude;
                if (distSqr > searchRangeSqr) 
                {
                    continue;
                }
                if (distSqr < closestDistSqr || distSqr < secondClosestDistSqr) 
                {
                    if (closestDistSqr < secondClosestDistSqr) 
                    {
                        secondClosestPath = path;
                        secondClosestDistSqr = distSqr;
                    }
                    else 
                    {
                        closestPath = path;
                        closestDistSqr = distSqr;
                    }
                }
            }
            bool change = false;
            int newNextPathsSize =
                secondClosestPath != null ? 2 :
                closestPath != null       ? 1 :
                /* otherwise */             0;

            if (m_nextPath.Length != newNextPathsSize) 
            {
                m_nextPath = new Path[newNextPathsSize];
                change = true;
            }
            if (secondClosestPath != null) 
            {
                if (m_nextPath[1] != secondClosestPath) 
                {
                    change = true;
                }
                m_nextPath[1] = secondClosestPath;
            }
            if (closestPath != null) 
            {
                if (m_nextPath[0] != closestPath) 
                {
                    change = true;
                }
                m_nextPath[0] = closestPath;
            }
            if (change && Player.Instance != null)
            {
                Player.Instance.PathFixupOccurred();
            }
        }
        public virtual Vector3 GetRestIdealPoint(float t)
        {
            // When Y movement is clamped, the resting point is raised by the path Y size.
            if (ExerciseManager.Instance.IsClampingYMovement())
            {
                Vector3 pointPos = GetPoint(t) + m_pathYsizeVector;
                return pointPos;
            }
            else
            {
                return GetPoint(t);
            }
        }
        /// <summary>
        /// Outside the open range (0, 1), or before any logging, this falls back to the resting
        /// point. Inside it, t is linearly interpolated between stored samples; for example t = 0.5
        /// with 100 points gives gs = 49.5, which blends points 49 and 50 equally.
        /// </summary>
        public Vector3 GetIdealPoint(float t)
        {
            if (!m_hasIdealPath || t <= 0 || t >= 1)
	        {
                return GetRestIdealPoint(t);
	        }
            int nverts = m_drawPoints;
            float gs = t * (nverts-1);
			int gsi = Mathf.FloorToInt(gs);
			if (gsi >= nverts - 1)
			{
	            return m_idealPathPoints[nverts - 1];
			}
			else if (gsi < 0)
			{
	            return m_idealPathPoints[0];
			}
		    return Vector3.Lerp(m_idealPathPoints[gsi], m_idealPathPoints[gsi + 1], gs - gsi);
        }
        /// <summary>
        /// Uses the same interpolation as GetIdealPoint, but over the raw 2D section offsets.
        /// Outside (0, 1) it returns the resting offset: up by the path Y size when Y is clamped,
        /// otherwise zero.
        /// </summary>
        public Vector2 Get2DPoint(float t)
        {
            if (!m_hasIdealPath || t <= 0 || t >= 1)
            {
                if (ExerciseManager.Instance.IsClampingYMovement())
                {
                    return m_pathYsizeVector2;
                }
                else
                {
                    return Vector2.zero;
                }
            }
            int nverts = m_drawPoints;
            float gs = t * (nverts - 1);
            int gsi = Mathf.FloorToInt(gs);
            if (gsi >= nverts - 1)
            {
                return m_rawPoints[nverts - 1];

            }
            else if (gsi < 0)
            {
                return m_rawPoints[0];
            }
            return (Vector2)Vector3.Lerp(m_rawPoints[gsi], m_rawPoints[gsi + 1], gs - gsi);
        }
        public virtual Vector3 GetPoint(float t)
        {
            Vector3 posOffset = m_cacheValid ? m_cachedTransformPosition : transform.position;
            Vector3 forward = m_cacheValid ? m_cachedTransformForward : transform.forward;
            return posOffset + (forward * t * 10.0f) + m_yOffsetVector;
        }
        public virtual Vector3 GetPoint(float t, Vector2 offset)
        {
            Vector3 up = m_cacheValid ? m_cachedTransformUp : transform.up;
            Vector3 right = m_cacheValid ? m_cachedTransformRight : transform.right;
            return GetPoint(t) + (up * offset.y) + (right * offset.x);
        }
        public virtual Vector3 GetStartPoint() { return m_cacheValid ? m_cachedTransformPosition : transform.position; }
        public virtual Vector3 GetJoinMarker(bool useVerticalBranch)
        {
            if (useVerticalBranch)
            {
                return m_verticalJoinMarker == null ? GetEndPoint() : m_verticalJoinMarker.position;
            }
            else
            {
                return m_joinMarker == null ? GetEndPoint() : m_joinMarker.position;
            }
        }
        /// <summary>
        /// This uses the same 10-unit length as GetPoint, but without the Y offset, because it
        /// serves as the search origin for linking paths.
        /// </summary>
        public virtual Vector3 GetEndPoint() {
            Vector3 posOffset = m_cacheValid ? m_cachedTransformPosition : transform.position;
            Vector3 forward = m_cacheValid ? m_cachedTransformForward : transform.forward;
            return posOffset + (forward * 10.0f);
        }

        /// <summary>
        /// Returns the length of the path at the closest point to the player.
        /// </summary>
        /// <param name="playerPos">A transform of the player, specifically the point where the player is hitting.</param>
        public virtual float GetClosestPoint(Vector3 playerPos)
        {
            // Projects the player onto the forward axis and scales by 0.1 to turn units into t.
            // The result is not clamped: a player 15 units ahead gives 1.5.
            Vector3 playerRelative = playerPos - GetPoint(0);
            Vector3 forward = m_cacheValid ? m_cachedTransformForward : transform.forward;
            float dot = Vector3.Dot(playerRelative, forward);
            float dist = dot * 0.1f;
            return dist;
        }
        /// <summary>
        /// Returns the length of the path at the closest point to the player, what the closest point is, and the forward direction of the path at that point.
        /// </summary>
        /// <param name="playerPos">A transform of the player, specifically the point where the player is hitting.</param>
        /// <param name="pathPoint">The point on the path closest to the player.</param>
        /// <param name="forward">The forward direction of the path at the pathPoint.</param>
        public virtual bool GetClosestPoint(Vector3 playerPos, out Vector3 pathPoint, out Vector3 forward){
            // Returns true when the projected t lies beyond the end of the path (t > 1).
            float distT = GetClosestPoint(playerPos);
            pathPoint = GetPoint(distT);
            forward = GetForward(distT);
            
            return (distT > 1.0f) ? true : false;
        }
        /// <summary>
        /// Find how far along this or linked paths the player will be if they move along the path by a certain distance, using the relative length of each path
        /// </summary>
        /// <param name="playerPathT">The currect t value the player is at on this path</param>
        /// <param name="distance">The distance to travel along multiple paths</param>
        /// <param name="offSplineDistMulti">If the player is going to travel above t=1. This is the scalar that is used</param>
        /// <param name="autoBranch">If we don't have a player to ask about, which path should they choose</param>
        /// <param name="newPath">The new path hit</param>
        /// <param name="newT">The new t value along the new path</param>
        /// <returns>If we could connect the lengths of paths to achieve the desired distance, false if we hit the end of a path and can't continue</returns>
        public bool GetDistOffsetAlongIdeal(float playerPathT, float distance, float offSplineDistMulti, bool autoBranch, out Path newPath, out float newT)
        {
            // Walks forward in t steps of 0.005, summing straight-line distances between ideal
            // points until the distance is used up. The final step is split proportionally.
            bool success = true;
            newPath = this;
            newT = playerPathT;
            float remainingDist = distance;
            Vector3 currentPos = GetIdealPoint(newT);
            Path newPathOption = null;
            // An empty successor list is refreshed once before choosing which path to continue
            // onto.
            if (m_nextPath.Length == 0)
            {
                FixupNextPaths(false);
            }
            // It continues automatically only when there is exactly one successor, or when
            // autoBranch is set and at least one exists. With two successors and no autoBranch,
            // the walk stays on this path.
            if (m_nextPath.Length == 1 ||
                (autoBranch && m_nextPath.Length > 0))
            {
                newPathOption = m_nextPath[0];
            }
            while (true)
            {
                if (newT + 0.005f > 1.0f)
                {
                    if (newPathOption != null)
                    {
                        // Carries the overshoot onto the next path: for example, newT = 0.997
                        // becomes 0.002 on the successor.
                        newT = newT - 0.995f;
                        newPath = newPathOption;
                        if (newPath.m_nextPath.Length == 1 ||
                            (autoBranch && newPath.m_nextPath.Length > 0))
                        {
                            newPathOption = newPath.m_nextPath[0];
                        }
                        else
                        {
                            newPathOption = null;
                        }
                    }
                    else
                    {
                        // With no successor, the walk keeps going past t = 1 on the same path and
                        // reports failure.
                        success = false;
                    }
                }
                Vector3 newPos = newPath.GetIdealPoint(newT + 0.005f);
                float deltaDist = Vector3.Distance(currentPos, newPos);
                // Distances measured beyond the end of the path are divided by offSplineDistMulti.
                if (newT > 1.0f)
                {
                    deltaDist /= offSplineDistMulti;
                }
                else if (newT + 0.005f > 1.0f)
                {
                    deltaDist /= (1.0f - newT + (newT + 0.005f - newT)) / 0.005f;
                }
                if (deltaDist > remainingDist)
                {
                    // Moves only the fraction of the last step still needed. For example, with 0.3
                    // remaining and a 0.6 step, t advances by 0.0025.
                    newT = newT + 0.005f * remainingDist / deltaDist;
                    return success;
                }
                remainingDist -= deltaDist;
                newT = newT + 0.005f;
                currentPos = newPos;
            }
        }
        /// <summary>
        /// Get the next path based on the input
        /// </summary>
        /// <param name="pathIndex">The input to create the next path</param>
        /// <returns>The new path</returns>
        public Path FindNextPath(int pathIndex)
        {
            // Relinks first so the index refers to current neighbours. An index outside the list
            // returns null.
            FixupNextPaths(false);
            if (pathIndex < 0 || pathIndex >= m_nextPath.Length)
            {
                return null;
            }
            return m_nextPath[pathIndex];
        }
        /// <summary>
        /// Informs the gameplay system that the player reached the start of the chunk
        /// </summary>
        public void PlayerReachedStart()
        {
            if (m_infiniteLandscapeChunk != null && InfiniteLandscapeManager.Instance != null)
			{
	            InfiniteLandscapeManager.Instance.PathStartReached(m_infiniteLandscapeChunk, this);
			}
        }
        /// <summary>
        /// Informs the gameplay system that the player reached the end of the chunk
        /// </summary>
        public void PlayerReachedEnd(bool jumpGame)
        {
            if (m_infiniteLandscapeChunk != null && InfiniteLandscapeManager.Instance != null)
            {
                InfiniteLandscapeManager.Instance.PathEndReached(m_infiniteLandscapeChunk, this, jumpGame);
            }
        }

        /// <summary>
        /// Returns all paths that are active in the scene
        /// </summary>
        public static Path[] GetAllPaths()
        {
            // The returned array is a snapshot; enabling or disabling paths later does not change
            // it.
            return ms_enabledPaths.ToArray();
        }
        /// <summary>
        /// Fills in the transform caches for all paths that don't already have it - used when we truly need to always have a cache.
        /// </summary>
        public static void CacheTransforms()
        {
            // Only paths not yet cached are filled; paths already cached keep their earlier
            // transform snapshot.
            foreach(Path path in ms_enabledPaths)
            {
                if (!path.m_cacheValid)
                {
                    path.CachePathTransforms();
                    path.m_cacheValid = true;
                }
            }
        }

        #endregion Path Things
    }
}
