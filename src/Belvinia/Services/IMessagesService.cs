/*
 * Declares asynchronous listing, sending and updating of messages, each reporting through
 * callbacks.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Messages between profiles.
	/// </summary>
	public interface IMessagesService
	{
		void Get(Criteria criteria, Action<Message[]> callback, Action<Exception> errorCallback = null, bool includeBroadcast = true);
		void Create(string destination, string body, Action<Message> callback, Action<Exception> errorCallback = null);
		/// <summary>
		/// Update takes a generic entity and an optional uri, with the error callback ahead of the
		/// success callback.
		/// </summary>
		void Update(string id, Entity entity, Action<Exception> errorCallback = null, string uri = null, Action callback = null);
	}
}
