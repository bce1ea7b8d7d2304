/*
 * Writes a localized count of the range-of-motion measurements taken since the report's export
 * start date. The text goes into the label, or into a parent input's default text when that input
 * uses this label. Start caches the label and input and runs the first Localize; later enables and
 * language changes refresh the text. The start date comes from the active exporter or one in the
 * parents, and falls back to the current time when neither exists.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Updates a UI label with the amount of measurements of range of motion have been made
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportRangeOfMotionCount")]
    [RequireComponent(typeof(UILabel))]
    public class ReportRangeOfMotionCount : MonoBehaviour
    {
        private ReportExporter m_reportExporter;

        private bool m_started = false;

        private UILabel m_uiLabel;
        private UIInput m_uiInput;

        private ValedoLanguage m_language = ValedoLanguage.English;

        protected virtual void OnEnable()
        {
            if (m_started)
                Localize();
        }

        protected virtual void Start()
        {
            m_uiLabel = GetComponent<UILabel>();
            m_uiInput = (m_uiLabel != null) ? NGUITools.FindInParents<UIInput>(gameObject) : null;

            m_started = true;
            Localize();
        }

        /// <summary>
        /// Re-localizes only when the language differs from the one last applied by Localize.
        /// </summary>
        private void OnLocalize(ValedoLanguage newLanguage)
        {
            if (m_language != newLanguage)
                Localize();
        }

        private void Localize()
        {
            m_language = Localization.CurrentLanguage;

            if (m_uiLabel == null)
                return;

            if (m_reportExporter == null)
                m_reportExporter = ReportExporter.GetActiveExporter();

            if (m_reportExporter == null)
                m_reportExporter = transform.GetComponentInParent<ReportExporter>();
            DateTime export = (m_reportExporter != null) ? m_reportExporter.ExportStartDate : DateTime.Now;
            int numMeasurements = 0;
            foreach (SaveProfileROMHistoryInfo reportROM in SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory)
            {
                if (reportROM.m_timeStamp < export)
                    continue;
                numMeasurements++;
            }
            // The shown count is never below 1, so zero measurements in the period still reads as
            // one.
            numMeasurements = Mathf.Max(numMeasurements, 1);

            string locString = Localization.Localize("REPORTROM", numMeasurements);
            if (m_uiInput != null && m_uiInput.label == m_uiLabel)
            {
                m_uiInput.defaultText = locString;
            }
            else
            {
                m_uiLabel.text = locString;
            }
        }
    }
}
