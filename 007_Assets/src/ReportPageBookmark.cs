using UnityEngine;
using ValedoHome;

/// <summary>
/// Widget that marks an area of a page to be bookmarked in the PDF document when it is exported.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu( "ValedoHome/UI/Frontend/Report/ReportPageBookmark" )]
public class ReportPageBookmark : UIWidget
{
	/// <summary>
	/// Treated as a localization key, not display text; empty by default.
	/// </summary>
	[LocalizationKey]
	public string m_bookmarkName = string.Empty;
} //class ReportPageBookmark
