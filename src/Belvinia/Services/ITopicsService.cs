using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Push messaging topics the current profile subscribes to.
	/// </summary>
	public interface ITopicsService
	{
		ISessionsService SessionsService { get; set; }
		void Subscribe(string topicId, PushSettings pushProperties = null, Action callback = null, Action<Exception> errorCallback = null);
		void Unsubscribe(string topicId, Action callback = null, Action<Exception> errorCallback = null);
	}
}
