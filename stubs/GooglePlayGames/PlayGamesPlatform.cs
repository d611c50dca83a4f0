// Stand-in for the Google Play Games plugin's PlayGamesPlatform, as AchievementsManager calls it. There is
// no game service here: Activate hands back the active Social platform, whose local user is never signed in.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public static class PlayGamesPlatform
	{
		public static ISocialPlatform Activate()
		{
			return Social.Active;
		}
	}
}
