// Stands in for SharpPDF's PDFWritingErrorException.
using System;

namespace SharpPDF.Exceptions
{
	public class PDFWritingErrorException : Exception
	{
		public PDFWritingErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
