/*
 * Shows the progress toward the next reward in one category. RewardsManager supplies the reward's
 * save ID, the current progress and the total needed. The bar's x scale is set to their ratio, and
 * a completion message replaces the bar when no reward is left. Unlocking uses the save ID
 * remembered by the last refresh.
 */
using UnityEngine;

namespace ValedoHome
{
	public class RewardProgressDisplay : MonoBehaviour 
	{
		[SerializeField]
		private int m_rewardCategory;
		[SerializeField]
		private UISprite m_barSprite;
		[SerializeField]
		private GameObject m_bar;
		[SerializeField]
		private GameObject m_present;
		[SerializeField]
		private GameObject m_completeMessage;
	
		
		/// <summary>
		/// Save ID of the reward from the last OnRewardUpdated, later passed to Unlock.
		/// </summary>
		private string m_currentSaveID;
		
		void OnEnable()
		{
			OnRewardUpdated();
		}
		
		private void OnRewardUpdated()
		{
			int currentProgressOnReward 	= 0;
			int totalProgressNeededOnReward = 0;
	
			m_currentSaveID = string.Empty;
	
			
			RewardsManager.Instance.GetReward(m_rewardCategory,out m_currentSaveID,out currentProgressOnReward, out totalProgressNeededOnReward);
						
			//No awards left in category
			if(totalProgressNeededOnReward <= 0)
			{
							
				m_bar.SetActive(false);
				m_present.SetActive(false);
				m_completeMessage.SetActive(true);
				
				return;
			}
			
			//Enough awards left
			m_bar.SetActive(true);
			m_present.SetActive(true);
			m_completeMessage.SetActive(false);
			
			
			// Clamped to 0..1 before scaling; for example, 3 of 4 gives 0.75, and 5 of 4 gives 1.
			float progressPercentage = (float)currentProgressOnReward / (float)totalProgressNeededOnReward;
			
			
			if(progressPercentage < 0)
				progressPercentage = 0;
			if(progressPercentage > 1)
				progressPercentage = 1;
			
			m_barSprite.transform.localScale = new Vector3(progressPercentage,1f,1f);	
	
		}		
		
		/// <summary>
		/// Zero scale hides the bar until the next OnRewardUpdated.
		/// </summary>
		private void OnRewardsCleared()
		{	
			//Only reset the bar. It will be repopulated when we re-enter
			m_barSprite.transform.localScale = new Vector3(0f,0f,0f);	
			
		}

		private void UnlockReward()
		{		
			
			// Unlocks the reward, refreshes the bar for the next reward in the category, and then
			// commits the save game.
			RewardsManager.Instance.Unlock(m_currentSaveID);
						
			//Force Reward bar update
			OnRewardUpdated();
			
			SaveGameManager.Instance.CommitSaveGame();
			
			
		}
	}
}
