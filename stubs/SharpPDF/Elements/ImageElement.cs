// Stands in for SharpPDF's ImageElement: an image placed on a page at x, y (bottom-left origin) with a width and height in points.
using PdfSharp.Drawing;

namespace SharpPDF.Elements
{
	public class ImageElement
	{
		readonly PDFImageReference m_image;
		readonly int m_x, m_y, m_width, m_height;

		public ImageElement(PDFImageReference image, int x, int y, int width, int height)
		{
			m_image = image;
			m_x = x;
			m_y = y;
			m_width = width;
			m_height = height;
		}

		internal void Draw(XGraphics graphics, int pageHeight)
		{
			graphics.DrawImage(m_image.ToXImage(), m_x, pageHeight - m_y - m_height, m_width, m_height);
		}
	}
}
