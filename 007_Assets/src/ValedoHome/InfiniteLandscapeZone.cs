/*
 * Produces a zone's chunks in order from a list of rows, each giving one chunk source and a repeat
 * count chosen between its min and max. GetNextChunk turns a running counter into the row the
 * counter falls in and returns a chunk prefab from that row. When the counter passes the total, it
 * restarts, rerolls the repeats and hands the caller m_nextZone, so the manager continues in that
 * zone. Init runs once, on the first request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/InfiniteLandscape/InfiniteLandscapeZone")]
	public class InfiniteLandscapeZone : MonoBehaviour
	{
		[Serializable]
		public class ZoneRow
		{
			public int m_minNumberOfRepeats = 1;
			public int m_maxNumberOfRepeats = 1;
			
			public InfiniteLandscapeChunk m_specificChunk;
			public bool m_randomiseEveryRepeat = true;
			public GameObject m_randomChunkSet;
			
			private int m_numberOfRepeats;
			private InfiniteLandscapeChunk m_specificRandomChunk;
			
			public int NumberOfRepeats
			{
				get { return m_numberOfRepeats; }
				set { m_numberOfRepeats = value; }
			}
			
			public InfiniteLandscapeChunk SpecificRandomChunk
			{
				get { return m_specificRandomChunk; }
				set { m_specificRandomChunk = value; }
			}
		}
		
		public List<ZoneRow> m_chunkData = new List<ZoneRow>();
		
		public InfiniteLandscapeZone m_nextZone;
		
		private InfiniteLandscapeManager m_manager;
		private int m_numChunks;
		private int m_nextChunkIndex;
		
		protected virtual void OnEnable()
		{
		}
	
		private void Start()
		{
		}
		
		/// <summary>
		/// m_manager serves as the marker that setup has already run.
		/// </summary>
		private void Init(InfiniteLandscapeManager manager)
		{
			if (m_manager == null)
			{
				m_manager = manager;
				Reset();				
			}
		}
		
		private void Reset()
		{
			m_numChunks = 0;
			int numTypes = m_chunkData.Count;
			ZoneRow zoneRow;
			for (int i=0; i<numTypes; ++i)
			{
				zoneRow = m_chunkData[i];
				
				if (zoneRow.m_maxNumberOfRepeats > zoneRow.m_minNumberOfRepeats)
				{
					// Integer Random.Range excludes the upper bound, hence the +1: min 1 and max 3
					// give 1, 2 or 3 repeats.
					zoneRow.NumberOfRepeats = UnityEngine.Random.Range(zoneRow.m_minNumberOfRepeats, zoneRow.m_maxNumberOfRepeats+1);
				}
				else
				{
					zoneRow.NumberOfRepeats = zoneRow.m_minNumberOfRepeats;
				}
				
				// A row with no fixed chunk that does not randomise every repeat picks one child
				// here, and that child is reused for every repeat until the next Reset.
				if (zoneRow.m_specificChunk == null
					&& zoneRow.m_randomiseEveryRepeat == false
					&& zoneRow.m_randomChunkSet)
				{
					// Passing true includes inactive children.
					InfiniteLandscapeChunk[] childChunks = zoneRow.m_randomChunkSet.GetComponentsInChildren<InfiniteLandscapeChunk>(true);
					if (childChunks.Length > 0)
					{
						int childIndex = UnityEngine.Random.Range(0, childChunks.Length);
						zoneRow.SpecificRandomChunk = childChunks[childIndex];
					}
				}
						
				m_numChunks += zoneRow.NumberOfRepeats;
			}
		}

		public InfiniteLandscapeChunk GetNextChunk(InfiniteLandscapeManager manager, out InfiniteLandscapeZone newZone, out bool isLastChunkOfZone)
		{
			Init(manager);
			isLastChunkOfZone = false;
			newZone = this;
			
			// Example: with rows of 2 and 3 repeats and a counter of 3, row 0 removes 2, leaving
			// 1; row 1 has 3, more than 1, so row 1 is used. A counter of 2 subtracts exactly to 0
			// and also lands on row 1.
			int extractChunkIndex = m_nextChunkIndex;
			int i = 0;
			ZoneRow zoneRow;
				// determine which of my checks we are from
			do 
			{
				zoneRow = m_chunkData[i];
				
				if (zoneRow.NumberOfRepeats <= extractChunkIndex)
				{
					extractChunkIndex -= zoneRow.NumberOfRepeats;
					++i;
				}
				else
				{
					extractChunkIndex = 0;
				}
			}
			while (extractChunkIndex > 0);
			
			zoneRow = m_chunkData[i];
			
			InfiniteLandscapeChunk nextChunk = GetNextChunk(zoneRow);
			
			++m_nextChunkIndex;
			// After the last chunk the counter restarts and the repeats are rerolled; newZone
			// stays this zone when no next zone is set.
			if (m_nextChunkIndex >= m_numChunks)
			{
				if (m_nextZone != null)
				{
					newZone = m_nextZone;
				}
				m_nextChunkIndex = 0;
				isLastChunkOfZone = true;
				Reset();
			}
			
			return nextChunk;
		}
		
		/// <summary>
		/// A fixed chunk wins, then a fresh random child on each call, then the child picked at
		/// Reset; the result is null when there is no set or the set is empty.
		/// </summary>
		private InfiniteLandscapeChunk GetNextChunk(ZoneRow row)
		{
			if (row.m_specificChunk == null)
			{
				if (row.m_randomiseEveryRepeat == true)
				{
					if (row.m_randomChunkSet)
					{
						InfiniteLandscapeChunk[] childChunks = row.m_randomChunkSet.GetComponentsInChildren<InfiniteLandscapeChunk>(true);
						if (childChunks.Length > 0)
						{
							int childIndex = UnityEngine.Random.Range(0, childChunks.Length);
							return childChunks[childIndex];
						}
						else
						{
							return null;
						}
					}
					else
					{
						return null;
					}
				}
				else
				{
					return row.SpecificRandomChunk;
				}
			}
			else
			{
				return row.m_specificChunk;
			}
		}
	}
}
