// Stand-in for Unity's Social API and its SocialPlatforms interfaces (ILocalUser,
// ISocialPlatform), as the achievements code calls them: there is no game service here, so the
// local user is never signed in. Authenticate and ReportProgress call back false at once, and
// ShowAchievementsUI shows nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private class LocalPlatform : ISocialPlatform, ILocalUser
		{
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

		private static readonly LocalPlatform platform = new LocalPlatform();

		public static ISocialPlatform Active
		{
			get { return platform; }
		}

		public static ILocalUser localUser
		{
			get { return platform; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback(false);
		}

		public static void ShowAchievementsUI()
		{
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}
