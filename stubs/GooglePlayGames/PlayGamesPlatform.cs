// Stand-in for the Google Play Games plugin's PlayGamesPlatform, as AchievementsManager calls it. There is
// no game service here: Activate returns a platform whose local user is never signed in (Authenticate
// answers false). It does not replace Social.Active, which is not signed in either.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		PlayGamesPlatform()
		{
		}

		public static PlayGamesPlatform Activate()
		{
			return new PlayGamesPlatform();
		}

		public ILocalUser localUser
		{
			get { return this; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		public void Authenticate(Action<bool> callback)
		{
			callback(false);
		}
	}
}
