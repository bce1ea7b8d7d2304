/*
 * Builds the list of statistics that achievement tests read. Each Statistic pairs a name with a
 * lambda over a manager field, so a value is read when the lambda runs rather than copied when the
 * list is built. Thirty-one single statistics come first, then one block per value of each group
 * set: village groups, exercise groups, exercise modes, stretch types. A statistic's position
 * therefore depends on how many values every earlier block holds.
 */
using System;

namespace ValedoHome
{
    public partial class AchievementManager
    {
        /// <summary>
        /// Adds a statistic for each value harvested from the save profile, named after its field
        /// (per group values as "Field.Group"). Achievement tests refer to them by index, so new
        /// statistics only ever go at the end.
        /// </summary>
        private void AddStatistics()
        {
            // These 31 single statistics take indices 0 to 30, in the order of the calls below;
            // moving a call changes the index of each statistic after it.
            m_statistics.Add(new Statistic("PlayCountSessions", () => m_playCountSessions));
            m_statistics.Add(new Statistic("PlayCountGames", () => m_playCountGames));
            m_statistics.Add(new Statistic("PlayCountCompletedGames", () => m_playCountCompletedGames));
            m_statistics.Add(new Statistic("ScoreAllGames", () => m_scoreAllGames));
            m_statistics.Add(new Statistic("MaxScore", () => m_maxScore));
            m_statistics.Add(new Statistic("PickupsAllGames", () => m_pickupsAllGames));
            m_statistics.Add(new Statistic("MaxPickupsAnyGame", () => m_maxPickupsAnyGame));
            m_statistics.Add(new Statistic("MaxComboAnyGame", () => m_maxComboAnyGame));
            m_statistics.Add(new Statistic("MaxConsecutiveGreatJumpsAnyGame", () => m_maxConsecutiveGreatJumpsAnyGame));
            m_statistics.Add(new Statistic("MaxConsecutiveFuelHoopsAnyGame", () => m_maxConsecutiveFuelHoopsAnyGame));
            m_statistics.Add(new Statistic("MaxGreatJumpsAnyGame", () => m_maxGreatJumpsAnyGame));
            m_statistics.Add(new Statistic("TotalGreatJumps", () => m_totalGreatJumps));
            m_statistics.Add(new Statistic("MaxPickupsWithoutObstaclesAnyGame", () => m_maxPickupsWithoutObstaclesAnyGame));
            m_statistics.Add(new Statistic("MaxPlayTimeAllGames", () => m_maxPlayTimeAllGames));
            m_statistics.Add(new Statistic("MaxTotalPlayTimeSession", () => m_maxTotalPlayTimeSession));
            m_statistics.Add(new Statistic("TotalPlayTimeAllGames", () => m_totalPlayTimeAllGames));
            m_statistics.Add(new Statistic("MaxLineTimeAllGames", () => m_maxLineTimeAllGames));
            m_statistics.Add(new Statistic("TotalLineTimeAllGames", () => m_totalLineTimeAllGames));
            m_statistics.Add(new Statistic("MinHouseHeight", () => m_minHouseHeight));
            m_statistics.Add(new Statistic("MaxHouseHeight", () => m_maxHouseHeight));
            m_statistics.Add(new Statistic("NoofRangeOfMotionsPerformed", () => m_noofRangeOfMotionsPerformed));
            m_statistics.Add(new Statistic("StretchViewCountTotal", () => m_stretchViewCountTotal));
            m_statistics.Add(new Statistic("StretchUniqueTypesViewed", () => m_stretchUniqueTypesViewed));
            // Booleans are turned into 1 for true and 0 for false, as is the next statistic.
            m_statistics.Add(new Statistic("HasViewedReportAfterTraining", () => m_hasViewedReportAfterTraining ? 1 : 0));
            m_statistics.Add(new Statistic("HasEmailedReportAfterTraining", () => m_hasEmailedReportAfterTraining ? 1 : 0));
            m_statistics.Add(new Statistic("NoofExerciseGroupsPlayed", () => m_noofExerciseGroupsPlayed));
            m_statistics.Add(new Statistic("ObstaclesAllGames", () => m_obstaclesAllGames));
            m_statistics.Add(new Statistic("MinObstaclesAnyGame", () => m_minObstaclesAnyGame));
            m_statistics.Add(new Statistic("MaxDifficultyAllGames", () => m_maxDifficultyAllGames));
            m_statistics.Add(new Statistic("MaxDifficultyWithoutObstaclesAnyGame", () => m_maxDifficultyWithoutObstaclesAnyGame));
            m_statistics.Add(new Statistic("MinDifficultyAllGames", () => m_minDifficultyAllGames));

            // Each village group adds 13 statistics, so with 31 single ones before them the k-th
            // entry (counting from 0) of m_villageGroupValues starts at index 31 + 13k. Adding or
            // removing an entry shifts the index of every exercise-group, exercise-mode and
            // stretch statistic.
            foreach (var villageGroup in m_villageGroupValues)
            {
                // The index is a fresh local for each pass, so each lambda keeps its own group's
                // index; the per-group arrays are indexed by the enum's underlying value and must
                // be long enough for the largest one.
                int i = (int)villageGroup;
                // The name is the prefix, a dot and the enum member's name as given by its
                // ToString.
                m_statistics.Add(new Statistic("PlayCountVillageGroup." + villageGroup, () => m_playCountVillageGroup[i]));
                m_statistics.Add(new Statistic("ScoreVillageGroup." + villageGroup, () => m_scoreVillageGroup[i]));
                m_statistics.Add(new Statistic("MaxScoreVillageGroup." + villageGroup, () => m_maxScoreVillageGroup[i]));
                m_statistics.Add(new Statistic("PickupsVillageGroup." + villageGroup, () => m_pickupsVillageGroup[i]));
                m_statistics.Add(new Statistic("ObstaclesVillageGroup." + villageGroup, () => m_obstaclesVillageGroup[i]));
                m_statistics.Add(new Statistic("MaxPlayTimeVillageGroup." + villageGroup, () => m_maxPlayTimeVillageGroup[i]));
                m_statistics.Add(new Statistic("TotalPlayTimeVillageGroup." + villageGroup, () => m_totalPlayTimeVillageGroup[i]));
                m_statistics.Add(new Statistic("MaxDifficultyVillageGroup." + villageGroup, () => m_maxDifficultyVillageGroup[i]));
                m_statistics.Add(new Statistic("MinDifficultyVillageGroup." + villageGroup, () => m_minDifficultyVillageGroup[i]));
                m_statistics.Add(new Statistic("MaxLineTimeVillageGroup." + villageGroup, () => m_maxLineTimeVillageGroup[i]));
                m_statistics.Add(new Statistic("TotalLineTimeVillageGroup." + villageGroup, () => m_totalLineTimeVillageGroup[i]));
                m_statistics.Add(new Statistic("MinHouseHeightVillageGroup." + villageGroup, () => m_minHouseHeightVillageGroup[i]));
                m_statistics.Add(new Statistic("MaxHouseHeightVillageGroup." + villageGroup, () => m_maxHouseHeightVillageGroup[i]));
            }

            // Each exercise group adds 12 statistics, one fewer than a village group, because a
            // single house height stands in for the minimum and maximum pair.
            foreach (var exerciseGroup in m_exerciseGroupValues)
            {
                int i = (int)exerciseGroup;
                m_statistics.Add(new Statistic("PlayCountExerciseGroup." + exerciseGroup, () => m_playCountExerciseGroup[i]));
                m_statistics.Add(new Statistic("ScoreExerciseGroup." + exerciseGroup, () => m_scoreExerciseGroup[i]));
                m_statistics.Add(new Statistic("MaxScoreExerciseGroup." + exerciseGroup, () => m_maxScoreExerciseGroup[i]));
                m_statistics.Add(new Statistic("PickupsExerciseGroup." + exerciseGroup, () => m_pickupsExerciseGroup[i]));
                m_statistics.Add(new Statistic("ObstaclesExerciseGroup." + exerciseGroup, () => m_obstaclesExerciseGroup[i]));
                m_statistics.Add(new Statistic("MaxPlayTimeExerciseGroup." + exerciseGroup, () => m_maxPlayTimeExerciseGroup[i]));
                m_statistics.Add(new Statistic("TotalPlayTimeExerciseGroup." + exerciseGroup, () => m_totalPlayTimeExerciseGroup[i]));
                m_statistics.Add(new Statistic("MaxDifficultyExerciseGroup." + exerciseGroup, () => m_maxDifficultyExerciseGroup[i]));
                m_statistics.Add(new Statistic("MinDifficultyExerciseGroup." + exerciseGroup, () => m_minDifficultyExerciseGroup[i]));
                m_statistics.Add(new Statistic("MaxLineTimeExerciseGroup." + exerciseGroup, () => m_maxLineTimeExerciseGroup[i]));
                m_statistics.Add(new Statistic("TotalLineTimeExerciseGroup." + exerciseGroup, () => m_totalLineTimeExerciseGroup[i]));
                m_statistics.Add(new Statistic("HouseHeightExerciseGroup." + exerciseGroup, () => m_houseHeightExerciseGroup[i]));
            }

            // Each exercise mode adds 11 statistics; house height has no per-mode entry.
            foreach (var exerciseMode in m_exerciseModeValues)
            {
                int i = (int)exerciseMode;
                m_statistics.Add(new Statistic("PlayCountExerciseMode." + exerciseMode, () => m_playCountExerciseMode[i]));
                m_statistics.Add(new Statistic("ScoreExerciseMode." + exerciseMode, () => m_scoreExerciseMode[i]));
                m_statistics.Add(new Statistic("MaxScoreExerciseMode." + exerciseMode, () => m_maxScoreExerciseMode[i]));
                m_statistics.Add(new Statistic("PickupsExerciseMode." + exerciseMode, () => m_pickupsExerciseMode[i]));
                m_statistics.Add(new Statistic("ObstaclesExerciseMode." + exerciseMode, () => m_obstaclesExerciseMode[i]));
                m_statistics.Add(new Statistic("MaxPlayTimeExerciseMode." + exerciseMode, () => m_maxPlayTimeExerciseMode[i]));
                m_statistics.Add(new Statistic("TotalPlayTimeExerciseMode." + exerciseMode, () => m_totalPlayTimeExerciseMode[i]));
                m_statistics.Add(new Statistic("MaxDifficultyExerciseMode." + exerciseMode, () => m_maxDifficultyExerciseMode[i]));
                m_statistics.Add(new Statistic("MinDifficultyExerciseMode." + exerciseMode, () => m_minDifficultyExerciseMode[i]));
                m_statistics.Add(new Statistic("MaxLineTimeExerciseMode." + exerciseMode, () => m_maxLineTimeExerciseMode[i]));
                m_statistics.Add(new Statistic("TotalLineTimeExerciseMode." + exerciseMode, () => m_totalLineTimeExerciseMode[i]));
            }

            // Enum.GetValues returns the stretch types sorted by their underlying values, so this
            // block follows that order and not the order of m_exerciseModeValues or similar
            // arrays.
            foreach (StretchManager.StretchType stretchType in Enum.GetValues(typeof(StretchManager.StretchType)))
            {
                int i = (int)stretchType;
                // One view count per stretch type. Being the last block, new types added here
                // shift no earlier index.
                m_statistics.Add(new Statistic("StretchViewCounts." + stretchType, () => m_stretchViewCounts[i]));
            }
        }
    }
}
