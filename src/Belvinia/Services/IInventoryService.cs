/*
 * Declares asynchronous reads and changes of inventories, each result delivered through optional
 * callbacks, with an optional inventory name to pick one.
 */
using System;
using Belvinia.Entities;
using ItemsCollection = Belvinia.Entities.Inventory.ItemsCollection;

namespace Belvinia.Services
{
	/// <summary>
	/// The current profile's inventory.
	/// </summary>
	public interface IInventoryService
	{
		void GetMyInventory(Action<ItemsCollection> callbackWithItems = null, Action<Exception> errorCallback = null, string inventoryName = null);
		/// <summary>
		/// Unlike the other members, this one takes an explicit profile id instead of working on
		/// the current profile.
		/// </summary>
		void CreateEmptyInventory(string profileID, Action<Inventory> callback = null, Action<Exception> errorCallback = null);
		/// <summary>
		/// Adding and removing both take an idempotency value paired with a useIdempotency flag
		/// that defaults to false, and report a bool.
		/// </summary>
		void AddItemsToMyInventory(ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false);
		void RemoveItemsFromMyInventory(ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false);
	}
}
