/*
 * In debug builds only, a click clears every achievement and reward; release builds ignore it.
 */
using UnityEngine;

namespace ValedoHome
{
[AddComponentMenu("ValedoHome/UI/Frontend/Achievements/AchievementResetter")]
public class AchievementResetter : MonoBehaviour 
{
    private void OnClick()
    {
        if (Debug.isDebugBuild)
        {
            AchievementManager.Instance.ClearAchievements();
            RewardsManager.Instance.ClearRewards();
        }
    }
}
}
