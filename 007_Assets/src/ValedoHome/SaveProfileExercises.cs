using UnityEngine;
using System.Collections.Generic;
using System;

namespace ValedoHome
{
    /// <summary>
    /// This class stores exercise information.
    /// </summary>
    [SerializeAll]
    public class SaveProfileExercises
    {
        //  PUBLIC
        
        /// <summary>
        /// Constructor.
        /// </summary>
		public SaveProfileExercises()
		{
            
		}

        // Getters and Setters

        /// <summary>
        /// Gets the most recent house height reached for the specified exercise group.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        /// <returns></returns>
        public int GetHouseHeight(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            // The group is keyed by the helper's name for it, and the setters key by the enum's
            // own ToString, so both must give the same string for a stored height to be found
            // again.
            string name = m_exerciseGroupEnumHelper.ToString((int)exerciseGroup);
            // A group the helper does not recognise falls back to the lowest height of 1.
            if (!m_exerciseGroupEnumHelper.IsDefined(name))
            {
                return 1;
            }

            int height;
            if (!m_houseHeight.TryGetValue(name, out height))
            {
                return 1;
            }

            // The unlock-all override is only reached for groups that already have a stored
            // height. Unknown groups and groups with no entry still return 1.
            if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll)
            {
                return 5;
            }

            return height;
        }

        /// <summary>
        /// Returns the highest tier reached by a completed game of this group, scanning every
        /// session of the active profile. The tier is starting difficulty plus one when the
        /// challenge was completed. The result is at least 1 and at most GetMaxDifficulty() + 1,
        /// which is 6.
        /// </summary>
        public int CalculateDifficultyTier(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            string name = m_exerciseGroupEnumHelper.ToString((int)exerciseGroup);
            if (!m_exerciseGroupEnumHelper.IsDefined(name))
            {
                return 1;
            }

            // Unlock-all jumps straight to the cap of max difficulty plus one, without scanning
            // sessions.
            if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll)
            {
                return 6; // 5 + 1
            }

