// Stand-in for the Facebook SDK's FB API (Unity SDK 6 style), as FacebookManager and the popups call it.
// There is no Facebook service here: Init calls back; nobody is logged in; Login answers as a login the user
// cancelled (no error, still logged out); API, AppRequest and Feed answer with an error. Answers arrive on the engine loop
// (EngineLoop.Post), as the SDK's would. It makes no account, token or request; only a test's own call
// (FB.LogInTestUserForTests) may log a user in. The Graph then answers that user's own id and name, and
// that the user has no app requests and no friends; its other calls still answer with an error.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		DELETE,
	}

	public enum OGActionType
	{
		Send,
		AskFor,
	}

	public class FBResult
	{
		public FBResult(string text, string error)
		{
			Text = text;
			Error = error;
		}

		public string Text { get; private set; }

		public string Error { get; private set; }
	}

	public static class FB
	{
		const string NoService = "No Facebook service is available";

		static string accessToken = string.Empty;
		static string userId, userName;

		public static bool IsLoggedIn
		{
			get { return accessToken.Length > 0; }
		}

		public static string AccessToken
		{
			get { return accessToken; }
		}

		/// <summary>
		/// Test-only: logs a test user in with the given token, id and name, as a finished login would.
		/// Nothing in the game calls it.
		/// </summary>
		public static void LogInTestUserForTests(string testAccessToken, string testUserId, string testUserName)
		{
			accessToken = testAccessToken ?? string.Empty;
			userId = testUserId;
			userName = testUserName;
		}

		public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse)
		{
			if (onInitComplete != null)
				EngineLoop.Post(onInitComplete);
		}

		public static void Login(string scope, FacebookDelegate callback)
		{
			Answer(callback, string.Empty, null);
		}

		public static void Logout()
		{
			accessToken = string.Empty;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback)
		{
			if (IsLoggedIn && method == HttpMethod.GET && query.StartsWith("/me?"))
				Answer(callback, JsonSerializer.Serialize(new Dictionary<string, string> { { "id", userId }, { "name", userName } }), null);
			else if (IsLoggedIn && method == HttpMethod.GET && (query.StartsWith("/me/apprequests") || query.StartsWith("/me/friends")))
				Answer(callback, "{\"data\":[]}", null);
			else
				Answer(callback, string.Empty, NoService);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data, string title, FacebookDelegate callback)
		{
			Answer(callback, string.Empty, NoService);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
		{
			Answer(callback, string.Empty, NoService);
		}

		public static void AppRequest(string message, List<object> filters, FacebookDelegate callback)
		{
			Answer(callback, string.Empty, NoService);
		}

		public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
		{
			Answer(callback, string.Empty, NoService);
		}

		static void Answer(FacebookDelegate callback, string text, string error)
		{
			if (callback != null)
				EngineLoop.Post(() => callback(new FBResult(text, error)));
		}
	}
}
