/*
 * Shows one page of achievements, drawn from every category and chain in order, in a fixed row of
 * badges that can be paged back and forth. m_StartID is the flat index of the first achievement on
 * the page. PreviousPage and NextPage move it by the badge count, wrapping at either end, and then
 * redraw through OnAchievementUnlocked. Start counts the total once and hides the arrows when
 * everything fits on one page.
 */
using UnityEngine;

namespace ValedoHome
{
public class AchievementCollectionDisplay : MonoBehaviour
{
	[SerializeField]
	private AchievementBadgeDisplay[] m_AchievementBadges;
	[SerializeField]
	private GameObject[] m_Arrows;
	private int m_StartID;
	private int m_TotalAchievements;
	private void Start()
	{
        GetTotalAchievements();

		if(m_TotalAchievements <= m_AchievementBadges.Length)
		{
			foreach(GameObject go in m_Arrows)
			{
				go.SetActive(false);
			}
		}
	}

	private void OnEnable() 
    {
		OnAchievementUnlocked(0);

		
	}

	protected void OnAchievementUnlocked(int numUnlocked)
	{
		// Starts at -1 so that the first increment gives flat index 0.
		int achievementIndex = -1;
		int showListIndex = 0;


		//loop through each achievement chain group
		foreach(AchievementManager.AchievementCategory category in AchievementManager.Instance.GetAchievements())
		{
			for(  int chainIndex = 0; chainIndex < category.Chains.Count; ++chainIndex )
			{
				AchievementManager.AchievementChain achievementChain = category.Chains[chainIndex];

                for (int chainProgressIndex = 0; chainProgressIndex < achievementChain.Achievements.Count; ++chainProgressIndex)
                {
                    achievementIndex++;
                    if(achievementIndex < m_StartID)
                    {
                        continue;
                    }
                    else if(achievementIndex >= m_StartID + m_AchievementBadges.Length)
                    {
                        // On this path every badge has already been filled, so skipping the
                        // clearing loop below loses nothing.
                        return;
                    }

                    //get a quick reference to the achievement
                    AchievementManager.Achievement achievement = achievementChain.Achievements[chainProgressIndex];

                    m_AchievementBadges[showListIndex].SetAchievement(achievement);
                    showListIndex++;


                }
			}
		}

        // On a short last page, badges past the final achievement get null, which hides their
        // children.
        for (int badgeIndex = showListIndex; badgeIndex < m_AchievementBadges.Length; badgeIndex++)
        {
            m_AchievementBadges[badgeIndex].SetAchievement(null);
        }
	} 

	public void PreviousPage()
	{
		if(m_StartID <= 0)
		{
			// Wraps to the last page: with 10 achievements and 4 badges, numRows = ceil(10/4) = 3,
			// so m_StartID = 8.
			int numRows = Mathf.CeilToInt((float)m_TotalAchievements / (float)m_AchievementBadges.Length);
			m_StartID = (numRows - 1) * m_AchievementBadges.Length;
		}
		else
		{
			m_StartID -= m_AchievementBadges.Length;
		}

		// With no achievements, numRows is 0 and the start would be negative, so it is clamped to
		// 0.
		if(m_StartID < 0)
		{
			m_StartID = 0;
		}

		OnAchievementUnlocked(0);
	}

	public void NextPage()
	{
		// Wraps to 0 from the last page: with 10 achievements and 4 badges, a start of 8 is at
		// least 6, so it goes to 0, while a start of 4 moves to 8.
		if(m_StartID >= m_TotalAchievements - m_AchievementBadges.Length)
		{
			m_StartID = 0;
		}
		else
		{
			m_StartID += m_AchievementBadges.Length;
		}

		OnAchievementUnlocked(0);
	}

	private void GetTotalAchievements()
	{
        foreach (AchievementManager.AchievementCategory category in AchievementManager.Instance.GetAchievements())
        {
            for (int chainIndex = 0; chainIndex < category.Chains.Count; ++chainIndex)
            {
                AchievementManager.AchievementChain achievementChain = category.Chains[chainIndex];
                m_TotalAchievements += achievementChain.Achievements.Count;
            }
        }
	}
}
}