            int highestDifficulty = 1;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame sessionGame in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup sessionGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out sessionGroup);
                    // Only games of this group that count as completed can raise the tier.
                    if ((exerciseGroup == sessionGroup) && sessionGame.IsCountedAsCompleted(true))
                    {
                        // Example: starting difficulty 3 with the challenge completed gives 4, and
                        // without the challenge it gives 3.
                        highestDifficulty = Mathf.Max(highestDifficulty, sessionGame.m_startingDifficulty + ((sessionGame.m_completedChallenge == true) ? 1 : 0));
                        
                        // Once the cap of 6 is reached, no later game can raise the result, so the
                        // scan stops early.
                        if (highestDifficulty >= (GetMaxDifficulty() + 1))
                        {
                            return Mathf.Min(highestDifficulty, GetMaxDifficulty() + 1);
                        }
                    }
                }
            }

            return highestDifficulty;
        }

        /// <summary>
        /// Returns the highest tier whose challenge was completed for this group. Each such game
        /// contributes its starting difficulty plus one. The result is at least 1 and is capped at
        /// GetMaxDifficulty(), which is 5, one below the difficulty tier's cap.
        /// </summary>
        public int CalculateChallengeTier(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            string name = m_exerciseGroupEnumHelper.ToString((int)exerciseGroup);
            if (!m_exerciseGroupEnumHelper.IsDefined(name))
            {
                return 1;
            }

            if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll)
            {
                return GetMaxDifficulty(); // 5 + 0
            }

            int highestChallenge = 1;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame sessionGame in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup sessionGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out sessionGroup);
                    if ((exerciseGroup == sessionGroup) && sessionGame.IsCountedAsCompleted(true))
                    {
                        // Completed games without the challenge do not raise this tier.
                        if (sessionGame.m_completedChallenge)
                        {
                            highestChallenge = Mathf.Max(highestChallenge, sessionGame.m_startingDifficulty + 1);
                        }

                        // Example: starting difficulty 5 with the challenge gives 6, and the Min
                        // below returns 5.
                        if (highestChallenge >= GetMaxDifficulty())
                        {
                            return Mathf.Min(highestChallenge, GetMaxDifficulty());
                        }
                    }
                }
            }
            return highestChallenge;
        }

        /// <summary>
        /// Sets the most recent house height reached for the specified exercise group.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        /// <param name="height"></param>
        public void SetHouseHeight(ExerciseManager.ExerciseGroup exerciseGroup, int height)
        {
            // Overwrites any earlier height, so the value kept is the latest one, not the highest.
            m_houseHeight[exerciseGroup.ToString()] = height;
        }

        /// <summary>
        /// Calculates the expected house height based on the max difficulty for the exercise group.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        public int CalculateExpectedHouseHeight(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            // If the house has been destroyed then the height is 1
            if (GetHouseUnlockTime(exerciseGroup).Equals(DateTime.MinValue))
            {
                return 1;
            }

            int height = 1;
            string exerciseGroupName = exerciseGroup.ToString();

            // m_maxDifficulty is keyed by exercise-mode names. A mode counts for this group when
            // its name contains the group's name, and the highest stored max difficulty among
            // those becomes the height, never below 1.
            foreach (KeyValuePair<string, int> item in m_maxDifficulty)
            {
                if (item.Key.Contains(exerciseGroupName) && item.Value > height)
                {
                    height = item.Value;
                }
            }

            return height;
        }

        /// <summary>
        /// Records that a game for the exercise group was played by updating its last play time.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        public void NewGamePlayed(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            // Groups that are not unlocked get no play time recorded.
            if (GetHouseUnlockTime(exerciseGroup).Equals(DateTime.MinValue))
            {
                // Not unlocked yet, so we don't care
                return;
            }

            DateTime playTime;
            string name = exerciseGroup.ToString();
            if (!m_lastPlayTime.TryGetValue(name, out playTime))
            {
                playTime = DateTime.MinValue;
            }

            DateTime now = DateTime.Now;
            // The last play time is replaced with the current local time on every call.
            m_lastPlayTime[name] = now; 
        }

        /// <summary>
        /// Unlocks all buildings for the specified exercise group.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        public void UnlockHouse(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            // Set unlock state to indicate that the house was unlocked and is not destroyed
            string exerciseGroupName = exerciseGroup.ToString();
            DateTime now = DateTime.Now;
            m_exerciseGroupUnlockTime[exerciseGroupName] = now;
            m_lastPlayTime[exerciseGroupName] = now;
            ExerciseManager.VillageExerciseGroup villageExerciseGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);
            ExerciseManager.VillageExerciseGroupTableEntry villageExerciseGroupEntry = ExerciseManager.Instance.VillageGroupData(villageExerciseGroup);
            ExerciseManager.ExerciseGroupTableEntry exerciseGroupEntry = ExerciseManager.Instance.ExerciseGroupData(exerciseGroup);

            // Log an event to analytics
            AnalyticsManager.Instance.LogMovementUnlockedEvent(villageExerciseGroupEntry.m_sensorMovementName, exerciseGroupEntry.GetSensorSubMovementName());
        }

        /// <summary>
        /// Gets the most recent unlock time for the village exercise group.
        /// </summary>
        public DateTime GetDistrictUnlockTime(ExerciseManager.VillageExerciseGroup villageGroup)
        {
            DateTime time = DateTime.MinValue;

            switch (villageGroup)
            {
                case ExerciseManager.VillageExerciseGroup.Twist:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.TwistTorso);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.TwistBow);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.TwistCombined);
                }
                case ExerciseManager.VillageExerciseGroup.Pelvis:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.PelvisLateralTilt);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.PelvisSagittalTilt);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.PelvisCombined);
                }
                case ExerciseManager.VillageExerciseGroup.Flexion:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.FlexionLateral);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.FlexionSagittal);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.FlexionCombined);
                }
                case ExerciseManager.VillageExerciseGroup.Special:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SpecialMiniSquat);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SpecialTadasana);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SpecialMatch);
                }
                case ExerciseManager.VillageExerciseGroup.Kneeling:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.KneelingLateralTilt);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.KneelingCatCow);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.KneelingCombined);
                }
                case ExerciseManager.VillageExerciseGroup.Sitting:
                {
                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SittingTwist);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    time = GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SittingBow);
                    if (time != DateTime.MinValue)
                    {
                        return time;
                    }

                    return GetHouseUnlockTime(ExerciseManager.ExerciseGroup.SittingCombined);
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Gets the most recent unlock time for the house of the exercise group.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        /// <returns></returns>
        public DateTime GetHouseUnlockTime(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            string name = m_exerciseGroupEnumHelper.ToString((int)exerciseGroup);
            if (!m_exerciseGroupEnumHelper.IsDefined(name))
            {
                return DateTime.MinValue;
            }

            DateTime unlockTime;
            if (!m_exerciseGroupUnlockTime.TryGetValue(name, out unlockTime))
            {
                return DateTime.MinValue;
            }
            return unlockTime;
        }

        /// <summary>
        /// Gets the minimum difficulty index.
        /// </summary>
        public int GetMinDifficulty()
        {
            return 1;
        }

        /// <summary>
        /// Gets the maximum difficulty index.
        /// </summary>
        public int GetMaxDifficulty()
        {
            return 5;
        }

        /// <summary>
        /// Sets the difficulty for the specified exercise mode.
        /// </summary>
        /// <param name="exerciseMode"></param>
        /// <param name="difficulty"></param>
        public void SetExerciseDifficulty(ExerciseManager.ExerciseMode exerciseMode, int difficulty)
        {
            // The value is clamped to 0..5 before it is stored.
            difficulty = Mathf.Clamp(difficulty, 0, 5);

            string name = exerciseMode.ToString();
            int maxDifficulty = GetExerciseMaxDifficulty(exerciseMode);
            // The max difficulty only ever rises. When it does, the preferred difficulty is reset
            // to the new max. The current difficulty is always overwritten.
            if (maxDifficulty < difficulty)
            {
                m_maxDifficulty[name] = difficulty;
                m_preferredDifficulty[name] = difficulty;
            }
            m_currentDifficulty[name] = difficulty;
        }


        /// <summary>
        /// Gets the difficulty for the specified exercise mode.
        /// </summary>
        /// <param name="exerciseMode"></param>
        /// <returns></returns>
        public int GetExerciseDifficulty(ExerciseManager.ExerciseMode exerciseMode)
        {
            string name = m_exerciseModeEnumHelper.ToString((int)exerciseMode);

            if (!m_exerciseModeEnumHelper.IsDefined(name))
            {
                return 1;
            }

            int difficulty;
            if (!m_currentDifficulty.TryGetValue(name, out difficulty))
            {
                return 1;
            }
                
            return difficulty;
        }

        /// <summary>
        /// The value is stored as given, without clamping.
        /// </summary>
        public void SetExercisePreferredDifficulty(ExerciseManager.ExerciseMode exerciseMode, int difficulty)
        {
            string name = exerciseMode.ToString();
            m_preferredDifficulty[name] = difficulty;
        }

        public int GetExercisePreferredDifficulty(ExerciseManager.ExerciseMode exerciseMode)
        {
            string name = m_exerciseModeEnumHelper.ToString((int)exerciseMode);
            if (!m_exerciseModeEnumHelper.IsDefined(name))
            {
                return 1;
            }

            // When no preference exists yet, it is seeded from the current difficulty and stored.
            // This getter can therefore change saved state.
            int difficulty;
            if (!m_preferredDifficulty.TryGetValue(name, out difficulty))
            {
                difficulty = GetExerciseDifficulty(exerciseMode);
                m_preferredDifficulty[name] = difficulty;
            }

            return difficulty;
        }

        /// <summary>
        /// Gets the highest difficulty index reached for the specified exercise mode.
        /// </summary>
        /// <param name="exerciseMode"></param>
        /// <returns></returns>
        public int GetExerciseMaxDifficulty(ExerciseManager.ExerciseMode exerciseMode)
        {
            string name = m_exerciseModeEnumHelper.ToString((int)exerciseMode);

            if (!m_exerciseModeEnumHelper.IsDefined(name))
            {
                return 1;
            }

            int difficulty;
            if (!m_maxDifficulty.TryGetValue(name, out difficulty))
            {
                return 1;
            }

            return difficulty;
        }

        /// <summary>
        /// Indicates whether the house tutorial for the specified exercise group was viewed.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        /// <returns></returns>
        public bool GetHouseTutorialViewed(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            string name = m_exerciseGroupEnumHelper.ToString((int)exerciseGroup);

            // Unrecognised groups are reported as already viewed.
            if (!m_exerciseGroupEnumHelper.IsDefined(name))
            {
                return true;
            }

            return m_houseTutorialViewed.Contains(name);
        }

        /// <summary>
        /// Sets the house tutorial viewed state for the specified exercise group. The state will be true after this is called.
        /// </summary>
        /// <param name="exerciseGroup"></param>
        public void SetHouseTutorialViewed(ExerciseManager.ExerciseGroup exerciseGroup)
        {
            string name = exerciseGroup.ToString();
            m_houseTutorialViewed.AddExclusive(name);
        }
        
        // PRIVATE
        
        // Exercise States

        /// <summary>
        /// Mapping of exercise groups to last play time.
        /// </summary>
        private Dictionary<string, DateTime> m_lastPlayTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// Mapping of exercise groups to house height.
        /// </summary>
        private Dictionary<string, int> m_houseHeight = new Dictionary<string, int>();

        /// <summary>
        /// Mapping of exercise groups to pips at last play.
        /// </summary>
        private Dictionary<string, int> m_housePipsAtLastPlay = new Dictionary<string, int>();

        /// <summary>
        /// Mapping of exercise groups to house unlock time.
        /// </summary>
        private Dictionary<string, DateTime> m_exerciseGroupUnlockTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// Mapping of exercise modes to max difficulty.
        /// </summary>
        private Dictionary<string, int> m_maxDifficulty = new Dictionary<string, int>();

        /// <summary>
        /// Mapping of exercise modes to current difficulty.
        /// </summary>
        private Dictionary<string, int> m_currentDifficulty = new Dictionary<string, int>();

        /// <summary>
        /// Exercise group house tutorial viewed flags.
        /// </summary>
        private List<string> m_houseTutorialViewed = new List<string>();

        /// <summary>
        /// Mapping of exercise mode to difficulty selected by user.
        /// </summary>
        private Dictionary<string, int> m_preferredDifficulty = new Dictionary<string, int>();

        /// <summary>
        /// Keeps track of valid exercise group names for fast lookup.
        /// </summary>
        private EnumHelper<ExerciseManager.ExerciseGroup> m_exerciseGroupEnumHelper
            = new EnumHelper<ExerciseManager.ExerciseGroup>();

        /// <summary>
        /// Keeps track of valid exercise mode names for fast lookup.
        /// </summary>
        private EnumHelper<ExerciseManager.ExerciseMode> m_exerciseModeEnumHelper
            = new EnumHelper<ExerciseManager.ExerciseMode>();
        
    } // class SaveProfileExercises

	
} // namespace ValedoHome
