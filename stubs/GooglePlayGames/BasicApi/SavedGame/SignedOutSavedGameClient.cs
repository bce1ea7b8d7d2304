// Stands in for the Google Play Games plugin's saved-game client while no user is signed in: every request fails with AuthenticationError.
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
	internal class SignedOutSavedGameClient : ISavedGameClient
	{
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			PlayGamesPlatform.Log("Open " + filename + ": not signed in.");
			callback(SavedGameRequestStatus.AuthenticationError, null);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			PlayGamesPlatform.Log("CommitUpdate: not signed in.");
			callback(SavedGameRequestStatus.AuthenticationError, null);
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			PlayGamesPlatform.Log("ReadBinaryData: not signed in.");
			completedCallback(SavedGameRequestStatus.AuthenticationError, null);
		}

		public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
		{
			PlayGamesPlatform.Log("FetchAllSavedGames: not signed in.");
			callback(SavedGameRequestStatus.AuthenticationError, new List<ISavedGameMetadata>());
		}
	}
}
