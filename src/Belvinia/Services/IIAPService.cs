using System;

namespace Belvinia.Services
{
	/// <summary>
	/// App store purchases: started for a package, then bought or validated with the store's receipt.
	/// </summary>
	public interface IIAPService
	{
		void Start(string packageID, Action<IAPTransaction> callback, Action<Exception> errorCallback = null);
		void Buy(string relationID, string receipt, string signature, string price, Action<IAPTransaction> callback, Action<Exception> errorCallback = null);
		void Validate(string receipt, string signature, Action callback, string relationID, Action<Exception> errorCallback = null);
	}
}
