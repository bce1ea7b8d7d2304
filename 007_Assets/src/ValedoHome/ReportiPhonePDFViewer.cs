/*
 * Holds the paths of an exported PDF report and decides its fate when the viewer is disabled. If
 * SetSaveAfterView was called, the source file is moved to its save path and an export analytics
 * event is logged; otherwise the source file is deleted. The SetURLToView overloads set both paths
 * under a fixed download folder and must run before the viewer is disabled to have any effect.
 */
using UnityEngine;
using System.IO;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportiPhonePDFViewer")]
	public class ReportiPhonePDFViewer : UIWidget
	{
		public GameObject m_displayActions;
		public UILabel m_infoLabel;
		public ReportPreview m_reportPreview;

		private string m_sourceFilename = string.Empty;
		private string m_saveFilename = string.Empty;

		private bool m_saveFileAfterView = false;
		
		/// <summary>
		/// Export period passed on to analytics. It stays -1 until SetURLToView runs.
		/// </summary>
		private int m_exportPeriod = -1;

		protected override void OnDisable()
		{
			base.OnDisable();

			if(m_saveFileAfterView)
			{
				SaveAssociatedFile();
			}
			else
			{
				DeleteAssociatedFile();
			}
		}

		public void SetReportAnchor(Transform anchor)
		{
			m_reportPreview.Show(anchor);
		}

		private void DeleteAssociatedFile()
		{
			if(string.IsNullOrEmpty(m_sourceFilename))
			{
				return;
			}
			// Errors from the delete are swallowed, so a missing or locked file does not stop the
			// disable.
			try
			{
				File.Delete(m_sourceFilename);
				DebugHelpers.Log("Deleted PDF file \"{0}\"", m_sourceFilename);
			}
			catch
			{
			}
		}

		private void SaveAssociatedFile()
		{
			if(string.IsNullOrEmpty(m_sourceFilename) || string.IsNullOrEmpty(m_saveFilename))
			{
				return;
			}
			try
			{
				File.Move(m_sourceFilename, m_saveFilename);
				DebugHelpers.Log("Renamed PDF file from \"{0}\" to \"{1}\"", m_sourceFilename, m_saveFilename);
			}
			catch
			{
			}
			
			// Logged after the try block, so the event is sent even when the move failed.
			AnalyticsManager.Instance.LogReportExportedEvent(m_exportPeriod);
		}

		public void SetURLToView(string saveFilename, int exportPeriod)
		{
			m_exportPeriod = exportPeriod;

			// This overload leaves no source file, so on disable neither the move nor the delete
			// does anything.
			m_sourceFilename = null;
			m_saveFilename = null;
			
			if(saveFilename != null)
			{
				m_saveFilename = System.IO.Path.Combine("/sdcard/Download/", saveFilename);
			}
		}

		public void SetURLToView(string sourceFilename, string saveFilename, int exportPeriod)
		{
			m_exportPeriod = exportPeriod;
			
			m_sourceFilename = System.IO.Path.Combine("/sdcard/Download/", sourceFilename);
			m_saveFilename = System.IO.Path.Combine("/sdcard/Download/", saveFilename);
		}

		public void SetSaveAfterView()
		{
			// Once set, disabling the viewer moves the file instead of deleting it.
			m_saveFileAfterView = true;
			if(m_infoLabel != null)
			{
				Localization.LocalizeAndSetOnLabel(m_infoLabel, "REPORT_SAVEINFO", System.IO.Path.GetFileName(m_saveFilename));
			}
		}

		public void DisplayViewer()
		{
			// m_displayActions may be null, in which case the Execute call gets nothing to run.
			ActionListManager.Execute(m_displayActions, false, true);
		}
	}
}
