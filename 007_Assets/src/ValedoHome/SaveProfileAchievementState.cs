/*
 * Keeps per-profile achievement progress keyed by save ID. Each AchievementData holds two
 * timestamps, and DateTime.MinValue in either one means that step has not happened. MakeAvailable
 * creates or refreshes an entry, while Unlock only stamps entries that already exist, so an
 * achievement must be made available before it can be unlocked. The Is* queries read a missing ID
 * as false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ValedoHome
{
    [SerializeAll]
    public class AchievementData
    {
        /// <summary>
        /// DateTime.MinValue is the "not yet" marker; IsUnlocked and IsAvailable test for a time
        /// strictly later than it.
        /// </summary>
        public DateTime m_unlockTime = DateTime.MinValue;
        public DateTime m_availableTime = DateTime.MinValue;
    }

    /// <summary>
    /// This class stores achievement status.
    /// </summary>
    [SerializeAll]
    public class AchievementState
    {
        /// <summary>
        /// Version used to load.
        /// </summary>
        public int m_version;

        /// <summary>
        /// Dictionary of unlock times.
        /// </summary>
        public Dictionary<int, DateTime> m_unlocks = new Dictionary<int, DateTime>();
        public Dictionary<string, AchievementData> m_achievements = new Dictionary<string, AchievementData>();

        public AchievementState()
		{
            
		}

        public void MakeAvailable(string saveID)
        {
            if(!m_achievements.ContainsKey(saveID))
            {
                AchievementData data = new AchievementData();
                data.m_availableTime = DateTime.Now;
                data.m_unlockTime = DateTime.MinValue;
                m_achievements.Add(saveID, data);
            }
            else
            {
                // Calling again on an existing ID moves the available time to now but keeps any
                // unlock time already recorded.
                m_achievements[saveID].m_availableTime = DateTime.Now;
            }
        }

        public void Unlock(string saveID)
        {
            // An ID that was never made available is ignored here, so no entry is created and
            // IsUnlocked stays false.
            if (m_achievements.ContainsKey(saveID))
            {
                m_achievements[saveID].m_unlockTime = DateTime.Now;
            }
        }

        public bool IsAvailable(string saveID)
        {
            if (!m_achievements.ContainsKey(saveID))
            {
                return false;
            }
            return m_achievements[saveID].m_availableTime > DateTime.MinValue;
        }

        public bool IsUnlocked(string saveID)
        {
            if (!m_achievements.ContainsKey(saveID))
            {
                return false;
            }
            return m_achievements[saveID].m_unlockTime > DateTime.MinValue;
        }

        public bool Exists(string saveID)
        {
            return m_achievements.ContainsKey(saveID);
        }

        public void Clear()
        {
            m_achievements.Clear();
        }
    }
}
