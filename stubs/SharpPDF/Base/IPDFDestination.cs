// Stands in for SharpPDF's IPDFDestination: where a bookmark takes the reader.
using PdfSharp.Pdf;

namespace SharpPDF.Base
{
	public interface IPDFDestination
	{
		void ApplyTo(PdfOutline outline);
	}
}
