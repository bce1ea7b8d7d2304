/*
 * Holds one week's exercises as an ordered list, where list order is play order. The "open"
 * exercise is one that is neither done nor skipped. The next exercise is the first open one, and
 * every query here (next, counts, unfinished list, completion) uses that same rule. The week is
 * built with AddExercise, or copied with fresh results through the copy constructor.
 * SetExerciseDone matches a played session against the list and marks the matching slot complete.
 * GetPlannedExercises returns the live list, so a caller's edits change the week.
 */
using UnityEngine;
using System;


namespace ValedoHome
{
    [SerializeAll]
    public class PlannerExerciseWeekData
    {
        private System.Collections.Generic.List<PlannerExerciseData> m_PlannedExercises;

        public PlannerExerciseWeekData()
        {
            m_PlannedExercises = new System.Collections.Generic.List<PlannerExerciseData>();
        }

        /// <summary>
        /// Each exercise is rebuilt through the PlannerExerciseData copy constructor, so the new
        /// week has the same settings and no results.
        /// </summary>
        public PlannerExerciseWeekData(PlannerExerciseWeekData other)
        {
            m_PlannedExercises = new System.Collections.Generic.List<PlannerExerciseData>();

            System.Collections.Generic.List<PlannerExerciseData> plannedExercises = other.GetPlannedExercises();
            for (int i = 0; i < plannedExercises.Count; ++i)
            {
                PlannerExerciseData newdata = new PlannerExerciseData(plannedExercises[i]);
                m_PlannedExercises.Add(newdata);
            }
        }

        public PlannerExerciseData AddExercise(bool inFront)
        {
            // Adds a slot with the PlannerExerciseData default settings.
            return AddExercise(new PlannerExerciseData(), inFront);
        }

        public PlannerExerciseData AddExercise(PlannerExerciseData exerciseData, bool inFront)
        {
            // Inserting at the front shifts every existing index up by one, so exercise ids held
            // elsewhere then point one slot further along.
            if (inFront)
            {
                m_PlannedExercises.Insert(0, exerciseData);
                return m_PlannedExercises[0];
            }
                
            m_PlannedExercises.Add(exerciseData);
            return m_PlannedExercises[m_PlannedExercises.Count - 1];
        }

        public void RemoveExercise(int exerciseID)
        {
            // Out-of-range ids are ignored silently instead of throwing.
            if (exerciseID < 0 || exerciseID >= m_PlannedExercises.Count)
            {
                return;
            }

            m_PlannedExercises.RemoveAt(exerciseID);
        }

        public void SkipUnfinishedExercises()
        {
            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                // Done exercises are left as they are; only open ones become skipped.
                if (!data.IsDone && !data.IsSkipped)
                {
                    data.IsSkipped = true;
                }
            }
        }

        public void RemoveUnfinishedExercises()
        {
            // The loop runs backwards so that RemoveAt does not shift exercises that have not been
            // visited yet.
            for (int i = m_PlannedExercises.Count - 1; i >= 0; --i)
            {
                if (!m_PlannedExercises[i].IsDone && !m_PlannedExercises[i].IsSkipped)
                {
                    m_PlannedExercises.RemoveAt(i);
                }
            }
        }

        public void ClearAll()
        {
            m_PlannedExercises.Clear();
        }

