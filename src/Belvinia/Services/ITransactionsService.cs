/*
 * Declares purchases of items or packages at a given price, each delivering a BuyTransaction
 * through a callback.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Purchases with in-game currency.
	/// </summary>
	public interface ITransactionsService
	{
		void BuyItem(string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null);
		void BuyPackage(string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null);
		/// <summary>
		/// The generic overload takes the package object itself instead of its name, restricted to
		/// ItemPackage types.
		/// </summary>
		void BuyPackage<TPackage>(TPackage package, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null) where TPackage : ItemPackage;
	}
}
