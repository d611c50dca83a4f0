using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Sign-in providers (e.g. Facebook) linked to the account, and login through them.
	/// </summary>
	public interface IOAuthService
	{
		void EnableAuthorization(string provider, string userId, string accessToken, Action<OAuthAccount> callback, Action<Exception> errorCallback = null);
		void DisableAuthorization(string provider, Action callback, Action<Exception> errorCallback = null);
		void GetMyEnabledProviders(Action<OAuthAccount[]> callback, Action<Exception> errorCallback = null);
		void LogIn(string provider, string userId, string accessToken, bool setAsCurrent, Action<Session> callback, Action<Exception> errorCallback = null);
	}
}