        public void Reset()
        {
            // Results are cleared on every exercise, but the list itself and each exercise's
            // settings are kept.
            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                data.Reset();
            }
        }

        public bool SetExerciseDone(ExerciseManager.VillageExerciseGroup villageExerciseGroup, ExerciseManager.ExerciseGroup exerciseGroup, ExerciseManager.ExerciseMode exerciseMode, int difficulty, int lengthInMinutes, int movementCount, int playTimeSeconds)
        {
            // Among open exercises, only the first one may be completed. Once it fails to match,
            // this flag stops later open exercises from being compared.
            bool isFirstIncompleteOrSkippedExerciseFound = false;

            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                if (!data.IsDone && !data.IsSkipped)
                {
                    if (!isFirstIncompleteOrSkippedExerciseFound)
                    {
                        if (data.CompareData(villageExerciseGroup, exerciseGroup, exerciseMode, difficulty, lengthInMinutes, movementCount))
                        {
                            data.Complete(playTimeSeconds);
                            return true;
                        }
                        else
                        {
                            isFirstIncompleteOrSkippedExerciseFound = true;
                        }
                    }
                }

                // Skipped exercises are checked at any position, even ahead of the first open one.
                // Example: with [skipped X, open X], playing X completes the skipped slot. With
                // [open C, open D], playing D returns false because only C is compared.
                if (data.IsSkipped && data.CompareData(villageExerciseGroup, exerciseGroup, exerciseMode, difficulty, lengthInMinutes, movementCount))
                {
                    //if this exercise is done anyway, it will be marked as done
                    data.Complete(playTimeSeconds);
                    return true;
                }
            }

            return false;
        }

        //returns index of next exercise or 0 if plan is finished
        public int GetNextExerciseID()
        {
            for (int i = 0; i < m_PlannedExercises.Count; ++i)
            {
                if (!m_PlannedExercises[i].IsDone && !m_PlannedExercises[i].IsSkipped)
                {
                    return i;
                }
            }

            return 0;
        }

        public System.Collections.Generic.List<PlannerExerciseData> GetPlannedExercises()
        {
            return m_PlannedExercises;
        }

        public int GetUnfinishedExercisesCount()
        {
            int unfinishedExercises = 0;

            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                if (!data.IsDone && !data.IsSkipped)
                {
                    unfinishedExercises++;
                }
            }

            return unfinishedExercises;
        }

        public int GetFinishedExercisesCount(bool countSkipped)
        {
            int count = 0;

            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                // With countSkipped set, an exercise counts if it is done or skipped, and a
                // skipped slot completed later still counts once. Without it, only done exercises
                // count, including those that were skipped first.
                if (countSkipped && (data.IsDone || data.IsSkipped))
                {
                    count++;
                }
                else if (!countSkipped && data.IsDone)
                {
                    count++;
                }
            }

            return count;
        }

        public System.Collections.Generic.List<PlannerExerciseData> GetUnfinishedExercises()
        {
            // The returned list is new, but it holds the same exercise objects, so changes made
            // through it affect this week.
            System.Collections.Generic.List<PlannerExerciseData> unfinishedExercises = new System.Collections.Generic.List<PlannerExerciseData>();

            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                if (!data.IsDone && !data.IsSkipped)
                {
                    unfinishedExercises.Add(data);
                }
            }

            return unfinishedExercises;
        }

        public PlannerExerciseData GetExercise(int exerciseID)
        {
            if (exerciseID < 0 || exerciseID >= m_PlannedExercises.Count)
            {
                return null;
            }

            return m_PlannedExercises[exerciseID];
        }

        public bool IsCompleted()
        {
            // An empty week is never reported as completed.
            if (m_PlannedExercises.Count == 0)
            {
                return false;
            }

            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                if (!data.IsDone && !data.IsSkipped)
                {
                    return false;
                }
            }

            return true;
        }

        public PlannerExerciseData GetNextExercise()
        {
            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                if (!data.IsDone && !data.IsSkipped)
                {
                    return data;
                }
            }

            return null;
        }

        public bool IsNextExercise(ExerciseManager.VillageExerciseGroup villageExerciseGroup, ExerciseManager.ExerciseGroup exerciseGroup, ExerciseManager.ExerciseMode exerciseMode, int difficulty, int lengthInMinutes, int movementCount)
        {
            Debug.Log("IsNextExercise: " + villageExerciseGroup + " " + exerciseGroup + " " + exerciseMode + " " + difficulty + " " + lengthInMinutes + " " + movementCount);

            // Only the first open exercise is compared. Skipped exercises are ignored here, unlike
            // in SetExerciseDone, and the result is false when no exercise is open.
            foreach (PlannerExerciseData data in m_PlannedExercises)
            {
                Debug.Log("IsNextExercisem: Loop");
                if (!data.IsDone && !data.IsSkipped)
                {
                    Debug.Log("IsNextExercise: !data.IsDone && !data.IsSkipped");
                    return data.CompareData(villageExerciseGroup, exerciseGroup, exerciseMode, difficulty, lengthInMinutes, movementCount);
                }
            }
            return false;
        }
    }
}
