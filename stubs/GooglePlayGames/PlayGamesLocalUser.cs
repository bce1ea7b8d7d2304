// Stands in for the Google Play Games plugin's PlayGamesLocalUser: this device has no Google Play Games account, so sign-in fails.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			PlayGamesPlatform.Log("Authenticate: sign-in is not available on this device.");
			callback(false);
		}
	}
}
