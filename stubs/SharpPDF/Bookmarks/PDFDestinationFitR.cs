// Stands in for SharpPDF's PDFDestinationFitR: a bookmark target rectangle in PDF points (origin bottom-left).
using PdfSharp.Pdf;
using SharpPDF.Base;

namespace SharpPDF.Bookmarks
{
	public class PDFDestinationFitR : IPDFDestination
	{
		readonly int m_left, m_top, m_bottom, m_right;

		public PDFDestinationFitR(int left, int top, int bottom, int right)
		{
			m_left = left;
			m_top = top;
			m_bottom = bottom;
			m_right = right;
		}

		public void ApplyTo(PdfOutline outline)
		{
			outline.PageDestinationType = PdfPageDestinationType.FitR;
			outline.Left = m_left;
			outline.Top = m_top;
			outline.Bottom = m_bottom;
			outline.Right = m_right;
		}
	}
}
