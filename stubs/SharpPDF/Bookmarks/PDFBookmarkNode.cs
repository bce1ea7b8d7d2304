// Stands in for SharpPDF's PDFBookmarkNode: an outline entry leading to a page, with child entries.
using System.Collections.Generic;
using PdfSharp.Pdf;
using SharpPDF.Base;

namespace SharpPDF.Bookmarks
{
	public class PDFBookmarkNode
	{
		readonly string m_title;
		readonly PDFPage m_page;
		readonly bool m_open;
		readonly IPDFDestination m_destination;
		readonly List<PDFBookmarkNode> m_children = new List<PDFBookmarkNode>();

		public PDFBookmarkNode(string title, PDFPage page, bool open, IPDFDestination destination)
		{
			m_title = title;
			m_page = page;
			m_open = open;
			m_destination = destination;
		}

		public void AddChildNode(PDFBookmarkNode child)
		{
			m_children.Add(child);
		}

		internal void Write(PdfOutlineCollection parent)
		{
			PdfOutline outline = parent.Add(m_title ?? "", m_page.m_written, m_open);
			if (m_destination != null) m_destination.ApplyTo(outline);
			foreach (PDFBookmarkNode child in m_children) child.Write(outline.Outlines);
		}
	}
}
