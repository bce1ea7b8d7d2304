/*
 * Streams a landscape built from chunk prefabs, keeping at most m_numChunks live copies in a ring
 * buffer. Start loads the exercise's region scene additively. The region's own Start then calls
 * RegionLoaded, which fills the buffer from the region's first zone and lifts the scene-start
 * blocker that Awake set. After that, PathStartReached runs as players enter chunk paths: it
 * appends chunks one at a time, or after a branch chunk it picks the exit nearest the path end and
 * refills from there. New chunks get gameplay through PopulateGameplay unless a skip count, the
 * populate flag or a chunk's clear-previous setting holds it back.
 */
using UnityEngine;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/InfiniteLandscape/InfiniteLandscapeManager")]
	public class InfiniteLandscapeManager : MonoBehaviour
	{
		/// <summary>
		/// Capacity of the chunk ring buffer; it also caps how many chunks RegionLoaded places up
		/// front.
		/// </summary>
		public int m_numChunks = 5;
		
		public Transform m_skyDomeParent;
		/// <summary>
		/// Becomes the starting skip count only in the flying game type; jumping starts with no
		/// skipped chunks.
		/// </summary>
		public int m_skipGameplayOnFirstChunks = 1;
		
		
		public MusicManager m_musicManager;
		
		private GameplayManager m_gameplayManager;
		
		private InfiniteLandscapeRegion m_currentRegion;
		private InfiniteLandscapeZone m_chunkZone;
		private InfiniteLandscapeZone m_returnToZone;
		
		/// <summary>
		/// Slot of the oldest live chunk, which GetFirstPath reads and which is destroyed first
		/// when the buffer is full.
		/// </summary>
		private int m_firstChunkIndex;
		/// <summary>
		/// Slot of the newest chunk, -1 until the first one is placed; new chunks attach to its
		/// nodes.
		/// </summary>
		private int m_lastChunkIndex;
		/// <summary>
		/// Slot the next chunk will take; when it equals m_firstChunkIndex and that slot is filled,
		/// the buffer is full.
		/// </summary>
		private int m_nextChunkIndex;
		
		private bool m_initialised;
		
		private int m_numActiveChunks;

		/// <summary>
		/// A chunk with ClearPreviousGameplay clears this, so chunks added after it stay empty;
		/// PopulateGameplayAfterChunk sets it again when the player reaches that chunk.
		/// </summary>
		private bool m_populateGameplay = true;
		/// <summary>
		/// Set when a branch is chosen, so that the next chunk actually populated first clears all
		/// existing paths.
		/// </summary>
		private bool m_clearPreviousGameplay;
		/// <summary>
		/// Counts populated single-exit chunks left before the next branch; at zero the manager
		/// switches to the branch zone or asks ZoneManager to branch.
		/// </summary>
		private int m_numGameplayChunksUntilNextBranch;
		/// <summary>
		/// Counts populated chunks the player still has to finish before ZoneManager moves the
		/// player's zone on.
		/// </summary>
		private int m_numGameplayChunksLeftInZone;
		private bool m_startMusicPlayed = false;

		private InfiniteLandscapeChunk[] m_chunks; 
		
		/// <summary>
		/// While this is positive, each PopulateGameplay call only decrements it, so the first
		/// chunks get no gameplay.
		/// </summary>
		private int m_skipGameplayChunkCount;
		
		private static InfiniteLandscapeManager ms_instance;
		public static InfiniteLandscapeManager Instance { get { return ms_instance; } }

		protected virtual void Awake()
		{
			ms_instance = this;
			// The blocker is held until RegionLoaded removes it, once the region scene has
			// reported in.
			Global.AddBeginSceneBlocker();
		}
		
		protected void OnDestroy()
		{
			if (ms_instance == this)
			{
				ms_instance = null;
			}
		}
		
		protected void Start()
		{
			// Gameplay is driven only when a ZoneManager exists; otherwise m_gameplayManager stays
			// null and chunks are placed without gameplay.
			m_gameplayManager = ZoneManager.Instance != null ? GameplayManager.Instance : null;
			
			m_chunks = new InfiniteLandscapeChunk[m_numChunks];
			
			m_initialised = false;
			
			switch(ExerciseManager.Instance.CurrentExerciseModeData().m_gameType)
			{
			case ExerciseManager.GameType.Flying:
				m_skipGameplayChunkCount = m_skipGameplayOnFirstChunks;
				break;
			case ExerciseManager.GameType.Jumping:
				m_skipGameplayChunkCount = 0;
				break;
			}
			
			string regionName = ExerciseManager.Instance.CurrentExerciseGroupData().m_regionName;
			// The loaded scene's InfiniteLandscapeRegion calls RegionLoaded from its Start, which
			// continues the setup.
			Application.LoadLevelAdditive(regionName);
		}
		
		public void RegionLoaded(InfiniteLandscapeRegion region)
		{
			// Once the buffer is built, later region reports are ignored.
			if (m_initialised)
			{
				return;
			}
			
			m_currentRegion = region;
			
			m_chunkZone = m_currentRegion.FirstZone;
			
			SkyDome skyDome = m_currentRegion.SkyDome;
			if (skyDome != null && m_skyDomeParent != null)
			{
				skyDome.transform.parent = m_skyDomeParent; 
			}
			
			if (ZoneManager.Instance != null)
			{
				ZoneManager.Instance.SetStartZone ();
				m_numGameplayChunksUntilNextBranch = ZoneManager.Instance.GetZoneLength();
			}
			else
			{
				// Without a ZoneManager, a branch comes after three counted chunks.
				m_numGameplayChunksUntilNextBranch = 3;
			}
			m_numGameplayChunksLeftInZone = m_numGameplayChunksUntilNextBranch;
			m_returnToZone = null;
			
			m_firstChunkIndex = 0;
			m_nextChunkIndex = 0;
			m_lastChunkIndex = -1;
			
			// The buffer starts empty, so the first chunk has no predecessor and is placed at the
			// origin; the fill stops early after a branch chunk.
			AddNextChunks(0, m_numChunks);
	
			m_initialised = true;
			
			Player player = Player.Instance;
			if (player != null)
			{
				player.InitializeAfterRegionLoad(m_currentRegion.PlayerEffects, m_currentRegion.RegionCameraGroup);
			}
			
			Global.RemoveBeginSceneBlocker();
		}
		
		/// <summary>
		/// Destroys the chunk in a ring slot and empties the slot, so later lookups of that slot
		/// see null.
		/// </summary>
		private void DeactivateChunk(int index, float delaySeconds)
		{			
			if (m_chunks[index] != null)
			{				
				DeactivateChunk(m_chunks[index], delaySeconds);
				m_chunks[index] = null;
			}
		}
		
		private void DeactivateChunk(InfiniteLandscapeChunk chunk, float delaySeconds)
		{			
			// Destruction may be delayed, but the active count drops at once.
			Destroy(chunk.gameObject, delaySeconds);
			--m_numActiveChunks;
		}
		
		private InfiniteLandscapeChunk ActivateChunk(InfiniteLandscapeChunk chunk, GameObject attachToObject)
		{
			Vector3 newPos;
			Quaternion newRot;
			
			if (attachToObject != null)
			{
				newPos = attachToObject.transform.position;
				newRot = attachToObject.transform.rotation;
				// The clone sits at the previous chunk's attach node, snapped so that joins stay
				// on a 1-unit grid and turn in 90-degree steps.
				Maths.SnapPosToGrid(ref newPos , 1f);
				Maths.SnapOrientToGrid(ref newRot, 90f);
			}
			else
			{
				newPos = Vector3.zero;
				newRot = Quaternion.identity;
			}
			
			InfiniteLandscapeChunk newChunk = Instantiate(chunk, newPos, newRot) as InfiniteLandscapeChunk;
			if (newChunk != null)
			{
				// The clone goes under the same parent as the source chunk.
				newChunk.transform.parent = chunk.transform.parent;			
				
				newChunk.Activate();
				
				++m_numActiveChunks;
			}
			return newChunk;
		}

		/// <summary>
		/// Adds up to numChunksToAdd chunks. The first hangs off attach node firstAttachIndex of
		/// the newest chunk and the rest off node 0. Filling stops after any chunk with more than
		/// one branch, so the player's choice decides what follows; for example, with 5 to add and
		/// a branch as the third, only three are added.
		/// </summary>
		private void AddNextChunks(int firstAttachIndex, int numChunksToAdd)
		{
			AddNextChunk(firstAttachIndex);
			--numChunksToAdd;
			
			while (numChunksToAdd > 0)
			{
				AddNextChunk(0);
				--numChunksToAdd;
				
				// break if it's a branch
				if (GetLastChunk().NoofBranches > 1)
				{
					break;
				}
			}
		}

		private InfiniteLandscapeChunk GetLastChunk()
		{
			return m_lastChunkIndex < 0 ? null : m_chunks[m_lastChunkIndex];
		}
		
		private void AddNextChunk(int attachIndex)
		{
			// When the buffer is full, the oldest chunk is removed to free its slot for the new
			// one.
			if (m_nextChunkIndex == m_firstChunkIndex && m_chunks[m_firstChunkIndex] != null)
			{
				// normally we would not remove the first chunk straight away
				// because that will mean the GameplayManager will never have a chance
				// to populate it.
				//
				// cater for that now by using a delay.
				float delaySeconds = 1f;
				DeactivateChunk(m_firstChunkIndex, delaySeconds);
				m_firstChunkIndex = (m_firstChunkIndex + 1) % m_numChunks;
			}
			
			InfiniteLandscapeZone newZone;
			bool isLastChunkOfZone;
			// The zone hands back its successor in newZone, which becomes the current zone after
			// this chunk.
			InfiniteLandscapeChunk nextChunkToUse = m_chunkZone.GetNextChunk(this, out newZone, out isLastChunkOfZone);
			
			// If the zone yields no chunk, nothing changes, including the ring indices.
			if (nextChunkToUse == null)
			{
				return;
			}
					
			GameObject attachToObject = null;
			if (m_lastChunkIndex >= 0)
			{
				attachToObject = m_chunks[m_lastChunkIndex].GetAttachNode(attachIndex);
			}
			
			InfiniteLandscapeChunk chunk = ActivateChunk(nextChunkToUse, attachToObject);
			m_chunks[m_nextChunkIndex] = chunk;
			
			m_lastChunkIndex = m_nextChunkIndex;
			m_nextChunkIndex = (m_nextChunkIndex+1) % m_numChunks;
			m_chunkZone = newZone;
			
			int branches = chunk.NoofBranches;
			
			if (m_gameplayManager != null)
			{
				bool didClear = false;
				// A chunk reached while the skip count is still positive does not count toward the
				// next branch.
				if (m_skipGameplayChunkCount > 0)
				{
					didClear = true;
				}
				
				if (m_populateGameplay == true)
				{
					PopulateGameplay(chunk, false);
				}
				
				if (branches == 1)
				{
					// only check timing stuff if it's a balloon race
					if (chunk.AllowGameplay && !didClear)
					{
						--m_numGameplayChunksUntilNextBranch;
						if (m_numGameplayChunksUntilNextBranch == 0)
						{
							// If the region has a branch zone, chunks come from it next, and the
							// current zone is saved so the chunk after the branch can return to
							// it. Otherwise ZoneManager branches along exit 0 and the count
							// restarts from its zone length.
							InfiniteLandscapeZone branchZone = m_currentRegion.BranchZone;
							if (branchZone != null)
							{
								m_returnToZone = m_chunkZone;
								m_chunkZone = branchZone;
							}
							else
							{
								if (ZoneManager.Instance != null)
								{
									ZoneManager.Instance.Branch (0); 
									m_numGameplayChunksUntilNextBranch = ZoneManager.Instance.GetZoneLength ();
								}
							
								if (m_populateGameplay == true)
								{
									// This second call adds nothing when the first call already
									// populated the chunk, because PopulateGameplay skips
									// populated chunks.
									PopulateGameplay(chunk, false);
								}
							}
						}
					}
				}
				else
				{
					// A multi-exit chunk ends the branch zone's run, and the following chunks come
					// from the zone saved at the branch point.
					if (m_returnToZone)
					{
						m_chunkZone = m_returnToZone;
					}
				}
				
				// Populating stays off for later chunks until the player reaches this one.
				if (chunk.ClearPreviousGameplay)
				{
					m_populateGameplay = false;
				}
			}
			
		}
		
		/// <summary>
		/// Walks the ring forward from the slot after chunk to the newest slot and populates each
		/// chunk. It stops early once a chunk with ClearPreviousGameplay switches populating off.
		/// Each populate call clears all paths unless the call before it populated a chunk. If
		/// chunk is not in the buffer, the walk starts at slot 0.
		/// </summary>
		private void PopulateGameplayAfterChunk(InfiniteLandscapeChunk chunk)
		{
			int indexToPopulate = -1;
			int i;
			for (i=0; i<m_numChunks; ++i)
			{
				if (m_chunks[i] == chunk)
				{
					indexToPopulate = i;
					break;
				}
			}
			
			// Nothing follows the newest chunk.
			if (indexToPopulate == m_lastChunkIndex)
			{
				return;
			}

			bool didClear = false;
			m_populateGameplay = true;
			
			do
			{
				indexToPopulate = (indexToPopulate + 1) % m_numChunks;
				if (m_chunks[indexToPopulate] != null)
				{
					didClear = PopulateGameplay(m_chunks[indexToPopulate], !didClear);
				}
			}
			while (m_populateGameplay && indexToPopulate != m_lastChunkIndex);
		}
		
		/// <summary>
		/// Returns true only when this call populated the chunk. A positive skip count uses up the
		/// call before any other check, even for chunks that allow no gameplay.
		/// </summary>
		private bool PopulateGameplay(InfiniteLandscapeChunk chunk, bool clearPrevious)
		{
			if (m_skipGameplayChunkCount > 0)
			{
				--m_skipGameplayChunkCount;
				return false;
			}
			
			bool didClear = false;
			if (chunk.AllowGameplay && !chunk.Populated)
			{
				if (clearPrevious || m_clearPreviousGameplay)
				{
					m_gameplayManager.ClearAllPaths();
				}
				
				chunk.Populate(m_gameplayManager);
				// A pending clear is used up by the first chunk that is actually populated.
				m_clearPreviousGameplay = false;
				
				didClear = true;
				// Populating a chunk turns populating back on, but a clear-previous chunk switches
				// it off again right after.
				m_populateGameplay = true;
			}
			
			if (chunk.ClearPreviousGameplay)
			{
				m_populateGameplay = false;
			}
			
			return didClear;
		}
		
		/// <summary>
		/// Both animation getters return an empty string until a region has loaded.
		/// </summary>
		public string GetIntroAnimName()
		{
			if (m_currentRegion != null)
				return m_currentRegion.IntroAnimName;
			return string.Empty;
		}
		
		public string GetOutroAnimName()
		{
			if (m_currentRegion != null)
				return m_currentRegion.OutroAnimName;
			return string.Empty;
		}
		
		/// <summary>
		/// Switches to the region's end music with a zero fade time; it does nothing before a
		/// region loads or without a music manager.
		/// </summary>
		public void GameComplete_Internal()
		{
			if (m_currentRegion == null || m_musicManager == null)
			{
				return;
			}
			
			string music = m_currentRegion.EndMusic;
			
			// fade to normal
			m_musicManager.FadeToMusic(music, 0.0f);
		}
		
		/// <summary>
		/// Start music plays at most once per manager.
		/// </summary>
		public void PlayStartMusic()
		{
			if( m_currentRegion == null || m_musicManager == null || m_startMusicPlayed == true)
			{
				return;
			}
			
			string music = m_currentRegion.StartMusic;
			
			// fade to normal
			m_musicManager.FadeToMusic(music, 0.0f);
			
			m_startMusicPlayed = true;
		}
		
		/// <summary>
		/// Runs when a player starts a path in chunk. If the newest chunk has one exit, one chunk
		/// is appended, unless the player is still in the oldest chunk. If the newest chunk is a
		/// branch and the player has entered it, the exit is chosen and the route behind it is
		/// filled in.
		/// </summary>
		public void PathStartReached(InfiniteLandscapeChunk chunk, Path path)
		{
			InfiniteLandscapeChunk lastChunk = GetLastChunk();
			
			if (chunk.ClearPreviousGameplay)
			{
				// loop through all chunks before first branch chunk and populate them
				PopulateGameplayAfterChunk(chunk);
			}
			
			if (lastChunk == null || lastChunk.NoofBranches == 1)
			{
				// it's annoying as the last time this reach ends it does not always know how many branches will exist... but it does know that a choice has been made
				if (chunk != m_chunks[m_firstChunkIndex])
				{
					AddNextChunk(0);
				}
			}
			else
			{			
				if (lastChunk == chunk)
				{
					int numBranches = lastChunk.NoofBranches;
					// An exit is picked only while path.m_nextPath does not already list one next
					// path per branch.
					if (path.m_nextPath.Length != numBranches)
					{
						// choose the nextPath based on the location of the end-point of this path
						Vector3 endPoint = path.GetEndPoint();
						
						int attachIndex = 0;
						// Squared distances are enough to find the nearest attach node; an end
						// point 2 units from node 0 and 5 from node 1 compares 4 with 25 and picks
						// 0.
						float shortestDist = float.PositiveInfinity;
						int i;
						float dist;
						for (i=0; i<numBranches; ++i)
						{
							dist = Vector3.SqrMagnitude(endPoint - lastChunk.GetAttachNode(i).transform.position);
							
							if (dist < shortestDist)
							{
								shortestDist = dist;
								attachIndex = i;
							}
						}
						
						if (ZoneManager.Instance != null)
						{
							ZoneManager.Instance.Branch (attachIndex);
							m_numGameplayChunksUntilNextBranch = ZoneManager.Instance.GetZoneLength ();
						}
						
						Player player = Player.Instance;
						if (player != null)
						{
							player.BranchChosen (attachIndex);
						}
						
						// The first chunk populated after the turn clears all existing paths.
						m_clearPreviousGameplay = true;
						// Fills the rest of the buffer from the chosen exit, stopping at the next
						// branch.
						int remainingChunks = m_numChunks - 1;
						AddNextChunks(attachIndex, remainingChunks);
						
						if (chunk.ClearPreviousGameplay)
						{
							// loop through all chunks before first branch chunk and populate them
							PopulateGameplayAfterChunk(chunk);
						}
					}
				}
			}
		}
		
		public void PathEndReached(InfiniteLandscapeChunk chunk, Path path, bool jumpGame)
		{
			if (m_gameplayManager == null)
			{
				return;
			}
			
			// Only populated chunks count, and not in the jump game; at zero the player's zone
			// advances and the count restarts from ZoneManager's player zone length.
			if (chunk.Populated && !jumpGame)
			{
				--m_numGameplayChunksLeftInZone;
				if (m_numGameplayChunksLeftInZone == 0 && ZoneManager.Instance != null)
				{
					ZoneManager.Instance.IncPlayerZoneID ();
					m_numGameplayChunksLeftInZone = ZoneManager.Instance.GetPlayerZoneLength();
				}
			}
			
			// Whenever a gameplay manager exists, the finished path is cleared.
			m_gameplayManager.ClearPath(path);
			
		}
		
		public Path GetFirstPath()
		{
			// The oldest live chunk holds the first path; this returns null before the region
			// loads.
			return m_initialised ? m_chunks[m_firstChunkIndex].GetFirstPath() : null;
		}
		
		public InfiniteLandscapeRegion GetRegion()
		{
			return m_currentRegion;
		}
	}
}
