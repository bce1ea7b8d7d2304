/*
 * Writes the report's covered period into the attached label, from the exporter's start date to
 * today. Start sets up the label, and each later enable refreshes the text.
 */
using UnityEngine;
using System;
using System.Text;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportDateRange")]
    [RequireComponent(typeof(UILabel))]
    public class ReportDateRange : MonoBehaviour
    {
        [SerializeField]
        private ReportExporter m_reportExporter;
		
		/// <summary>
		/// Month localization keys indexed by DateTime.Month minus 1.
		/// </summary>
		private static string[] ms_monthKeys = {"JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"};
		
		private bool m_started;
		private UILabel m_label;

        protected virtual void OnEnable()
        {
            // Before Start has run, m_label is still unset, so enables that come earlier are left
            // to Start.
            if (m_started) Apply();
		}
		
		protected virtual void Start()
        {
			m_label = GetComponent<UILabel>();
			
			m_started = true;
			Apply();
		}
		
		private void Apply()
        {
			if(m_label == null) return;
			 
			if (m_reportExporter == null)
            {
                m_reportExporter = transform.GetComponentInParent<ReportExporter>();
            }
			
			DateTime startDate = m_reportExporter.ExportStartDate;
			DateTime todayDate = DateTime.Today;
			
			// The start date is shortened to what differs from today. Within the same month it
			// shows only the day, for example "03 - 17 MAR 2024" with localized month names.
			// Within the same year it adds the month.
			bool sameYear = startDate.Year == todayDate.Year;
			bool sameMonth = startDate.Month == todayDate.Month && sameYear;
			
			StringBuilder s = new StringBuilder();
			
			s.AppendFormat("{0:dd}", startDate);
            if (!sameMonth)
            {
                s.AppendFormat(" {0}", Localization.Localize(ms_monthKeys[startDate.Month - 1]));
            }
            if (!sameYear)
            {
                s.AppendFormat(" {0:yyyy}", startDate);
            }
			s.AppendFormat(" - {0:dd} {1} {0:yyyy}", todayDate, Localization.Localize(ms_monthKeys[todayDate.Month - 1]));
			
			m_label.text = s.ToString();
        }
    }
}
