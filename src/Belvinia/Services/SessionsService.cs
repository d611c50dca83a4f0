using System;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// Sessions under "sessions". The current session's token goes with every request of every service.
	/// </summary>
	public class SessionsService : BelviniaService, ISessionsService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance (which also forgets the current session).
		/// </summary>
		private static ISessionsService _instance;

		public static ISessionsService Instance
		{
			get
			{
				if (_instance == null) _instance = new SessionsService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "sessions"; }
		}

		/// <summary>
		/// Set by Login, or by whoever got a session another way (OAuth login).
		/// </summary>
		public Session CurrentSession { get; set; }

		/// <summary>
		/// Logs in with email and password and makes the new session the current one. Wrong credentials
		/// are an IllegalAccessException.
		/// </summary>
		public void Login(LoginData loginData, Action<Session> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(loginData, "login data", errorCallback)) return;
			base.Create(loginData, delegate(string text)
			{
				Session session = EntityFactory<Session>.Create(text);
				if (session == null)
				{
					CallbackTools.NotifyError(new InvalidOperationException("Unexpected response"), errorCallback);
					return;
				}
				CurrentSession = session;
				if (callback != null) callback(session);
			}, errorCallback);
		}

		/// <summary>
		/// Forgets the current session at once, then asks the server to end it (with its token, since it
		/// is no longer current).
		/// </summary>
		public void Logout(Action callback = null, Action<Exception> errorCallback = null)
		{
			Session session = CurrentSession;
			CurrentSession = null;
			if (session == null || string.IsNullOrEmpty(session.id) || session.token == null)
			{
				CallbackTools.Call(callback);
				return;
			}
			HeaderCollection headers = new HeaderCollection();
			headers["X-Session-Token"] = session.token;
			PerformRequest(attachUrlParameter(session.id, BaseServiceUri), HTTPMethods.Delete, CallbackTools.Convert(callback), errorCallback, headers);
		}
	}
}
