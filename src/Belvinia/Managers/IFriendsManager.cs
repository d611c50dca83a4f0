/*
 * Contract for the current profile's friends: listing, adding, removing and replacing them, each
 * answering through a callback with errors sent to an optional error callback.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia.Managers
{
	/// <summary>
	/// The current profile's friends.
	/// </summary>
	public interface IFriendsManager
	{
		void Get(Action<Friend[]> callback, Action<Exception> errorCallback = null);
		void Add(string profileID, Action<Friend> callback, Action<Exception> errorCallback = null);
		void Remove(string profileID, Action callback, Action<Exception> errorCallback = null);
		void Synchronize(IEnumerable<string> profileIDs, Action callback, Action<Exception> errorCallback = null);
	}
}
