/*
 * Flags naming colour channels. They can be combined with bitwise OR, and All sets all four (15).
 */
namespace ValedoHome
{
	[System.Flags]
	public enum ColourChannels
	{
		Red = 1,
		Green = 2,
		Blue = 4,
		Alpha = 8,
		All = Red | Green | Blue | Alpha,
	}
}
