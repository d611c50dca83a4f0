/*
 * Declares asynchronous counting, listing, submission and deletion of leaderboard scores, with
 * listings paged by an optional limit and offset.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Scores of leaderboards, by leaderboard id.
	/// </summary>
	public interface IScoresService
	{
		void Count(string leaderboardID, Action<uint> callback, Action<Exception> errorCallback = null);
		/// <summary>
		/// The limit and offset are nullable, so either can be left out, and
		/// additionalProfileFields defaults to null.
		/// </summary>
		void Get(string leaderboardID, Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null);
		/// <summary>
		/// Types each score's profile as TProfile, which must be an AbstractProfile with a public
		/// parameterless constructor.
		/// </summary>
		void Get<TProfile>(string leaderboardID, Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new();
		/// <summary>
		/// With a profile id, this gives that one profile's score rather than an array.
		/// </summary>
		void Get(string leaderboardID, string profileID, Action<Score> callback, Action<Exception> errorCallback = null);
		/// <summary>
		/// Takes the same paging parameters as Get, plus a friendRelationID.
		/// </summary>
		void GetFriends(string leaderboardID, string friendRelationID, Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null);
		void GetFriends<TProfile>(string leaderboardID, string friendRelationID, Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new();
		/// <summary>
		/// Submit takes a signed int value, while Count reports an unsigned count.
		/// </summary>
		void Submit(string leaderboardID, string profileID, int value, Action<Score> callback, Action<Exception> errorCallback = null);
		void Delete(string leaderboardID, string profileID, Action callback, Action<Exception> errorCallback = null);
	}
}
