/*
 * Fills two UI sprites with the median and the maximum range-of-motion angle for one sensor and
 * axis, taken from the active save profile and expressed as fractions of a full 360-degree circle.
 * OnEnable finds a report exporter, either the active one or one in the parents, and copies its
 * export start date. That arms a single recomputation in the next Update. Every entry dated on or
 * after the start date is used, plus the single newest entry from before it, so a period with no
 * new measurements still shows the last known value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Updates a start based as per the maximum range of motion of the current active save profile
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportRangeOfMotion")]
    public class ReportRangeOfMotion : MonoBehaviour
    {
        private ReportExporter  m_reportExporter;

        /// <summary>
        /// Which sensor type are we using
        /// </summary>
        public ExerciseManager.SensorType   m_sensorType;
        /// <summary>
        /// Which sensor axis are we using
        /// </summary>
        public ExerciseManager.SensorAxisType  m_sensorAxis;
        /// <summary>
        /// Whether to use positive of negative values
        /// </summary>
        public Boolean m_sensorPositive = true;

        /// <summary>
        /// This will update the display with the median
        /// </summary>
        public UISprite m_medianAngle;
        /// <summary>
        /// This will update the display with the max
        /// </summary>
        public UISprite m_maxAngle;

        private DateTime    m_exportStartDate = DateTime.Now;

        /// <summary>
        /// Set by OnEnable when an exporter is found and cleared by the first Update, so the
        /// history is scanned once per enable. Without an exporter the sprites are never updated.
        /// </summary>
        private bool    m_performUpdate;

        protected virtual void OnEnable()
        {
            if (m_reportExporter == null)
                m_reportExporter = ReportExporter.GetActiveExporter();

            if (m_reportExporter == null)
                m_reportExporter = transform.GetComponentInParent<ReportExporter>();

            if (m_reportExporter != null)
            {
                m_performUpdate = true;
                m_exportStartDate = m_reportExporter.ExportStartDate;
            }
        }

        protected virtual void Update()
        {
            if (!m_performUpdate)
                return;
            m_performUpdate = false;

            float minAngle, maxAngle;

            float maxAngleOverAll = 0.0f;
            // With no history at all, both sprites are shown full instead of keeping their
            // previous fill.
            if (SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory.Count == 0)
            {
                if (m_medianAngle != null)
                    m_medianAngle.fillAmount = 1.0f;
                if (m_maxAngle != null)
                    m_maxAngle.fillAmount = 1.0f;
                return;
            }
            List<float> validAngles = new List<float>(SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory.Count);
            SaveProfileROMHistoryInfo lastRangeOfMotion = null;
            foreach (SaveProfileROMHistoryInfo romHist in SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory)
            {
                // Earlier entries are not added directly; only the one with the latest timestamp
                // among them is kept and added after the loop.
                if(romHist.m_timeStamp < m_exportStartDate)
                {
                    if (lastRangeOfMotion == null || romHist.m_timeStamp > lastRangeOfMotion.m_timeStamp)
                        lastRangeOfMotion = romHist;
                    continue;
                }

                RangeOfMotion rom = (m_sensorType == ExerciseManager.SensorType.Pelvis) ? romHist.m_pelvisROM : romHist.m_torsoROM;

                // For the negative direction the minimum angle is negated so it compares as a
                // positive magnitude; a minimum of -30 becomes 30.
                if (!m_sensorPositive)
                {
                    minAngle = -rom.m_minAngles[(int)m_sensorAxis];
                    validAngles.Add(minAngle);
                    maxAngle = minAngle;
                }
                else
                {
                    maxAngle = rom.m_maxAngles[(int)m_sensorAxis];
                    validAngles.Add(maxAngle);
                    minAngle = maxAngle;
                }
                // maxAngleOverAll starts at 0, so values below zero never lower it.
                maxAngleOverAll = Mathf.Max(maxAngleOverAll, maxAngle);
            }
            if(lastRangeOfMotion != null)
            {
                RangeOfMotion rom = (m_sensorType == ExerciseManager.SensorType.Pelvis) ? lastRangeOfMotion.m_pelvisROM : lastRangeOfMotion.m_torsoROM;

                if (!m_sensorPositive)
                {
                    minAngle = -rom.m_minAngles[(int)m_sensorAxis];
                    validAngles.Add(minAngle);
                    maxAngle = minAngle;
                }
                else
                {
                    maxAngle = rom.m_maxAngles[(int)m_sensorAxis];
                    validAngles.Add(maxAngle);
                    minAngle = maxAngle;
                }
                maxAngleOverAll = Mathf.Max(maxAngleOverAll, maxAngle);
            }

            // The list cannot be empty here, because each history entry either adds an angle or
            // becomes lastRangeOfMotion.
            validAngles.Sort();
            int count = validAngles.Count;
            int halfIndex = count / 2;
            // An odd count takes the middle value and an even count averages the two middle ones.
            // For [10, 20, 30, 40], halfIndex is 2 and the median is (30 + 20) / 2 = 25.
            float medianAngle = (count % 2 != 0) ? validAngles[halfIndex] : (validAngles[halfIndex] + validAngles[halfIndex - 1]) * 0.5f;
            // Dividing by 360 maps degrees to a fill amount, so 90 degrees gives 0.25.
            float medianNormalized = medianAngle / 360.0f;
            float maxNormalized = maxAngleOverAll / 360.0f;

            if (m_medianAngle != null && m_medianAngle.fillAmount != medianNormalized)
                m_medianAngle.fillAmount = medianNormalized;

            if (m_maxAngle != null && m_maxAngle.fillAmount != maxNormalized)
                m_maxAngle.fillAmount = maxNormalized;
        }
    }
}
