/*
 * Keeps the current profile's friends list on the server. Each public method checks its arguments,
 * builds the friends URI from the current profile through myFriendsUri, then sends through the
 * base service's request helpers. Get relies on base.Get to require a session, while Add, Remove
 * and Synchronize call checkSession themselves. A failed check reports to errorCallback and
 * returns without sending anything.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Services;

namespace Belvinia.Managers
{
	/// <summary>
	/// The current profile's friends under "profiles/{application id}/{profile id}/friends"; each Friend's
	/// element_id is a friend's profile id.
	/// </summary>
	public class FriendsManager : BelviniaService, IFriendsManager
	{
		/// <summary>
		/// Lazy singleton.
		/// </summary>
		private static IFriendsManager _instance;

		public FriendsManager()
		{
			// Assigning another IProfilesService later changes whose current profile the friend
			// URIs are built from.
			ProfilesService = Belvinia.Services.ProfilesService.Instance;
		}

		public static IFriendsManager Instance
		{
			get
			{
				if (_instance == null) _instance = new FriendsManager();
				return _instance;
			}
		}

		public IProfilesService ProfilesService { get; set; }

		protected override string BaseServiceUri
		{
			get { return "profiles"; }
		}

		public void Get(Action<Friend[]> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			// A null URI was already reported by myFriendsUri, so returning is enough.
			string uri = myFriendsUri(errorCallback);
			if (uri == null) return;
			base.Get(uri, delegate(string text)
			{
				callback(EntityFactory<Friend>.CreateArray(text));
			}, errorCallback);
		}

		/// <summary>
		/// Adds the profile to the friends; adding a friend twice keeps one.
		/// </summary>
		public void Add(string profileID, Action<Friend> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
			string uri = myFriendsUri(errorCallback);
			// The profile is checked before the session, so when both are missing the profile
			// error is the one reported.
			if (uri == null || !checkSession(errorCallback)) return;
			Friend friend = new Friend();
			friend.element_id = profileID;
			// A null callback becomes a null text callback, so the POST is still sent; otherwise
			// the callback gets the Friend parsed from the answer, or null when it does not parse.
			Create(friend, convertToStringCallback(callback), errorCallback, true, uri);
		}

		public void Remove(string profileID, Action callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
			string uri = myFriendsUri(errorCallback);
			if (uri == null || !checkSession(errorCallback)) return;
			// Sends DELETE to .../friends/{profileID}, with profileID escaped as a path segment.
			PerformRequest(attachUrlParameter(profileID, uri), HTTPMethods.Delete, CallbackTools.Convert(callback), errorCallback);
		}

		/// <summary>
		/// Makes the friends exactly the given profiles.
		/// </summary>
		public void Synchronize(IEnumerable<string> profileIDs, Action callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(profileIDs, "profileIDs", errorCallback)) return;
			string uri = myFriendsUri(errorCallback);
			if (uri == null || !checkSession(errorCallback)) return;
			Dictionary<string, object> body = new Dictionary<string, object>();
			// Serialized as {"elements": [...]}; an empty sequence is sent as an empty array.
			body["elements"] = profileIDs;
			PerformRequest(uri, HTTPMethods.Put, CallbackTools.Convert(callback), errorCallback, null, JSONConverter.ToJSON(body));
		}

		/// <summary>
		/// profiles/{application id}/{current profile id}/friends, or null (reported) without a current
		/// profile.
		/// </summary>
		private string myFriendsUri(Action<Exception> errorCallback)
		{
			AbstractProfile profile = ProfilesService.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
			if (profile == null || !ValidatorTools.StringArgumentIsNotNullOrEmpty(profile.ID, "profile id", errorCallback)) return null;
			// For application "app" and profile "p1" this builds "profiles/app/p1/friends".
			string uri = attachUrlParameter(Settings.ApplicationID, BaseServiceUri);
			return attachUrlParameter("friends", attachUrlParameter(profile.ID, uri));
		}
	}
}
