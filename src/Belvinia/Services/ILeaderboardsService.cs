using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Leaderboards of the application, one of which is the current one.
	/// </summary>
	public interface ILeaderboardsService
	{
		Leaderboard CurrentLeaderboard { get; set; }
		ISessionsService SessionsService { get; set; }
		void GetSingleByName(string name, Action<Leaderboard> callback, Action<Exception> errorCallback = null, bool setAsCurrent = false);
	}
}
