using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// App store purchases under "iap/{application id}/transactions": a transaction is started for a
	/// package, then bought (a consumable, credited at once) or validated (an offer) with the store's
	/// receipt and signature; the server credits the package's content to the current profile's inventory.
	/// </summary>
	public class IAPService : BelviniaService, IIAPService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IIAPService _instance;

		public IAPService()
		{
			ProfilesService = Belvinia.Services.ProfilesService.Instance;
		}

		public static IIAPService Instance
		{
			get
			{
				if (_instance == null) _instance = new IAPService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		public IProfilesService ProfilesService { get; set; }

		protected override string BaseServiceUri
		{
			get { return "iap"; }
		}

		/// <summary>
		/// Starts a purchase of the package for the current profile; the transaction's relation_id
		/// identifies it afterwards.
		/// </summary>
		public void Start(string packageID, Action<IAPTransaction> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(packageID, "package id", errorCallback)) return;
			AbstractProfile profile = ProfilesService.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
			if (profile == null || !checkSession(errorCallback)) return;
			IAPTransaction transaction = new IAPTransaction();
			transaction.profile_id = profile.ID;
			transaction.package_id = packageID;
			base.Create(transaction, convertToStringCallback(callback), errorCallback, true, transactionsUri());
		}

		/// <summary>
		/// Completes the transaction with the store's receipt; price is the store's price text.
		/// </summary>
		public void Buy(string relationID, string receipt, string signature, string price, Action<IAPTransaction> callback, Action<Exception> errorCallback = null)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["receipt"] = receipt;
			body["signature"] = signature;
			body["price"] = price;
			send(relationID, "buy", body, delegate(IRequest request, IResponse response)
			{
				if (callback != null) callback(EntityFactory<IAPTransaction>.Create(response.BodyAsText));
			}, errorCallback);
		}

		/// <summary>
		/// Has the server check the store's receipt for the transaction.
		/// </summary>
		public void Validate(string receipt, string signature, Action callback, string relationID, Action<Exception> errorCallback = null)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["receipt"] = receipt;
			body["signature"] = signature;
			send(relationID, "validate", body, CallbackTools.Convert(callback), errorCallback);
		}

		private void send(string relationID, string step, Dictionary<string, object> body, Action<IRequest, IResponse> callback, Action<Exception> errorCallback)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(relationID, "relation id", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			string uri = attachUrlParameter(step, attachUrlParameter(relationID, transactionsUri()));
			PerformRequest(uri, HTTPMethods.Put, callback, errorCallback, null, JSONConverter.ToJSON(body));
		}

		private string transactionsUri()
		{
			return attachUrlParameter("transactions", attachUrlParameter(Settings.ApplicationID, BaseServiceUri));
		}
	}
}
