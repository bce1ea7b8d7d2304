using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// A UI panel that becomes one page of the PDF document written by <see cref="ReportExporter"/>.
	/// </summary>
	[AddComponentMenu( "ValedoHome/UI/Frontend/Report/ReportPDFPage" )]
	[RequireComponent( typeof( UIPanel ) )]
	public class ReportPDFPage : MonoBehaviour
	{
		[LocalizationKey]
		public string m_pageNumberKey = "REPORTEXPORT_PAGENUMBER";

		/// <summary>
		/// Shows "page of total" on the page, if set.
		/// </summary>
		public UILabel m_pageNumberLabel = null;

		private UIPanel m_panel;

		/// <summary>
		/// The panel holding the page's widgets; its centre is the centre of the PDF page.
		/// </summary>
		public UIPanel Panel
		{
			get
			{
				if ( m_panel == null )
				{
					// RequireComponent makes sure a UIPanel is present. It is looked up once and
					// cached.
					m_panel = GetComponent<UIPanel>();
				}
				return m_panel;
			}
		}

		public void UpdatePageNumber( int page , int total )
		{
			if ( m_pageNumberLabel != null )
			{
				// page and total are passed as format arguments to the localized text.
				m_pageNumberLabel.text = Localization.Localize( m_pageNumberKey , page , total );
			}
		}
	} //class ReportPDFPage
} //namespace ValedoHome
