/*
 * Holds one record of a change to a personal plan: a date, a coarse topic, a finer wording, an
 * exercise group, a week number and a list of extra integer values. Values are set only by the
 * constructors and read through get-only properties. The AdditionalData list is handed out by
 * reference, so the changelog's merge step can rewrite its entries in place. The exercise group is
 * kept as a plain int and cast back to the enum on every read.
 */
using System;

namespace ValedoHome
{
    [SerializeAll]
    public class PlannerChangeData
    {
        /// <summary>
        /// Every wording name begins with one of these topic names, but nothing here checks that a
        /// record's wording matches its topic.
        /// </summary>
        public enum ChangelogTopic
        {
            PERSONALPLAN_REPORT_CHANGELOG_EDIT,
            PERSONALPLAN_REPORT_CHANGELOG_DELETE,
            PERSONALPLAN_REPORT_CHANGELOG_SKIP,
            PERSONALPLAN_REPORT_CHANGELOG_ADD,
            PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE,
            PERSONALPLAN_REPORT_CHANGELOG_STOP
        }

        public enum ChangelogWording
        {
            PERSONALPLAN_REPORT_CHANGELOG_EDIT_DIFFICULTY,
            PERSONALPLAN_REPORT_CHANGELOG_EDIT_TIME,
            PERSONALPLAN_REPORT_CHANGELOG_EDIT_REPETITION,
            PERSONALPLAN_REPORT_CHANGELOG_EDIT_MODE,
            PERSONALPLAN_REPORT_CHANGELOG_DELETE_EXERCISE,
            PERSONALPLAN_REPORT_CHANGELOG_DELETE_WEEK,
            PERSONALPLAN_REPORT_CHANGELOG_SKIP_EXERCISE,
            PERSONALPLAN_REPORT_CHANGELOG_ADD_EXERCISE,
            PERSONALPLAN_REPORT_CHANGELOG_ADD_WEEK,
            PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_WEEK,
            PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_EXRECISE,
            PERSONALPLAN_REPORT_CHANGELOG_STOP_PLAN
        }

        private DateTime m_Date;
        private ChangelogTopic m_Topic;
        private ChangelogWording m_Wording;
        private int m_Exercise;
        private int m_Week;
        /// <summary>
        /// When it holds at least two values, PlannerChangelogData.AddChange treats index 0 as the
        /// starting value and index 1 as the latest value of a merged run of edits.
        /// </summary>
        private System.Collections.Generic.List<int> m_AdditionalData;

        /// <summary>
        /// The defaults give a date of DateTime.MaxValue, the ADD topic with ADD_EXERCISE wording,
        /// raw exercise value 8, week 1 and an empty extra-data list.
        /// </summary>
        public PlannerChangeData()
        {
            m_Date = DateTime.MaxValue;
            m_Topic = ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_ADD;
            m_Wording = ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_ADD_EXERCISE;
            m_Exercise = 8;
            m_Week = 1;
            m_AdditionalData = new System.Collections.Generic.List<int>();
        }

        /// <summary>
        /// additionalData is stored as given, not copied, and may be null; the changelog checks for
        /// null before reading it.
        /// </summary>
        public PlannerChangeData(DateTime date, ChangelogTopic topic, ChangelogWording wording, ExerciseManager.ExerciseGroup exercise, int week, System.Collections.Generic.List<int> additionalData)
        {
            m_Date = date;
            m_Topic = topic;
            m_Wording = wording;
            // The enum is stored as an int, and the Exercise property casts it back, so any int
            // value round-trips unchanged.
            m_Exercise = (int)exercise;
            m_Week = week;
            m_AdditionalData = additionalData;
        }

        public DateTime Date { get { return m_Date; } }

        public ChangelogTopic Topic { get { return m_Topic; } }

        public ChangelogWording Wording { get { return m_Wording; } }

        public ExerciseManager.ExerciseGroup Exercise { get { return (ExerciseManager.ExerciseGroup)m_Exercise; } }

        public int Week { get { return m_Week; } }

        public System.Collections.Generic.List<int> AdditionalData { get { return m_AdditionalData; } }
    }
}
