// Stands in for the Google Play Games plugin's SavedGameMetadataUpdate and its Builder.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Unlike the plugin's struct, this holds no cover image and no IsDescriptionUpdated-style
	/// flags.
	/// </summary>
	public struct SavedGameMetadataUpdate
	{
		public string UpdatedDescription { get; private set; }
		public TimeSpan? UpdatedPlayedTime { get; private set; }

		public class Builder
		{
			string m_description;
			TimeSpan? m_playedTime;

			public Builder WithUpdatedDescription(string description)
			{
				m_description = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
			{
				m_playedTime = playedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { UpdatedDescription = m_description, UpdatedPlayedTime = m_playedTime };
			}
		}
	}
}
