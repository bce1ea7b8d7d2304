// Stands in for SharpPDF's PredefinedPageSize.
namespace SharpPDF.Enumerators
{
	public enum PredefinedPageSize
	{
		A4Page
	}
}
