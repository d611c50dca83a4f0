using System;
using System.Collections.Generic;
using Belvinia.Entities;


namespace Belvinia.Services
{
	/// <summary>
	/// Enables ``BuyItem`` or ``BuyPackage`` operations. 
	/// </summary>
	public class TransactionService : BelviniaService, ITransactionsService
	{
		/// <summary>
		/// Created lazily on first read of Instance, without locking, so the first caller from any
		/// thread builds it.
		/// </summary>
		private static ITransactionsService instance;
		private IRelationsService relationsService;
		private IProfilesService profilesService;
		
		/// <summary>
		/// Both dependencies are captured once here, so later resets of those singletons are not
		/// seen by this instance.
		/// </summary>
		public TransactionService()
		{
			relationsService = RelationsService.Instance;
			profilesService = ProfilesService.Instance;
		}
		
		public static ITransactionsService Instance { 
			get {
				if (instance == null) {
					instance = new TransactionService();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Purchase an Item with the specified name, price, quantity and promotion
		/// </summary>
		/// <param name="name">Item Name.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotion">Promotion.</param>
		public void BuyItem(string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null)
		{
			// Both checks on the current profile run before its ID is read, so a missing profile
			// is reported through errorCallback rather than thrown.
			if (!ValidatorTools.ArgumentIsNotNull (profilesService.CurrentProfile, "profile", errorCallback)) {
				return;
			}
			if (!ValidatorTools.ArgumentIsNotNull (profilesService.CurrentProfile.ID, "profile id", errorCallback)) {
				return;
			}

			// Only the label of the promotion is sent; a null promotion leaves promotion_label out
			// of the request.
			string promotionTag = null;
			if (promotion != null) {
				promotionTag = promotion.label;
			}
			BuyItem (profilesService.CurrentProfile.ID, name, price, callback, errorCallback, quantity, promotionTag);
		}
		
		/// <summary>
		/// Purchase an Item for a specified profile id with the specified name, price, quantity and promotion label
		/// </summary>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="name">Item Name.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotionLabel">Promotion label.</param>
		public void BuyItem(string profileId, string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, string promotionLabel = null)
		{
			// The profile id must be exactly 32 hex characters, so a null or dashed id fails here
			// before any request is built.
			if (!ValidatorTools.StringIsValidUUID (profileId, "profile id", errorCallback)) {
				return;
			}
			
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (name, "item label", errorCallback)) {
				return;
			}

			if (!ValidatorTools.ArgumentIsNotNull (price, "price", errorCallback)) {
				return;
			}

			// Zero and negative quantities are rejected; the default of 1 passes.
			if (quantity <= 0) {
				CallbackTools.NotifyError (new InvalidSDKUsageException ("Quantity  must be positive integer"), errorCallback);
				return;
			}
			
			BuyRequest buyRequest = prepareBuyRequest (profileId, price, quantity, promotionLabel);
			// Items are sent under "item" while packages use "package_label"; that key is the only
			// thing that tells the two purchases apart.
			buyRequest.properties ["item"] = name;
			// The purchase is posted as a relation of type Transaction.Buy whose element is the
			// profile, and the raw response is turned into a BuyTransaction.
			relationsService.Create (buyRequest, convertToStringCallback<BuyTransaction> (callback), errorCallback);
		}
		
		/// <summary>
		/// Purchases the item.
		/// </summary>
		/// <typeparam name="TItem">The 1st type parameter.</typeparam>
		/// <param name="item">Item.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotion">Promotion.</param>
		public void BuyItem<TItem>(TItem item, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null) where TItem: Item
		{
			// The item is checked here because its label is read on the next line; the label
			// itself is validated by the string overload.
			if (!ValidatorTools.ArgumentIsNotNull (item, "item", errorCallback)) {
				return;
			}

			// This overload always buys for the current profile.
			BuyItem (item.label, price, callback, errorCallback, quantity, promotion);
		}

		/// <summary>
		/// Same as the overload above, but for an explicit profile id, which is then checked as a
		/// UUID.
		/// </summary>
		public void BuyItem<TItem>(string profileId, TItem item, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null) where TItem: Item
		{
			if (!ValidatorTools.ArgumentIsNotNull (item, "item", errorCallback)) {
				return;
			}

			string promotionTag = null;
			if (promotion != null) {
				promotionTag = promotion.label;
			}
			BuyItem (profileId, item.label, price, callback, errorCallback, quantity, promotionTag);
		}
		
		/// <summary>
		/// Purchase a Package with the specified name, price, quantity and promotion
		/// </summary>
		/// <param name="name">Package Name.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotion">Promotion.</param>
		public void BuyPackage(string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull (profilesService.CurrentProfile, "profile", errorCallback)) {
				return;
			}
			if (!ValidatorTools.ArgumentIsNotNull (profilesService.CurrentProfile.ID, "profile id", errorCallback)) {
				return;
			}

			string promotionTag = null;
			if (promotion != null) {
				promotionTag = promotion.label;
			}
			BuyPackage (profilesService.CurrentProfile.ID, name, price, callback, errorCallback, quantity, promotionTag);
		}
		
		/// <summary>
		/// Purchase a Package for a specified profile id with the specified name, price, quantity and promotion label
		/// </summary>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="name">Package Name.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotionLabel">Promotion label.</param>
		public void BuyPackage(string profileId, string name, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, string promotionLabel = null)
		{
			if (!ValidatorTools.StringIsValidUUID (profileId, "profile id", errorCallback)) {
				return;
			}
			
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (name, "package label", errorCallback)) {
				return;
			}

			if (!ValidatorTools.ArgumentIsNotNull (price, "price", errorCallback)) {
				return;
			}

			// Same positive-quantity rule as BuyItem, with the same message.
			if (quantity <= 0) {
				CallbackTools.NotifyError (new InvalidSDKUsageException("Quantity  must be positive integer"), errorCallback);
				return;
			}
			
			BuyRequest buyRequest = prepareBuyRequest (profileId, price, quantity, promotionLabel);
			buyRequest.properties ["package_label"] = name;
			relationsService.Create (buyRequest, convertToStringCallback<BuyTransaction> (callback), errorCallback);
		}
		
