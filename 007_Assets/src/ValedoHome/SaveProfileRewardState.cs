/*
 * Tracks rewards per save ID with a counter, an availability flag and an unlock time, where
 * DateTime.MinValue means the reward is not unlocked. IncrementValue, SetAvailable and Unlock each
 * create a missing entry on demand, so they can be called in any order, while the getters report 0
 * or false for IDs never seen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ValedoHome
{
    [SerializeAll]
    public class RewardData 
    {
        public int m_value;
        public bool m_isAvailable;
        public DateTime m_unlockTime = DateTime.MinValue;
    }

    /// <summary>
    /// Reward State Class (incrementing values)
    /// </summary>
    [SerializeAll]
    public class RewardState
    {
        public Dictionary<string, RewardData> m_unlockededRewards = new Dictionary<string, RewardData>();

        public RewardState()
        {
        }

        public void IncrementValue(string saveID)
        {
            if(m_unlockededRewards.ContainsKey(saveID))
            {
                m_unlockededRewards[saveID].m_value += 1;
            }
            else
            {
                RewardData data = new RewardData();
                data.m_unlockTime = DateTime.MinValue;
                // A first increment starts the counter at 1, the same value an existing entry at 0
                // would reach.
                data.m_value = 1;
                m_unlockededRewards.Add(saveID, data);
            }
        }

        public int GetValue(string saveID)
        {
            if (m_unlockededRewards.ContainsKey(saveID))
            {
                return m_unlockededRewards[saveID].m_value;
            }
            return 0;
        }

        public void SetAvailable(string saveID, bool value)
        {
            if(m_unlockededRewards.ContainsKey(saveID))
            {
                m_unlockededRewards[saveID].m_isAvailable = value;
            }
            else
            {
                RewardData data = new RewardData();
                data.m_unlockTime = DateTime.MinValue;
                data.m_value = 0;
                data.m_isAvailable = value;
                m_unlockededRewards.Add(saveID, data);
            }
        }

        public bool IsAvailable(string saveID)
        {
            return m_unlockededRewards.ContainsKey(saveID) && m_unlockededRewards[saveID].m_isAvailable;
        }

        public void Unlock(string saveID)
        {
            if (m_unlockededRewards.ContainsKey(saveID))
            {
                // An existing entry is only stamped if it is available, so a reward marked
                // unavailable by SetAvailable(id, false) stays locked, while an available one gets
                // its time moved to now on each call.
                if (m_unlockededRewards[saveID].m_isAvailable)
                {
                    m_unlockededRewards[saveID].m_unlockTime = DateTime.Now;
                }
            }
            else
            {
                // An ID with no entry is created already available and unlocked, without the
                // availability check applied above.
                RewardData data = new RewardData();
                data.m_unlockTime = DateTime.Now;
                data.m_value = 0;
                data.m_isAvailable = true;
                m_unlockededRewards.Add(saveID, data);
            }
        }

        public bool IsUnlocked(string saveID)
        {
            // Availability is not checked here, so an entry that was unlocked and later set
            // unavailable still counts as unlocked.
            return m_unlockededRewards.ContainsKey(saveID) && m_unlockededRewards[saveID].m_unlockTime > DateTime.MinValue;
        }

        public void Clear()
        {
            m_unlockededRewards.Clear();
        }
    }
}
