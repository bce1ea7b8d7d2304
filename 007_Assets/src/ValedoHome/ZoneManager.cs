/*
 * Plans a play session as a row of zones, each holding a number of sections, and fills the zone
 * being built with recorded exercise sections that match the difficulty. Start loads the exercise
 * list and the saved starting difficulty, derives the zone lengths from the exercise length in
 * minutes, then calls SetStartZone to fill zone 0. Branch moves the zone being filled forward and
 * fills it again, while IncPlayerZoneID moves the zone the player is in and ends the game once it
 * passes the last zone. Only the most recently filled zone's picks are kept, and GetSection reads
 * from them.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/ZoneManager")]
	public class ZoneManager : MonoBehaviour
	{
        public float m_startZoneSize = 3;
        public float m_zoneSizeIncrease = 0.5f;

        public float m_zoneDifficultyIncrease = 2;
        public float m_sectionDifficultyIncrease = 1;
        
        /// <summary>
        /// Placeholder until Start replaces it with lengths chosen from the exercise length.
        /// </summary>
        int[] m_zoneLengths = new int[] {3,3,3};
        int m_initialDifficulty = 1;

        /// <summary>
        /// Zone currently being filled. It can run ahead of m_playerZoneDist, the zone the player
        /// is actually in.
        /// </summary>
        ZoneID m_populatingZoneID = new ZoneID();
        int m_playerZoneDist = 0;
        /// <summary>
        /// Picks for the most recently populated zone only, one entry per section of that zone.
        /// </summary>
        SectionStatus[] m_sectionStatus = null;
        /// <summary>
        /// Reset to 0 each time a zone is populated.
        /// </summary>
        int m_nextSectionToPopulate = 0;

        public int NextSectionToPopulate
        {
            get { return m_nextSectionToPopulate; }
            set { m_nextSectionToPopulate = value; }
        }


        ExerciseSectionFile[] m_exercises = null;
		
		private static ZoneManager ms_instance = null;
		public static ZoneManager Instance {get {return ms_instance;}}

        /// <summary>
        /// Returns the live array, so changes made by a caller alter the zone plan.
        /// </summary>
        public int[] ZoneLengths { get { return m_zoneLengths; } }

		/// <summary>
		/// executed when the game starts
		/// </summary>
		
		protected virtual void Awake()
		{
			ms_instance = this;
		}
		
		/// <summary>
		/// executed when the game ends, or when the game scene is changed
		/// </summary>
		
		protected void OnDestroy()
		{
			if (ms_instance == this)
			{
				ms_instance = null;
			}
		}

        /// <summary>
        /// Start the level with initial set of zones for the appropriate difficulty
        /// </summary>
		
		protected virtual void Start()
		{
            // ExerciseManager and SaveGameManager are used here without a null check, so both must
            // exist before this Start runs.
            m_exercises = ExerciseManager.Instance.RecordedSectionsForCurrentExerciseMode();
            m_initialDifficulty = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode);

            if (GameplayManager.Instance != null)
            {
                GameplayManager.Instance.SetDifficulty(m_initialDifficulty);
            }
            if (SaveGameManager.Instance != null && SaveGameManager.Instance.CurrentSessionGame != null)
            {
                SaveGameManager.Instance.CurrentSessionGame.m_startingDifficulty = m_initialDifficulty;
                SaveGameManager.Instance.CurrentSessionGame.m_endingDifficulty = m_initialDifficulty;
                SaveGameManager.Instance.CurrentSessionGame.m_minDifficulty = m_initialDifficulty;
                SaveGameManager.Instance.CurrentSessionGame.m_maxDifficulty = m_initialDifficulty;
            }

            int minutes = ExerciseManager.Instance.CurrentExerciseLengthMinutes;

            // 0 and 1 minute both give a single zone of 3 sections.
            switch(minutes)
            {
                case 0:
                case 1:
                    m_zoneLengths = new int[]{3};
                    break;
                case 2:
                    m_zoneLengths = new int[]{3,2};
                    break;
                case 3:
                    m_zoneLengths = new int[]{3,2,2};
                    break;
                case 4:
                    m_zoneLengths = new int[]{3,3,4};
                    break;
                case 5:
                    m_zoneLengths = new int[]{3,3,3,3};
                    break;
                case 6:
                    m_zoneLengths = new int[]{3,4,4,4};
                    break;
                // Each zone counts as its length plus one 20-second unit, minus one unit at the
                // end, so the units add up to minutes * 3. For example, 7 minutes gives 21 units:
                // chunks = 22 / 4 = 5 and extra = 21 - 19 = 2.
                default:
                {
                    //  6min is 18 sections (20sec each)
                    int sections = minutes * 3;

                    //  number of chunks (3 sections / chunk)
                    int chunks = (sections + 1) / 4;
                    //  number of extra sections to spread out
                    int extra = sections - (chunks * 4 - 1);

                    m_zoneLengths = new int[chunks];
                    for (int i = 0; i < chunks; ++i)
                    {
                        m_zoneLengths[i] = 3;
                    }

                    for (int i = 0; i < extra; ++i)
                    {
                        // (i + 1) / (extra + 1) stays below 1, so id stays below chunks. With 5
                        // chunks and 2 extra, ids 1 and 3 gain a section, giving {3,4,3,4,3}.
                        int id = (int)((chunks) * ((i + 1.0f) / (extra + 1.0f)));
                        m_zoneLengths[id] += 1;
                    }
                }
                    break;
            }

            // Zone 0 can only be populated after the lengths above are set, because PopulateZone
            // reads them.
            SetStartZone();
        }
		
        /// <summary>
        /// Checks if sectionDificulty falls within the section indexed by sectionIndex's difficulty flags
        /// </summary>
        /// <param name="sectionDifficulty">Section difficulty.</param>
        /// <param name="sectionIndex">Section index.</param>
        bool IsDifficultyInSectionRange(int sectionDifficulty, int sectionIndex)
        {
            return Section.HasDifficultyFlag(m_exercises[sectionIndex], sectionDifficulty);
        }

        /// <summary>
        /// Sets the difficulty for the governing game play calculations
        /// </summary>
        /// <returns>The difficulty.</returns>
        /// <param name="difficulty">Difficulty.</param>
        int SetDifficulty(int difficulty)
        {
            // Clamps to 0..5 before passing the value on. The session's min and max track every
            // value set here.
            difficulty = Mathf.Clamp(difficulty, 0, 5);

            GameplayManager gameplay = GameplayManager.Instance;
            if (gameplay != null)
            {
                gameplay.SetDifficulty(difficulty);
            }

            if (SaveGameManager.Instance.CurrentSessionGame != null)
            {
                SaveGameManager.Instance.CurrentSessionGame.m_endingDifficulty = difficulty;
                SaveGameManager.Instance.CurrentSessionGame.m_minDifficulty = Mathf.Min(difficulty, SaveGameManager.Instance.CurrentSessionGame.m_minDifficulty);
                SaveGameManager.Instance.CurrentSessionGame.m_maxDifficulty = Mathf.Max(difficulty, SaveGameManager.Instance.CurrentSessionGame.m_maxDifficulty);
            }

            return difficulty;
        }

        public float GetFractionThroughGameplay(int sectionIndex, float sectionT)
        {
            // Counts finished sections in earlier zones plus the index within the player's zone,
            // then divides by all sections. For example, with {3,2,2}, player zone 1, section 1
            // and t 0.5, the result is (1 + 3 + 0.5) / 7 ≈ 0.64.
            int cumSect = sectionIndex;
            int totSect = 0;

            for(int i = 0; i < m_zoneLengths.Length; i++)
            {
                if (i < m_playerZoneDist)
                {
                    cumSect += m_zoneLengths[i];
                }
                
                totSect += m_zoneLengths[i];
            }

            return (cumSect + sectionT) / totSect;
        }

        public float GetTimeRemainingInGameplay(int sectionIndex, float sectionT)
        {
            // Every section and every zone boundary counts as 20 seconds. With {3,2,2}, maxTime =
            // (4 + 3 + 3) * 20 - 20 = 180. For player zone 1, section 1 and t 0.5, elapsed = 20 +
            // 80 + 10 = 110, so 70 is returned.
            float time = sectionIndex * 20f;
            float maxTime = 0.0f;

            for (int i = 0; i < m_zoneLengths.Length; ++i)
            {
                float length = (m_zoneLengths[i] + 1) * 20f;
                if (i < m_playerZoneDist)
                {
                    time += length;
                }
                
                maxTime += length;
            }

            // remove end zone length
            maxTime -= 20.0f;

            float sectTime = sectionT * 20;
            time = time + sectTime;

            // A negative elapsed time is returned as it is rather than subtracted from maxTime.
            if (time >= 0)
            {
                return maxTime - time;
            }

            return time;
        }

		int GetZoneLevel(ZoneID populatingZoneID)
		{
            // Every zone uses the profile's starting difficulty, whatever the zone id is.
            return m_initialDifficulty;
		}

        /// <summary>
        /// populates the current zone with sections, limits the difficulty range of the sections based upon the players goal level
        /// a section is never picked twice in a row.
        /// </summary>
        /// 
		void PopulateZone()
		{
            int difficulty = SetDifficulty(GetZoneLevel(m_populatingZoneID));

            // With no exercise list, the previous zone's picks and the section counter are left
            // untouched.
            if (m_exercises == null)
            {
                return;
            }

            // True for the final zone and any zone index beyond it.
            bool lastZone = m_populatingZoneID.dist >= m_zoneLengths.Length - 1;

            // A zone index past the planned lengths gets one section.
            int sectionCount = m_populatingZoneID.dist < m_zoneLengths.Length ? m_zoneLengths[m_populatingZoneID.dist] : 1;
            if (m_exercises.Length == 0)
            {
                DebugHelpers.LogError("Error no exercise found for this game mode: {0}", ExerciseManager.Instance.CurrentExerciseMode);
                
                // no way we can load any sections, just cancel population
                sectionCount = 0;
            }

            m_sectionStatus = new SectionStatus[sectionCount];

            for (int sect = 0; sect < sectionCount; ++sect)
            {
                bool lastSection = lastZone && sect + 1 == sectionCount;

                // First pass counts the exercises flagged for this difficulty, leaving out the one
                // picked for the previous section so the same section is not chosen twice in a
                // row.
                int validSectionCount = 0;
                for (int i = 0; i < m_exercises.Length; ++i)
                {
                    if (IsDifficultyInSectionRange(difficulty, i))
                    {
                        if (sect > 0 && m_sectionStatus[sect - 1].sectionIndex == i)
                        {
                            continue;
                        }

                        ++validSectionCount;
                    }
                }

                // When no exercise qualifies, any exercise is chosen uniformly, and this choice
                // can repeat the previous one.
                if (validSectionCount == 0)
                {
                    m_sectionStatus[sect].sectionIndex = UnityEngine.Random.Range(0, m_exercises.Length);
                    m_sectionStatus[sect].lastSection = lastSection;

                    continue;
                }

                // Random.Range with ints excludes the upper bound, so this picks a rank from 0 to
                // validSectionCount - 1. The second pass walks the same filtered set and stops at
                // that rank.
                int randomSectionNumber = UnityEngine.Random.Range(0, validSectionCount);

                int idx = 0;
                for (; idx < m_exercises.Length; ++idx)
                {
                    if (sect > 0 && m_sectionStatus[sect - 1].sectionIndex == idx)
                    {
                        continue;
                    }

                    if (IsDifficultyInSectionRange(difficulty, idx))
                    {
                        if (randomSectionNumber == 0)
                        {
                            m_sectionStatus[sect].sectionIndex = idx;
                            m_sectionStatus[sect].lastSection = lastSection;
                            break;
                        }

                        --randomSectionNumber;
                    }
                }
            }

            m_nextSectionToPopulate = 0;
        }
		
		public int GetZoneLength()
		{
			// Lengths refer to the zone being populated, not the player's zone.
			if (m_populatingZoneID.dist < m_zoneLengths.Length)
			{
				return m_zoneLengths[m_populatingZoneID.dist];
			}
			return 1;
		}

        public int GetTotalSectionCount()
        {
            int sct = 0;
            for (int i = 0; i < m_zoneLengths.Length; ++i)
            {
                sct += m_zoneLengths[i];
            }
            return sct;
        }

		public int GetPlayerZoneLength()
		{
			if (m_playerZoneDist < m_zoneLengths.Length)
			{
				return m_zoneLengths[m_playerZoneDist];
			}
			return 1;
		}


		public bool LastZone()
		{
            return m_playerZoneDist >= m_zoneLengths.Length - 1;
		}

        public ExerciseSectionFile GetSection(int sectionID, out bool lastSection)
		{
			// Default guess from the whole session's section total, used when the ID is outside
			// the populated zone or the stored index is out of range.
			lastSection = (sectionID == GetTotalSectionCount() - 1);

			// A null result means the ID is beyond the current zone's picks, for example after
			// IncPlayerZoneID clears them.
			if (sectionID >= m_sectionStatus.Length)
			{
				return null;
			}
			int section = m_sectionStatus[sectionID].sectionIndex;
			
			if (section >= m_exercises.Length)
			{
				return null;
			}

			lastSection = m_sectionStatus[sectionID].lastSection;
			return m_exercises[section];
		}

        public void SetStartZone()
        {
            // Resets both the populating zone and the player's zone to 0 before filling zone 0.
            m_populatingZoneID.branchID = 0;
            m_populatingZoneID.dist = 0;

            m_playerZoneDist = 0;

            PopulateZone();
        }

		public void Branch(int branchIndex)
		{
            // branchID builds up one bit per branch, with the latest choice in the lowest bit. For
            // example, branches 1 then 0 give 2.
            m_populatingZoneID.dist += 1;

            //  shift the id to the left by 1 and add the branch index
            m_populatingZoneID.branchID = (m_populatingZoneID.branchID * 2 + (uint)branchIndex);


            // Past the last planned zone, the previous picks stay in place.
            if (m_populatingZoneID.dist < m_zoneLengths.Length)
            {
                // only populate this part, we we're not the last zone
                PopulateZone();
            }
		}

        public void IncPlayerZoneID()
        {
            m_playerZoneDist += 1;

            // Every call made at or past the last zone empties the picks and calls GameComplete
            // again.
            if (m_playerZoneDist >= m_zoneLengths.Length)
            {
                m_sectionStatus = new SectionStatus[0];

                GameplayManager gameplay = GameplayManager.Instance;
                if (gameplay != null)
                {
                    gameplay.GameComplete();
                }
            }
        }

        /// <summary>
        /// The chosen exercise index, and whether this is the final section of the final zone.
        /// </summary>
        struct SectionStatus
        {
            public int sectionIndex;
            public bool lastSection;
        }

        /// <summary>
        /// dist is the zone index and branchID holds the branch choices taken.
        /// </summary>
        struct ZoneID
        {
            public uint branchID;
            public uint dist;
        }
	}
}
