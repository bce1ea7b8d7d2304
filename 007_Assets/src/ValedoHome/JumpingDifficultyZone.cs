using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/JumpingDifficultyZone")]
	public class JumpingDifficultyZone : MonoBehaviour
	{
		[Serializable]
		public class JumpingDifficultyRow
		{
			public int m_minZoneIndex;
			public int m_maxZoneIndex;
			public int m_minNumberOfRepeats = 1;
			public int m_maxNumberOfRepeats = 1;
			
			int m_numberOfRepeats;
			int m_zoneIndex;
			
			public int NumberOfRepeats
			{
				get { return m_numberOfRepeats; }
				set { m_numberOfRepeats = value; }
			}
			public int ZoneIndex
			{
				get { return m_zoneIndex; }
				set { m_zoneIndex = value; }
			}
		}
		
		[SerializeField]
		private List<JumpingDifficultyRow> m_jumpingZones = new List<JumpingDifficultyRow>();

		private int m_numZones;
		private int m_nextZoneIndex;
		private JumpingPopulationZones m_zones;
		private bool m_initialised = false;
		
		// this is the sequence of random numbers that we get spaced out to ensure
		// even distribution of zones with repeats
		private RandomNumberGeneratorNoRepeats m_zoneRNG = new RandomNumberGeneratorNoRepeats(1);
		
		/// <summary>
		/// Returns false, and GetNextZone returns null, until a JumpingPopulationZones is found on
		/// the parent. It is retried on every call until then.
		/// </summary>
		private bool Init()
		{
			if (m_initialised == false)
			{
				m_zones = (JumpingPopulationZones)transform.parent.GetComponent (typeof(JumpingPopulationZones));
				// initialise if not already done
				if (m_zones != null)
				{
					m_zones.Init();
					
					m_initialised = true;
				
					// Reset runs only after the zones are initialised, and only once here. Later
					// passes are re-rolled from GetNextZone.
					Reset();
				}
			}
			
			return m_initialised;
		}
		
		private void Reset()
		{
			m_numZones = 0;
			m_nextZoneIndex = 0;
			int numRows = m_jumpingZones.Count;
			for (int i=0; i<numRows; ++i)
			{
				JumpingDifficultyRow row = m_jumpingZones[i];
				
				// Random.Range with ints excludes its upper end, hence the +1. A max at or below
				// the min always gives the min.
				if (row.m_maxNumberOfRepeats > row.m_minNumberOfRepeats)
				{
					// randomly choose number of repeats
					row.NumberOfRepeats = UnityEngine.Random.Range(row.m_minNumberOfRepeats, row.m_maxNumberOfRepeats+1);
				}
				else
				{
					// use min repeats
					row.NumberOfRepeats = row.m_minNumberOfRepeats;
				}
				
				if (row.m_maxZoneIndex > row.m_minZoneIndex)
				{
					// we randomly choose a number (not within a fixed range) that repeats after a certain amount of numbers
					// this spaces out zone repeats
					row.ZoneIndex = m_zoneRNG.GetRandomNumberInRange(row.m_minZoneIndex, row.m_maxZoneIndex+1);
				}
				else
				{
					// use min zone index
					row.ZoneIndex = row.m_minZoneIndex;
				}
				
				// m_numZones is the length of one pass: the sum of all rows' repeat counts.
				m_numZones += row.NumberOfRepeats;
			}
		}
		
		public GameplayManager.JumpPopulationData GetNextZone()
		{
			if (Init() == false)
			{
				return null;
			}
			
			// This walks the rows and subtracts each row's repeat count, to find the row that
			// holds slot m_nextZoneIndex. For example, with repeats 2 and 3, slot 3 becomes 1
			// after the first row, which falls in the second row.
			int extractZoneIndex = m_nextZoneIndex;
			int i = 0;
			JumpingDifficultyRow row;
				// determine which of my checks we are from
			do 
			{
				row = m_jumpingZones[i];
				
				if (row.NumberOfRepeats <= extractZoneIndex)
				{
					extractZoneIndex -= row.NumberOfRepeats;
					++i;
				}
				else
				{
					extractZoneIndex = 0;
				}
			}
			while (extractZoneIndex > 0);
			
			// The row is read again because the loop may have advanced i past the last row it
			// read.
			row = m_jumpingZones[i];
			
			++m_nextZoneIndex;
			// The zone index is read before Reset, because Reset draws a new ZoneIndex for each
			// row.
			int zoneToGet = row.ZoneIndex;
			// After the last slot of a pass, the repeat counts and zone indices are drawn again
			// for the next pass.
			if (m_nextZoneIndex >= m_numZones)
			{
				Reset();
			}
			
			return m_zones.GetZone(zoneToGet);
		}
	}
}
