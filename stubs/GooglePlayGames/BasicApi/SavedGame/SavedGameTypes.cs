// Stands in for the Google Play Games plugin's saved-game enums and ISavedGameMetadata.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
		UseOriginal,
		UseUnmerged
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		DateTime LastModifiedTimestamp { get; }
	}
}
