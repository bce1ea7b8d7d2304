// Stands in for the Google Play Games plugin's PlayGamesClientConfiguration and its Builder.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public bool SavedGamesEnabled { get; private set; }

		public class Builder
		{
			bool m_enableSavedGames;

			public Builder EnableSavedGames()
			{
				m_enableSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration { SavedGamesEnabled = m_enableSavedGames };
			}
		}
	}
}
