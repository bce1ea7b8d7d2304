// Stands in for SharpPDF's PDFPage (Unity-adapted fork): a page of a given size in points holding image elements.
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SharpPDF.Elements;
using SharpPDF.Enumerators;

namespace SharpPDF
{
	public class PDFPage
	{
		public readonly int width;
		public readonly int height;
		readonly List<ImageElement> m_elements = new List<ImageElement>();
		internal PdfPage m_written;

		internal PDFPage(PredefinedPageSize size)
		{
			switch (size)
			{
				case PredefinedPageSize.A4Page: width = 595; height = 842; break;
			}
		}

		public void AddElement(ImageElement element)
		{
			m_elements.Add(element);
		}

		internal void Write(PdfDocument document)
		{
			m_written = document.AddPage();
			m_written.Width = XUnit.FromPoint(width);
			m_written.Height = XUnit.FromPoint(height);
			using (XGraphics graphics = XGraphics.FromPdfPage(m_written))
			{
				foreach (ImageElement element in m_elements) element.Draw(graphics, height);
			}
		}
	}
}
