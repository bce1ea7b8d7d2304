namespace ValedoHome
{
	/// <summary>
	/// What a <see cref="ReportGUIWeek"/> tile stands for; its name makes the label key "REPORT_" + NAME + "BUTTON".
	/// A single week is WEEK, named IndividualWeek by the week list.
	/// </summary>
	public enum ReportGUIWeekType
	{
		Allweeks,
		WEEK,
		/// <summary>
		/// Alias of WEEK; both names have the same value.
		/// </summary>
		IndividualWeek = WEEK
	}
}
