// Stands in for the Google Play Games plugin's PlayGamesPlatform: the social platform of a device that is not signed in.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;
		readonly PlayGamesClientConfiguration m_configuration;
		readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			m_configuration = configuration;
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null) s_instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
				return s_instance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			s_instance = new PlayGamesPlatform(configuration);
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return m_localUser; } }

		public ISavedGameClient SavedGame
		{
			get
			{
				if (!m_configuration.SavedGamesEnabled) throw new InvalidOperationException("Saved games are not enabled in the PlayGamesClientConfiguration.");
				return new SignedOutSavedGameClient();
			}
		}

		/// <summary>
		/// This only logs. The plugin's SignOut also signs the client out and replaces the local
		/// user.
		/// </summary>
		public void SignOut()
		{
			Log("SignOut: no user is signed in.");
		}

		internal static void Log(string message)
		{
			if (DebugLogEnabled) Debug.Log(" *** [Play Games Plugin] " + message);
		}
	}
}
