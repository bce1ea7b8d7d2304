/*
 * Tracks reward unlocks grouped into categories, with progress kept in the active save profile's
 * reward state rather than in this component. UpdateRewards advances a category's next locked
 * reward. A reward whose count reaches its requirement becomes available and joins a queue of new
 * rewards. ShowAvailableReward displays the queue head; UnlockDisplayedReward unlocks it, drops it
 * from the queue and shows the next one a second later. OnProfileChanged rebuilds the queue for a
 * newly active profile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValedoHome
{

	/// <summary>
	/// Singleton called RewardsManager.
	/// </summary>
	[AddComponentMenu( "ValedoHome/Singletons/RewardsManager" )]
	public class RewardsManager : MonoBehaviour
	{
		static private RewardsManager ms_instance = null;
		static public RewardsManager Instance
		{
			get
			{
				return ms_instance;
			}
		}

		[SerializeField]
		private GameObject m_unlockRewardActionList;

		[SerializeField]
		private UISprite m_unlockedRewardSprite;

		[SerializeField]
		private UILabel m_unlockedRewardLabel;

		[System.Serializable]
		public class Reward
		{
			public UIAtlas m_spriteAtlas;

			public string m_spriteName;

			[LocalizationKey] public string m_description;
			[LocalizationKey] public string m_unlockDescription; // A different desctiption which is only post unlock... 

			public string m_saveID;

			/// <summary>
			/// Number of UpdateRewards increments the reward's stored value needs before the reward
			/// turns available.
			/// </summary>
			public int m_RequiredUnlocks;

			public string m_GooglePlayAchievement; // ID of matching Google Play achievement, if any

		};

		[System.Serializable]
		public class RewardCategory
		{

			[SerializeField]
			public List<Reward> m_rewards = new List<Reward>();

			public List<Reward> Rewards
			{
				get { return m_rewards;}
			}
		};


		/// <summary>
		/// Rewards that are available but not yet unlocked, in the order found; the head is the one
		/// ShowAvailableReward displays.
		/// </summary>
		private List<Reward> m_newRewards;

		private Reward m_currentDisplayedReward;

		[SerializeField]
		private float m_rewardThumbnailScale = 1.0f;

		public void ShowFakeReward()
		{
		}
		protected virtual void Awake()
		{
			ms_instance = this;

			m_newRewards = new List<Reward> ();
			m_currentDisplayedReward = null;
		}

		protected void OnProfileChanged(bool activeProfileSwitched)
		{
			// Only a real profile switch rebuilds the queue, with every available, locked reward
			// across all categories, skipping a reward already queued.
			if(activeProfileSwitched)
			{
				m_newRewards.Clear ();

				for(int i = 0; i < m_rewardCategory.Count; ++i)
				{
					foreach( Reward reward in m_rewardCategory[i].Rewards)
					{
						string saveID = reward.m_saveID;
						if( IsAvailable(saveID) && !IsUnlocked(saveID) && !m_newRewards.Contains(reward) )
						{
							m_newRewards.Add (reward);
						}
					}
				}
			}

		}


		private RewardState GetUnlockedRewards()
		{
			return SaveGameManager.Instance.ActiveSaveProfile.m_unlockedRewards;
		}

		public bool IsUnlocked( string saveID )
		{ 
			return GetUnlockedRewards().IsUnlocked( saveID ); 
		}

		public void Unlock( string saveID )
		{
			if (IsAvailable (saveID)) {
				GetUnlockedRewards ().Unlock (saveID);

				Global.BroadcastMessage ("OnRewardUnlocked");
			}
		}

		public bool IsAvailable( string saveID )
		{
			return GetUnlockedRewards().IsAvailable( saveID );
		}

		public void SetAvailable( string saveID )
		{
			GetUnlockedRewards().SetAvailable( saveID, true );
		}

		public void ClearRewards()
		{
			Global.BroadcastMessage("OnRewardsCleared");
			GetUnlockedRewards().Clear();
			SaveGameManager.Instance.CommitSaveGame();
		}

		public Reward GetReward( string saveID )
		{
			for(int i = 0; i < m_rewardCategory.Count; ++i)
			{
				foreach( Reward reward in m_rewardCategory[i].Rewards)
				{
					if(reward.m_saveID == saveID)
					{
						return reward;
					}
				}
			}
			return null;
		}

		public void GetReward( int categoryID, out string saveID, out int value, out int reqValue)
		{
			// These defaults mean no reward was found. An out-of-range category, or a category
			// whose rewards are all unlocked, leaves value and reqValue at -1 and saveID empty.
			value = -1;
			reqValue = -1;
			saveID = string.Empty;

			if(categoryID >= m_rewardCategory.Count)
			{
				return;
			}

			// Reports the first locked reward in list order, with its current count and
			// requirement.
			foreach( Reward reward in m_rewardCategory[categoryID].Rewards)
			{
				saveID = reward.m_saveID;
				if(!IsUnlocked(saveID))
				{
					value = GetUnlockedRewards().GetValue(saveID);
					reqValue = reward.m_RequiredUnlocks;
					return;
				}
			}
			saveID = string.Empty;
		}

		public void UpdateRewards(int categoryID)
		{
			if(categoryID >= m_rewardCategory.Count)
			{
				return;
			}

			// Available but locked rewards before it are only announced and queued. The first
			// reward that is neither available nor unlocked gets one increment, then the loop
			// breaks, so each call advances one reward per category.
			foreach(Reward reward in m_rewardCategory[categoryID].Rewards)
			{
				string saveID = reward.m_saveID;
				if(!IsAvailable(saveID) && !IsUnlocked(saveID))
				{
					GetUnlockedRewards().IncrementValue(saveID);
					Global.BroadcastMessage("OnRewardUpdated");

					// Example: with m_RequiredUnlocks 3, a stored value of 2 becomes 3 here, so
					// the reward turns available and is queued.
					if(GetUnlockedRewards().GetValue(saveID) >= reward.m_RequiredUnlocks )
					{
						GetUnlockedRewards().SetAvailable(saveID, true);

						if( !m_newRewards.Contains(reward) )
						{
							m_newRewards.Add (reward);
						}
					}
					break;
				}
				else if( IsAvailable(saveID) && !IsUnlocked(saveID))
				{
					Global.BroadcastMessage("OnRewardUpdated");

					if( !m_newRewards.Contains(reward) )
					{
						m_newRewards.Add (reward);
					}
				}
			}
		}

		public List<RewardCategory> GetRewards()
		{
			return m_rewardCategory;
		}

		public void ShowAvailableReward()
		{
			if( m_newRewards.Count == 0 )
			{
				return;
			}

			// The panel is shown when nothing is displayed, or when the displayed reward is still
			// locked and is not the queue head. If it is the head, the call does nothing and the
			// panel is not restarted.
			if(m_currentDisplayedReward == null || (!IsUnlocked(m_currentDisplayedReward.m_saveID) && m_currentDisplayedReward != m_newRewards[0] ))
			{
				m_currentDisplayedReward = m_newRewards[0];
	
				// If there are reward sprites and labels in the scene, use them.
				if(m_unlockedRewardSprite != null)
				{
					m_unlockedRewardSprite.atlas = m_currentDisplayedReward.m_spriteAtlas;
					m_unlockedRewardSprite.spriteName = m_currentDisplayedReward.m_spriteName;
					m_unlockedRewardSprite.MakePixelPerfect();
					m_unlockedRewardSprite.cachedTransform.localScale = Vector3.one * m_rewardThumbnailScale;
				}

				if(m_unlockedRewardLabel != null)
				{
					m_unlockedRewardLabel.text = Localization.Localize(m_currentDisplayedReward.m_unlockDescription);
				}

				// Play the action list that turns the panel on.

				ActionListManager.Cancel(m_unlockRewardActionList);
				ActionListManager.Execute(m_unlockRewardActionList, false, true);
			}

		}

		public void UnlockDisplayedReward()
		{
			if( m_currentDisplayedReward != null)
			{
				Unlock (m_currentDisplayedReward.m_saveID);
				m_currentDisplayedReward = null;

				// The displayed reward was taken from the queue head, so removing index 0 drops
				// that same reward.
				m_newRewards.RemoveAt(0);

				// The next queued reward is shown after one second; ShowAvailableReward returns at
				// once if the queue is empty.
				StartCoroutine(ShowAvailableRewardRoutine(1.0f));
			}
		}

		private IEnumerator ShowAvailableRewardRoutine(float delay)
		{
			yield return new WaitForSeconds(delay);

			ShowAvailableReward();

			yield return null;
		}

		//Filled in via Unity.
		[SerializeField]
		public List<RewardCategory> m_rewardCategory = new List<RewardCategory>();
		
	}
}
