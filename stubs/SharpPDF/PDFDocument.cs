// Stands in for SharpPDF's PDFDocument (Unity-adapted fork): collects pages and bookmarks, and CreatePDF writes them with PDFsharp.
using System;
using System.Collections.Generic;
using PdfSharp.Pdf;
using SharpPDF.Bookmarks;
using SharpPDF.Enumerators;
using SharpPDF.Exceptions;

namespace SharpPDF
{
	public class PDFInfo
	{
		public string Title;
		public string Author;
		public string CreatorApplication;
		public string Subject;
	}

	public class PDFDocument
	{
		public readonly PDFInfo info = new PDFInfo();
		readonly List<PDFPage> m_pages = new List<PDFPage>();
		readonly List<PDFBookmarkNode> m_bookmarks = new List<PDFBookmarkNode>();

		public PDFPage AddPage(PredefinedPageSize size)
		{
			PDFPage page = new PDFPage(size);
			m_pages.Add(page);
			return page;
		}

		public void AddBookmark(PDFBookmarkNode bookmark)
		{
			m_bookmarks.Add(bookmark);
		}

		public void CreatePDF(string outputFile)
		{
			try
			{
				PdfDocument document = new PdfDocument();
				document.Info.Title = info.Title ?? "";
				document.Info.Author = info.Author ?? "";
				document.Info.Creator = info.CreatorApplication ?? "";
				document.Info.Subject = info.Subject ?? "";
				foreach (PDFPage page in m_pages) page.Write(document);
				foreach (PDFBookmarkNode bookmark in m_bookmarks) bookmark.Write(document.Outlines);
				document.Save(outputFile);
			}
			catch (Exception e)
			{
				throw new PDFWritingErrorException("Error writing the PDF file " + outputFile, e);
			}
		}
	}
}
