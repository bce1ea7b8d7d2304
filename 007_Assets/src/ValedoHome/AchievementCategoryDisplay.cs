using UnityEngine;

namespace ValedoHome
{
public class AchievementCategoryDisplay : MonoBehaviour 
{
    [SerializeField] 
    private int m_AchievementCategoryID;
    [SerializeField]
    private AchievementBadgeDisplay[] m_AchievementBadges;
    [SerializeField] 
    private UILabel m_titleLabel;		//Reference to main header for references
	
    void OnEnable()
    {
        AchievementManager.AchievementCategory category = AchievementManager.Instance.GetAchievementCategory(m_AchievementCategoryID);
        m_titleLabel.text = Localization.Localize(category.Name);
        // Refreshes every badge whenever the panel is enabled; the argument is not used by the
        // refresh.
        OnAchievementUnlocked(0);
    }
	/// <summary>
	/// Each chain maps to the badge with the same index, so m_AchievementBadges needs at least as
	/// many entries as the category has chains. Later available achievements in a chain overwrite
	/// earlier ones, and a chain with none available leaves its badge unchanged.
	/// </summary>
	protected virtual void OnAchievementUnlocked(int numUnlocked)
	{
        AchievementManager.AchievementCategory category = AchievementManager.Instance.GetAchievementCategory(m_AchievementCategoryID);
        //loop through each achievement chain group
        for (int chainIndex = 0; chainIndex < category.Chains.Count; chainIndex++)
        {
            //loop through each achivement in the chain
            for (int chainProgressIndex = 0; chainProgressIndex < category.Chains[chainIndex].Achievements.Count; chainProgressIndex++)
            {
                //get a quick reference to the achievement
                AchievementManager.Achievement achievement = category.Chains[chainIndex].Achievements[chainProgressIndex];

                //only show the achievement if it is available
                if (achievement.IsAvailableCached)
                {
                    //set the achievement of the component in charge of displaying it
                    m_AchievementBadges[chainIndex].SetAchievement(achievement);
                }
            }
        }
	} 
}
}
