/*
 * Serves one leaderboard's scores. Every URI starts from leaderboardUri and is extended by
 * profileUri or friendsUri. When an id is missing, these builders report it to errorCallback and
 * return null, so callers just stop. Both typed and untyped page requests go through getPage,
 * which adds the optional query. Only Submit and Delete check for a session. Instance is shared
 * until ResetInstance clears it.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Scores under "scores/{leaderboard id}". Ranks start at 1 for the best score; a page's offset 0 is
	/// rank 1.
	/// </summary>
	public class ScoresService : BelviniaService, IScoresService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IScoresService _instance;

		public static IScoresService Instance
		{
			get
			{
				// Built on first access; after ResetInstance the next access builds a new one.
				if (_instance == null) _instance = new ScoresService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "scores"; }
		}

		/// <summary>
		/// The number of scores on the leaderboard.
		/// </summary>
		public void Count(string leaderboardID, Action<uint> callback, Action<Exception> errorCallback = null)
		{
			string uri = leaderboardUri(leaderboardID, errorCallback);
			// A missing leaderboard id has already been reported by leaderboardUri, so null only
			// ends the call here.
			if (uri == null) return;
			base.Get(attachUrlParameter("count", uri), delegate(string text)
			{
				// The body is expected to be an object with a "count" entry, e.g. {"count": 12}
				// gives 12. An unparsable body or a missing key goes to errorCallback as an
				// InvalidOperationException, and the callback is not called.
				Dictionary<string, uint> result = EntityFactory<Dictionary<string, uint>>.Create(text);
				if (result == null || !result.ContainsKey("count"))
				{
					CallbackTools.NotifyError(new InvalidOperationException("Unexpected response"), errorCallback);
					return;
				}
				CallbackTools.NotifySuccess(result["count"], callback);
			}, errorCallback);
		}

		/// <summary>
		/// A page of scores by rank, each with the profile's id, name, update date and the asked
		/// properties.
		/// </summary>
		public void Get(string leaderboardID, Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null)
		{
			// A missing leaderboard id gives a null uri, which getPage drops without calling
			// anything else.
			getPage(leaderboardUri(leaderboardID, errorCallback), callback, errorCallback, limit, offset, additionalProfileFields);
		}

		public void Get<TProfile>(string leaderboardID, Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new()
		{
			getPage(leaderboardUri(leaderboardID, errorCallback), callback, errorCallback, limit, offset, additionalProfileFields);
		}

		/// <summary>
		/// The profile's score; a profile without score is an UndefinedObjectException.
		/// </summary>
		public void Get(string leaderboardID, string profileID, Action<Score> callback, Action<Exception> errorCallback = null)
		{
			// The callback is checked before the ids, because the result is only handed to it.
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			// profileUri checks profileID before the leaderboard id, so with both missing only
			// profileID is reported.
			string uri = profileUri(leaderboardID, profileID, errorCallback);
			if (uri == null) return;
			base.Get(uri, delegate(string text)
			{
				callback(EntityFactory<Score>.Create(text));
			}, errorCallback);
		}

		/// <summary>
		/// A page of the scores of the friend relation's owner and its friends, by rank.
		/// </summary>
		public void GetFriends(string leaderboardID, string friendRelationID, Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null)
		{
			getPage(friendsUri(leaderboardID, friendRelationID, errorCallback), callback, errorCallback, limit, offset, additionalProfileFields);
		}

		public void GetFriends<TProfile>(string leaderboardID, string friendRelationID, Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new()
		{
			getPage(friendsUri(leaderboardID, friendRelationID, errorCallback), callback, errorCallback, limit, offset, additionalProfileFields);
		}

		/// <summary>
		/// Submits the profile's score; the callback gets it with its rank.
		/// </summary>
		public void Submit(string leaderboardID, string profileID, int value, Action<Score> callback, Action<Exception> errorCallback = null)
		{
			// The checks run in this order: profile id, leaderboard id, then session. Only the
			// first failure is reported, since each one ends the call.
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
			string uri = leaderboardUri(leaderboardID, errorCallback);
			if (uri == null || !checkSession(errorCallback)) return;
			Score score = new Score();
			score.profile_id = profileID;
			score.value = value;
			// Only profile_id and value are sent; the created score, with its rank, reaches the
			// callback through convertToStringCallback.
			base.Create(score, convertToStringCallback(callback), errorCallback, true, uri);
		}

		public void Delete(string leaderboardID, string profileID, Action callback, Action<Exception> errorCallback = null)
		{
			string uri = profileUri(leaderboardID, profileID, errorCallback);
			// The session is checked only after both ids, so bad ids are reported ahead of a
			// missing session.
			if (uri == null || !checkSession(errorCallback)) return;
			PerformRequest(uri, HTTPMethods.Delete, CallbackTools.Convert(callback), errorCallback);
		}

		/// <summary>
		/// limit, offset and the profile fields go as query parameters when given.
		/// </summary>
		private void getPage<TScore>(string uri, Action<TScore[]> callback, Action<Exception> errorCallback, uint? limit, uint? offset, IEnumerable<string> additionalProfileFields) where TScore : class
		{
			if (uri == null) return;
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			Dictionary<string, object> query = new Dictionary<string, object>();
			// Only the given values become parameters. For example, limit 10 with offset 20 asks
			// for ranks 21 to 30, since offset 0 is rank 1.
			if (limit.HasValue) query["limit"] = limit.Value;
			if (offset.HasValue) query["offset"] = offset.Value;
			// Field names are joined with commas, so {"level", "avatar"} gives "level,avatar". An
			// empty sequence still adds the parameter, with an empty value.
			if (additionalProfileFields != null) query["profile_fields"] = string.Join(",", additionalProfileFields);
			// With no limit, offset or fields the uri is left without a query string.
			if (query.Count > 0) uri = attachQueryString(query, uri);
			base.Get(uri, delegate(string text)
			{
				callback(EntityFactory<TScore>.CreateArray(text));
			}, errorCallback);
		}

		/// <summary>
		/// scores/{leaderboard id}, or null (reported) without a leaderboard id.
		/// </summary>
		private string leaderboardUri(string leaderboardID, Action<Exception> errorCallback)
		{
			// An empty id counts as missing, just like null.
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(leaderboardID, "leaderboardID", errorCallback)) return null;
			return attachUrlParameter(leaderboardID, BaseServiceUri);
		}

		private string profileUri(string leaderboardID, string profileID, Action<Exception> errorCallback)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return null;
			string uri = leaderboardUri(leaderboardID, errorCallback);
			return uri != null ? attachUrlParameter(profileID, uri) : null;
		}

		private string friendsUri(string leaderboardID, string friendRelationID, Action<Exception> errorCallback)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(friendRelationID, "friendRelationID", errorCallback)) return null;
			string uri = leaderboardUri(leaderboardID, errorCallback);
			// For leaderboard "lb" and relation "r" this builds scores/lb/friends/r. The relation
			// id is checked first, so with both ids missing only it is reported.
			return uri != null ? attachUrlParameter(friendRelationID, attachUrlParameter("friends", uri)) : null;
		}
	}
}
