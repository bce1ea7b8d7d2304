/*
 * Manages one landscape chunk containing paths and up to two branch nodes. Awake counts the
 * non-null branches, finds the parent region and caches the highest end-point z of the chunk's
 * paths. Update deactivates the chunk once the main camera is 250 units past that z. Activate and
 * Deactivate toggle the object, Deactivate also clears the populated flag, and Populate asks the
 * gameplay manager to fill the first path, recording only a successful result.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/InfiniteLandscape/InfiniteLandscapeChunk")]
	public class InfiniteLandscapeChunk : MonoBehaviour
	{
		[SerializeField] private bool m_clearPreviousGameplay;
		[SerializeField] private bool m_allowGameplay;
		
		// These are the entrance and exit nodes for each chunk.
		public InfiniteLandscapeChunkBranch[] m_branches = new InfiniteLandscapeChunkBranch[2];
		private InfiniteLandscapeRegion m_region;
		private int m_noofBranches;
		private bool m_populated = false;
		private float m_maxZ;
		/// <summary>
		/// Keeps the last camera found, so a later missing Camera.main does not clear it.
		/// </summary>
		private Transform m_cameraTransform;

		protected void Awake()
		{
			// work out how many branches there
			m_noofBranches = 0;
			for (int i = 0; i < m_branches.Length; i++)
			{
				if (m_branches[i] != null)
				{
					m_noofBranches ++;
				}
			}

			m_region = transform.GetComponentInParent<InfiniteLandscapeRegion>();
			// Cached once, so paths moved after Awake do not change it.
			m_maxZ = GetMaxZ();

			EnsureValidCameraInstance();
		}

		private bool EnsureValidCameraInstance()
		{
			if (Camera.main != null)
			{
				m_cameraTransform = Camera.main.transform;
			}
			
			return m_cameraTransform != null;
		}
	
		private void Update()
		{
			if (!EnsureValidCameraInstance())
				return;

			if (m_cameraTransform.position.z > (m_maxZ + 250))
			{
				gameObject.SetActive(false);
			}
		}

		protected void OnDestroy()
		{
			// Destroying the chunk also clears its populated flag.
			Deactivate();
		}	
		
		protected virtual void OnEnable()
		{
			// Each enable reparents the chunk under the region found in Awake.
			transform.parent = m_region.transform;
		}

		public bool ClearPreviousGameplay
		{
			get
			{
				return m_clearPreviousGameplay;
			}
		}
		
		public bool AllowGameplay
		{
			get
			{
				return m_allowGameplay;
			}
		}
		
		public int NoofBranches
		{
			get
			{
				return m_noofBranches;
			}
		}
		
		public bool Populated
		{
			get
			{
				return m_populated;
			}
		}
		
		public void Activate()
		{
			gameObject.SetActive (true);
			Path.CacheTransforms();
		}
		
		public void Deactivate()
		{
			gameObject.SetActive (false);
			m_populated = false;
		}

		public GameObject GetAttachNode(int index)
		{
			// Only index 0 or 1 is accepted.
			if (index < 0 || index >= 2)
			{
				return null;
			}
			
			return m_branches[index].gameObject;
		}
		
		public Path GetFirstPath()
		{
			// there should only be one path goes in here (because the chunks can hold branches, we dont want to follow one of those
			Path[] paths = gameObject.GetComponentsInChildren<Path>(true);
			
			if (paths.Length > 0)
				return paths[0];
			
			return null;
		}

		public float GetMaxZ()
		{
			Path[] paths = gameObject.GetComponentsInChildren<Path>(true);

			if (paths.Length > 0)
			{
				float maxZ = float.MinValue;

				for (int i = 0; i < paths.Length; i++)
				{
					var endpointOfPath = paths[i].GetEndPoint();
					if (endpointOfPath.z > maxZ)
					{	
						maxZ = endpointOfPath.z;
					}
				}

				return maxZ;
			}

			// With no paths, the chunk's own z is used.
			return transform.position.z;
		}

		public void Populate(GameplayManager gameplayManager)
		{
			if (gameplayManager.PopulateNextPath(GetFirstPath()))
			{
				m_populated = true;
			}
		}
	}
}
