/*
 * Keeps an ordered log of plan changes and folds repeated edits into one entry. AddChange compares
 * the new change only with the last entry. If the calendar day, topic, wording, exercise and week
 * all match, and that entry has at least two extra values, it overwrites the latest value instead
 * of appending. The entry is dropped when its value returns to where it started. GetChanges
 * returns the live list.
 */
using System;

namespace ValedoHome
{
    [SerializeAll]
    public class PlannerChangelogData
    {
        private System.Collections.Generic.List<PlannerChangeData> m_Changes;

        public PlannerChangelogData()
        {
            m_Changes = new System.Collections.Generic.List<PlannerChangeData>();
        }

        public PlannerChangeData AddChange(DateTime date, PlannerChangeData.ChangelogTopic topic, PlannerChangeData.ChangelogWording wording, ExerciseManager.ExerciseGroup exercise, int week, System.Collections.Generic.List<int> additionalData)
        {
            if (m_Changes.Count > 0)
            {
                //Check last one
                PlannerChangeData lastChange = m_Changes[m_Changes.Count - 1];
                // Only day, month and year are compared, so the time of day is ignored, and any
                // entry before the last one is never merged.
                if (lastChange.Date.Day == date.Day && lastChange.Date.Month == date.Month && lastChange.Date.Year == date.Year && lastChange.Topic == topic && lastChange.Exercise == exercise && lastChange.Wording == wording && lastChange.Week == week)
                {
                    // If the matching entry has null or fewer than two extra values, control falls
                    // through and the change is appended as a new entry.
                    if (lastChange.AdditionalData != null && lastChange.AdditionalData.Count >= 2)
                    {
                        //Update value to latest value
                        lastChange.AdditionalData[1] = additionalData[1];

                        //Kill duplicated entry if it is not different from last one
                        if (lastChange.AdditionalData[0] == lastChange.AdditionalData[1])
                        {
                            // Continuing the example, [3,3] has equal start and latest values, so
                            // the entry is removed.
                            m_Changes.RemoveAt(m_Changes.Count - 1);
                        }

                        if (m_Changes.Count == 0)
                        {
                            return null;
                        }

                        // After a removal, this is the entry before the removed one, not a record
                        // of the change just passed in.
                        return m_Changes[m_Changes.Count - 1];
                    }
                }
            }

            m_Changes.Add(new PlannerChangeData(date, topic, wording, exercise, week, additionalData));

            return m_Changes[m_Changes.Count - 1];
        }

        /// <summary>
        /// id is a list index with no bounds check, so an out-of-range id makes List.RemoveAt throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveChange(int id)
        {
            m_Changes.RemoveAt(id);
        }

        public void Reset()
        {
            m_Changes.Clear();
        }

        public System.Collections.Generic.List<PlannerChangeData> GetChanges()
        {
            return m_Changes;
        }
    }
}
