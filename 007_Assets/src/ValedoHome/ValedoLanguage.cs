namespace ValedoHome
{
	/// <summary>
	/// The languages of the localisation table, named as its column headers.
	/// </summary>
	public enum ValedoLanguage
	{
		/// <summary>
		/// Names must match the table's headers.
		/// </summary>
		English,
		German,
		French,
		Italian,
		Spanish,
		Dutch,
	}
}