		/// <summary>
		/// Purchases the package.
		/// </summary>
		/// <typeparam name="TPackage">The 1st type parameter.</typeparam>
		/// <param name="package">Package.</param>
		/// <param name="price">Price.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotion">Promotion.</param>
		public void BuyPackage<TPackage>(TPackage package, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null) where TPackage: ItemPackage
		{
			if (!ValidatorTools.ArgumentIsNotNull (package, "package", errorCallback)) {
				return;
			}

			BuyPackage (package.label, price, callback, errorCallback, quantity, promotion);
		}

		public void BuyPackage<TPackage>(string profileId, TPackage package, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null, int quantity = 1, PromotionPackage promotion = null) where TPackage: ItemPackage
		{
			if (!ValidatorTools.ArgumentIsNotNull (package, "package", errorCallback)) {
				return;
			}

			string promotionTag = null;
			if (promotion != null) {
				promotionTag = promotion.label;
			}
			BuyPackage (profileId, package.label, price, callback, errorCallback, quantity, promotionTag);
		}
		
		/// <summary>
		/// Prepares the buy request.
		/// </summary>
		/// <returns>The buy request.</returns>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="price">Price.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="promotionLabel">Promotion label.</param>
		private BuyRequest prepareBuyRequest(string profileId, Price price, int quantity, string promotionLabel)
		{	
			// Builds the fields shared by item and package purchases; the caller adds the item or
			// package key afterwards.
			BuyRequest buyRequest = new BuyRequest();
			buyRequest.element_id = profileId;
			buyRequest.properties = new Dictionary<string, object>();
			buyRequest.properties ["price"] = price;
			buyRequest.properties ["quantity"] = quantity;
			// The key is added only when a label exists, so the body never carries a null
			// promotion_label.
			if (promotionLabel != null) {
				buyRequest.properties ["promotion_label"] = promotionLabel;
			}
			return buyRequest;
		}
		
		#region BuyRequest
		
		/// <summary>
		/// Relation sent for a purchase; its type string goes into the body as relation_type beside
		/// the properties map.
		/// </summary>
		private class BuyRequest : RelationElement
		{	
			public Dictionary<string, object> properties { get; set; }

			public BuyRequest() : base() { }

			public override string TypeInFilter { get { return "Transaction.Buy"; } }
			#region implemented abstract members of Entity
			public override Dictionary<string, object> ToDictionary (bool skipNulls)
			{
				var result = base.ToDictionary (skipNulls);
				AddValueToDictionary ("relation_type", TypeInFilter, skipNulls, ref result);
				AddValueToDictionary ("properties", properties, skipNulls, ref result);
				return result;
			}
			#endregion
		}
		#endregion
	}
}
