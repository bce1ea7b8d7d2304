/*
 * Holds the jump population data sets for the jumping game. Init runs once, from Start or from an
 * earlier caller, and sets each set's m_totalTimeWindow to the sum of its jumps' time windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/JumpingPopulationZones")]
	public class JumpingPopulationZones : MonoBehaviour
	{
		[SerializeField]
		private List<GameplayManager.JumpPopulationData> m_zones = new List<GameplayManager.JumpPopulationData>();
		private bool m_initialised = false;
		
		// Use this for initialization
		protected virtual void Start ()
		{
			Init();
		}
		
		public void Init()
		{
			if (m_initialised == false)
			{
				m_initialised = true;
				for (int i=0; i < m_zones.Count; ++i)
				{
					m_zones[i].m_totalTimeWindow = 0.0f;					
					for (int j=0; j < m_zones[i].m_jumpData.Length; ++j)
					{
						m_zones[i].m_totalTimeWindow += m_zones[i].m_jumpData[j].m_timeWindow;
					}
				}
			}
		}
		
		public GameplayManager.JumpPopulationData GetZone(int index)
		{
			// An index past the end returns the last set: with 5 sets, 9 gives set 4.
			index = System.Math.Min(index, m_zones.Count-1);
			return m_zones[index];
		}
	}
}
