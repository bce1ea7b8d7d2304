/*
 * Pages through every reward in every RewardsManager category as one flat list, filling a fixed
 * row of badges. m_StartID is the flat index of the first badge on the page, and badges past the
 * end of the list are cleared. Start counts the rewards and hides the arrows when they all fit on
 * one page. PreviousPage and NextPage wrap around at the ends and redraw.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	public class RewardCollectionDisplay : MonoBehaviour
	{
		[SerializeField]
		private RewardBadgeDisplay[] m_RewardBadges;
		[SerializeField]
		private GameObject[] m_Arrows;
		

		/// <summary>
		/// Flat index of the first reward shown, always a multiple of the badge count after paging.
		/// </summary>
		private int m_StartID;
		private int m_TotalRewards;
		
		void Start()
		{	
			GetTotalRewards();
			if(m_TotalRewards <= m_RewardBadges.Length)
			{
				foreach(GameObject a in m_Arrows)
				{
					a.SetActive(false);
				}
			}
		}
		
		
		//called when enabled since we need to react to the reward manager all being set up...
		void OnEnable()
		{
			OnRewardUnlocked();
		}
		
		protected void OnRewardUnlocked()
		{
			// t is the running flat index over all categories, and x is the next badge slot to
			// fill.
			int t=-1;
			int x=0;
			List<RewardsManager.RewardCategory> Rewards = RewardsManager.Instance.GetRewards();
			for(int i=0;i<Rewards.Count;i++)
			{
				for(int j=0;j<Rewards[i].Rewards.Count;j++)
				{
					t++;
					if(t < m_StartID)
					continue;
					// Once the page is full, the method returns, which skips the clearing loop
					// because every badge has been set.
					if( t >= m_StartID + m_RewardBadges.Length)
					return;
					RewardsManager.Reward theReward = Rewards[i].Rewards[j];
					m_RewardBadges[x].SetReward(theReward);
					x++;
				}
			}

			for(int i=x;i<m_RewardBadges.Length;i++)
			{
				m_RewardBadges[i].SetReward(null);
			}
		}
		
		public void PreviousPage()
		{	
			if(m_StartID <= 0)
			{
			// Going back from the first page wraps to the last one. For example, 10 rewards with 4
			// badges gives 3 pages, so the start becomes 8.
			int TotalPages = Mathf.CeilToInt((float)m_TotalRewards/(float)m_RewardBadges.Length);
			m_StartID = (TotalPages-1) * m_RewardBadges.Length;
			}
			else
			{
			m_StartID -= m_RewardBadges.Length;
			}
			
			if(m_StartID < 0)
			{
				m_StartID = 0;
			}
			
			OnRewardUnlocked();
		}
		
		public void NextPage()
		{	
			// From the last page, paging forward wraps to 0. For example, with 10 rewards and 4
			// badges the threshold is 6: start 4 moves to 8, and start 8 wraps to 0.
			if(m_StartID >= (m_TotalRewards - m_RewardBadges.Length))
			{
				m_StartID = 0;
			}
			else
			{
			m_StartID += m_RewardBadges.Length;
			}

			OnRewardUnlocked();
		}

		/// <summary>
		/// Adds to m_TotalRewards without resetting it; Start is the only caller shown.
		/// </summary>
		private void GetTotalRewards()
		{
			List<RewardsManager.RewardCategory> Rewards = RewardsManager.Instance.GetRewards();
			for(int i=0;i<Rewards.Count;i++)
			{
				m_TotalRewards += Rewards[i].Rewards.Count;
			}
		}
		
	}
	
}
