using System;
using BestHTTP;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Accounts under "accounts": registration, and deletion of the current session's account.
	/// </summary>
	public class AccountsService : BelviniaService, IAccountsService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IAccountsService _instance;

		public static IAccountsService Instance
		{
			get
			{
				if (_instance == null) _instance = new AccountsService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "accounts"; }
		}

		/// <summary>
		/// Registers the account; no session is needed. The callback gets the account as the server
		/// stored it, without its password. An address already registered is an InvalidOperationException.
		/// </summary>
		public void Create(Account account, Action<Account> callback, Action<Exception> errorCallback = null, bool skipNulls = true)
		{
			if (!ValidatorTools.ArgumentIsNotNull(account, "account", errorCallback)) return;
			base.Create(account, convertToStringCallback(callback), errorCallback, skipNulls);
		}

		/// <summary>
		/// Deletes the account of the current session, which the server then ends.
		/// </summary>
		public void Delete(Action callback, Action<Exception> errorCallback = null)
		{
			if (!checkSession(errorCallback)) return;
			string accountID = SessionsService.CurrentSession.account_id;
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(accountID, "session's account id", errorCallback)) return;
			PerformRequest(attachUrlParameter(accountID, BaseServiceUri), HTTPMethods.Delete, CallbackTools.Convert(callback), errorCallback);
		}
	}
}
