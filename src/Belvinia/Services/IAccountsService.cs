using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Accounts: creation (the login of a player) and deletion of the current session's account.
	/// </summary>
	public interface IAccountsService
	{
		void Create(Account account, Action<Account> callback, Action<Exception> errorCallback = null, bool skipNulls = true);
		void Delete(Action callback, Action<Exception> errorCallback = null);
	}
}
