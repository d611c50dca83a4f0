using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Sessions: the current session authorizes every request.
	/// </summary>
	public interface ISessionsService
	{
		Session CurrentSession { get; set; }
		void Login(LoginData loginData, Action<Session> callback, Action<Exception> errorCallback = null);
		void Logout(Action callback = null, Action<Exception> errorCallback = null);
	}
}
