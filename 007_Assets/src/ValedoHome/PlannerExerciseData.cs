/*
 * Describes one planned exercise slot: its settings (village group, exercise group, mode,
 * difficulty, length and movement count) and its result (done, skipped, completion time and play
 * seconds). The enum settings are stored as ints and cast on property access. The copy constructor
 * copies the settings and starts the result fresh. Complete records a result, and Reset clears it
 * while keeping the settings. CompareData decides whether a played session matches this slot. It
 * always checks group, mode and difficulty, then checks length for ordinary groups and movement
 * count for SpecialMatch.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
    [SerializeAll]
    public class PlannerExerciseData
    {
        private int m_VillageExerciseGroup;
        private int m_ExerciseGroup;
        private int m_ExerciseMode;
        private int m_Difficulty;
        private int m_LengthInMinutes;
        private int m_MovementCount;

        // Results
        private bool m_IsDone;
        private bool m_IsSkipped;
        private DateTime m_completeDate;

        /// <summary>
        /// This public field and the PlayTimeSeconds property share the same storage, so a write
        /// through either one is seen by both.
        /// </summary>
        public int m_playTimeSeconds;


        /// <summary>
        /// DateTime.MaxValue in m_completeDate marks a slot with no completion time; Reset and the
        /// copy constructor use the same marker.
        /// </summary>
        public PlannerExerciseData()
        {
            // Init with default values
            m_VillageExerciseGroup = (int)ExerciseManager.VillageExerciseGroup.Twist;
            m_ExerciseGroup = (int)ExerciseManager.ExerciseGroup.TwistTorso;
            m_ExerciseMode = (int)ExerciseManager.ExerciseMode.TwistTorsoPrecision1;
            m_Difficulty = 1;
            m_LengthInMinutes = 2;
            m_MovementCount = 5;

            m_IsDone = false;
            m_IsSkipped = false;
            m_completeDate = DateTime.MaxValue;
            m_playTimeSeconds = 0;
        }

        /// <summary>
        /// other must not be null. Length and movement count are copied straight into the fields,
        /// so the setters' lower limits are not applied again.
        /// </summary>
        public PlannerExerciseData(PlannerExerciseData other)
        {
            m_VillageExerciseGroup = other.m_VillageExerciseGroup;
            m_ExerciseGroup = other.m_ExerciseGroup;
            m_ExerciseMode = other.m_ExerciseMode;
            m_Difficulty = other.Difficulty;
            m_LengthInMinutes = other.LengthInMinutes;
            m_MovementCount = other.MovementCount;

            // Result fields are cleared, so a copied slot starts unplayed even if the source was
            // done or skipped.
            m_IsDone = false;
            m_IsSkipped = false;
            m_completeDate = DateTime.MaxValue;
            m_playTimeSeconds = 0;
        }


        public ExerciseManager.VillageExerciseGroup VillageExerciseGroup
        {
            get { return (ExerciseManager.VillageExerciseGroup)m_VillageExerciseGroup; }
            set { m_VillageExerciseGroup = (int)value; }
        }

        public ExerciseManager.ExerciseGroup ExerciseGroup
        {
            get { return (ExerciseManager.ExerciseGroup)m_ExerciseGroup; }
            set { m_ExerciseGroup = (int)value; }
        }

        public ExerciseManager.ExerciseMode ExerciseMode
        {
            get { return (ExerciseManager.ExerciseMode)m_ExerciseMode; }
            set { m_ExerciseMode = (int)value; }
        }

        public int Difficulty
        {
            get { return m_Difficulty; }
            set { m_Difficulty = value; }
        }

        public int LengthInMinutes
        {
            get { return m_LengthInMinutes; }
            set {
                // Values below 1 are raised to 1: 0 or -3 are stored as 1, while 4 stays 4.
                if (value < 1)
                {
                    value = 1;
                } 
                m_LengthInMinutes = value; }
        }

        public int MovementCount
        {
            get { return m_MovementCount; }
            set {
                // Values below 5 are raised to 5: 3 is stored as 5, while 7 stays 7.
                if (value < 5)
                {
                    value = 5;
                }
                m_MovementCount = value; }
        }

        public bool IsDone
        {
            get { return m_IsDone; }
            set { m_IsDone = value; }
        }

        public bool IsSkipped
        {
            get { return m_IsSkipped; }
            set { m_IsSkipped = value; }
        }

        public DateTime CompleteDate
        {
            get { return m_completeDate; }
            set { m_completeDate = value; }
        }

        public int PlayTimeSeconds
        {
            get { return m_playTimeSeconds; }
            set { m_playTimeSeconds = value; }
        }


        /// <summary>
        /// This records the local time of completion. IsSkipped is left as it was, so a slot
        /// completed after being skipped is both skipped and done.
        /// </summary>
        public void Complete(int playTimeSeconds)
        {
            m_IsDone = true;
            m_playTimeSeconds = playTimeSeconds;
            m_completeDate = DateTime.Now;
        }

        /// <summary>
        /// Only the result fields are cleared; the exercise settings stay as they are.
        /// </summary>
        public void Reset()
        {
            m_IsDone = false;
            m_IsSkipped = false;
            m_playTimeSeconds = 0;
            m_completeDate = DateTime.MaxValue;
        }

        /// <summary>
        /// Checks if we have the same exercise data (for unlock check)
        /// </summary>
        public bool CompareData(ExerciseManager.VillageExerciseGroup villageExerciseGroup, ExerciseManager.ExerciseGroup exerciseGroup, ExerciseManager.ExerciseMode exerciseMode
                                    , int difficulty, int lengthInMinutes, int movementCount)
        {
            Debug.Log("CompareData: ");
            // The arguments print as enum names, while the fields below print as raw ints.
            Debug.Log(villageExerciseGroup.ToString() + " " + exerciseGroup.ToString() + " " + exerciseMode.ToString()+ " " + difficulty.ToString()
                    + " " + lengthInMinutes.ToString() + " " + movementCount.ToString());

            Debug.Log("-- VS -- ");
            Debug.Log(m_VillageExerciseGroup.ToString() + " " + m_ExerciseGroup.ToString() + " " + m_ExerciseMode.ToString() + " " + m_Difficulty.ToString()
                    + " " + m_LengthInMinutes.ToString() + " " + m_MovementCount.ToString());

            // Checks run in order, and the first mismatch returns false.
            if (villageExerciseGroup != VillageExerciseGroup)
            {
                return false;
            }
            if (exerciseGroup != ExerciseGroup)
            {
                return false;
            }
            if (exerciseMode != ExerciseMode)
            {
                return false;
            }
            if (difficulty != m_Difficulty)
            {
                return false;
            }
            // Example: for SpecialMatch, a stored movement count of 10 matches an argument of 10
            // whatever the lengths are. For any other group, lengths of 2 and 3 fail whatever the
            // movement counts are.
            if (exerciseGroup != ExerciseManager.ExerciseGroup.SpecialMatch)
            {
                // Length Check
                if (lengthInMinutes != m_LengthInMinutes) 
                {
                    return false;
                }
            }
            else
            {
                // Movement Count Check
                if (movementCount != m_MovementCount) 
                {
                    return false;
                }
            }

            Debug.Log("-- SUCCESS --");
            return true;
        }
    }
}
