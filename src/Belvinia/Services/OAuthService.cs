using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// Sign-in providers under "oauth": the providers linked to the session's account, and login with a
	/// provider's user id and access token.
	/// </summary>
	public class OAuthService : BelviniaService, IOAuthService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IOAuthService _instance;

		public static IOAuthService Instance
		{
			get
			{
				if (_instance == null) _instance = new OAuthService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "oauth"; }
		}

		/// <summary>
		/// Links the provider's user to the session's account. A user already linked to another account
		/// is an InvalidOperationException.
		/// </summary>
		public void EnableAuthorization(string provider, string userId, string accessToken, Action<OAuthAccount> callback, Action<Exception> errorCallback = null)
		{
			if (!checkSession(errorCallback)) return;
			PerformRequest(providersUri(), HTTPMethods.Post, delegate(IRequest request, IResponse response)
			{
				if (callback != null) callback(EntityFactory<OAuthAccount>.Create(response.BodyAsText));
			}, errorCallback, null, credentials(provider, userId, accessToken));
		}

		public void DisableAuthorization(string provider, Action callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(provider, "provider", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			PerformRequest(attachUrlParameter(provider, providersUri()), HTTPMethods.Delete, CallbackTools.Convert(callback), errorCallback);
		}

		/// <summary>
		/// The providers linked to the session's account, with lower-case names.
		/// </summary>
		public void GetMyEnabledProviders(Action<OAuthAccount[]> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			base.Get(providersUri(), delegate(string text)
			{
				callback(EntityFactory<OAuthAccount>.CreateArray(text));
			}, errorCallback);
		}

		/// <summary>
		/// Logs in as the account the provider's user is linked to; no session is needed. An unlinked
		/// user is an IllegalAccessException. With setAsCurrent the new session becomes the current one;
		/// otherwise the caller sets it.
		/// </summary>
		public void LogIn(string provider, string userId, string accessToken, bool setAsCurrent, Action<Session> callback, Action<Exception> errorCallback = null)
		{
			PerformRequest(attachUrlParameter("sessions", BaseServiceUri), HTTPMethods.Post, delegate(IRequest request, IResponse response)
			{
				Session session = EntityFactory<Session>.Create(response.BodyAsText);
				if (session == null)
				{
					CallbackTools.NotifyError(new InvalidOperationException("Unexpected response"), errorCallback);
					return;
				}
				if (setAsCurrent) SessionsService.CurrentSession = session;
				if (callback != null) callback(session);
			}, errorCallback, null, credentials(provider, userId, accessToken));
		}

		private string providersUri()
		{
			return attachUrlParameter("providers", BaseServiceUri);
		}

		private static string credentials(string provider, string userId, string accessToken)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["provider_name"] = provider;
			body["user_id"] = userId;
			body["access_token"] = accessToken;
			return JSONConverter.ToJSON(body);
		}
	}
}
