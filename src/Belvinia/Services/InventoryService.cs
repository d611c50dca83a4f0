/*
 * Sends inventory reads and edits for player profiles to the backend over HTTP and passes the
 * results to caller callbacks. Each "My" method checks the current profile in ProfilesService and
 * hands its ID to the matching method that takes a profile ID. Add and remove requests both go
 * through the two private modifyInventory overloads, one for a single item label and one for a
 * collection; they differ only in HTTP method, POST to add and DELETE to remove. Every request
 * path is built by createProfileInventoryURI. A null or empty application ID falls back to
 * Settings.ApplicationID. Creating an empty inventory goes through RelationsService instead of
 * this path.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Entities;
using ItemsCollection = Belvinia.Entities.Inventory.ItemsCollection;
using Belvinia.Request;


namespace Belvinia.Services
{
    public class InventoryService : BelviniaService, IInventoryService
    {
        /// <summary>
        /// Takes each dependency from that service's singleton when the object is built; the
        /// properties are settable, so the instances can be replaced afterwards.
        /// </summary>
        public InventoryService()
        {
            this.ProfilesService = Belvinia.Services.ProfilesService.Instance;
            this.RelationsService = Belvinia.Services.RelationsService.Instance;
            // SessionsService is not declared in this class, so this sets the property inherited
            // from BelviniaService.
            this.SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        /// <summary>
        /// Built on the first read of Instance. After ResetInstance, the next read builds a new
        /// object, which picks up the other services' current Instance values again.
        /// </summary>
        private static IInventoryService _instance;
        public static IInventoryService Instance
        {
            get
            {
                if (_instance == null) _instance = new InventoryService();
                return _instance;

            }
        }
        public static void ResetInstance()
        {
            _instance = null;
        }

        public IProfilesService ProfilesService { get; set; }
        public IRelationsService RelationsService { get; set; }

        /// <summary>
        /// Every inventory path starts with this segment, so inventories are addressed under
        /// profiles.
        /// </summary>
        protected override string BaseServiceUri
        {
            get { return "profiles"; }
        }

        /// <summary>
        /// If there is no current profile, the helper reports it through errorCallback and nothing
        /// is requested. Otherwise the application ID is left null, so the default applies.
        /// </summary>
        public void GetMyInventory(Action<ItemsCollection> callbackWithItems = null, Action<Exception> errorCallback = null, string inventoryName = null)
        {
            AbstractProfile profile = ProfilesService.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
            if (profile != null)
            {
                GetProfileInventory(ProfilesService.CurrentProfile.ID, callbackWithItems, errorCallback, inventoryName: inventoryName);
            }
        }

        /// <summary>
        /// inventoryName goes into the query string here. The edit methods put it in the request
        /// body instead.
        /// </summary>
        public void GetProfileInventory(string profileID, Action<ItemsCollection> callbackWithItems = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null)
        {
            if (string.IsNullOrEmpty(applicationID)) applicationID = Settings.ApplicationID;
            string url = createProfileInventoryURI(profileID, applicationID, inventoryName);
            // The response is parsed inside the completion delegate. errorCallback is handed on to
            // PerformRequest and is not called by the catch below.
            this.PerformRequest(url, BestHTTP.HTTPMethods.Get, delegate(IRequest request, IResponse response)
            {
                try
                {
                    ItemsCollection items = deserializeInventory(response);
                    if (callbackWithItems != null) callbackWithItems(items);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(">> Exception = " + e + " + response = " + response.BodyAsText);
                    if (callbackWithItems != null) callbackWithItems(null);
                }

            }, errorCallback);
        }


        /// <summary>
        /// Passes null as the application ID so the default applies. idempotency only takes part in
        /// the request alongside useIdempotency, which PerformRequest receives.
        /// </summary>
        public void AddItemToMyInventory(string itemLabel, uint quantity = 1, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.ArgumentIsNotNull(ProfilesService.CurrentProfile, "current profile", errorCallback)) return;
            this.AddItemToInventory(ProfilesService.CurrentProfile.id, itemLabel, quantity, callback, errorCallback, null, inventoryName, idempotency, useIdempotency);
        }
        /// <summary>
        /// Adding a single item is a POST to the inventory path.
        /// </summary>
        public void AddItemToInventory(string profileID, string itemLabel, uint quantity = 1, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            modifyInventory(HTTPMethods.Post, profileID, itemLabel, quantity, callback, errorCallback, applicationID, inventoryName, idempotency, useIdempotency);
        }
        public void AddItemsToMyInventory(ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.ArgumentIsNotNull(ProfilesService.CurrentProfile, "current profile", errorCallback)) return;
            AddItemsToInventory(ProfilesService.CurrentProfile.ID, items, callback, errorCallback, null, inventoryName, idempotency, useIdempotency);
        }
        /// <summary>
        /// Adding a collection is a POST whose body carries the whole collection under "items".
        /// </summary>
        public void AddItemsToInventory(string profileID, ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            modifyInventory(HTTPMethods.Post, profileID, items, callback, errorCallback, applicationID, inventoryName, idempotency, useIdempotency);
        }

        public void RemoveItemFromMyInventory(string itemLabel, uint quantity = 1, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.ArgumentIsNotNull(ProfilesService.CurrentProfile, "current profile", errorCallback)) return;
            RemoveItemFromInventory(ProfilesService.CurrentProfile.id, itemLabel, quantity, callback, errorCallback, null, inventoryName, idempotency, useIdempotency);
        }
        /// <summary>
        /// Removing an item uses the same path and body as adding it; only the HTTP method changes,
        /// to DELETE.
        /// </summary>
        public void RemoveItemFromInventory(string profileID, string itemLabel, uint quantity = 1, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            modifyInventory(HTTPMethods.Delete, profileID, itemLabel, quantity, callback, errorCallback, applicationID, inventoryName, idempotency, useIdempotency);
        }
        public void RemoveItemsFromMyInventory(ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.ArgumentIsNotNull(ProfilesService.CurrentProfile, "current profile", errorCallback)) return;
            RemoveItemsFromInventory(ProfilesService.CurrentProfile.ID, items, callback, errorCallback, null, inventoryName, idempotency, useIdempotency);
        }
        /// <summary>
        /// Removing a collection is a DELETE with the same collection body as AddItemsToInventory.
        /// </summary>
        public void RemoveItemsFromInventory(string profileID, ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            modifyInventory(HTTPMethods.Delete, profileID, items, callback, errorCallback, applicationID, inventoryName, idempotency, useIdempotency);
        }

        /// <summary>
        /// Does not call the inventory path. It builds an empty Inventory entity linked to the
        /// profile through element_id and creates it as a relation, so callback receives the
        /// created Inventory.
        /// </summary>
        public void CreateEmptyInventory(string profileID, Action<Inventory> callback = null, Action<Exception> errorCallback = null)
        {
            Inventory inventory = Inventory.CreateEmpty();
            inventory.element_id = profileID;
            this.RelationsService.Create(inventory, callback, errorCallback);
        }

        /// <summary>
        /// Each check reports through errorCallback and returns before any request. A collection
        /// with zero items gets an InvalidArgumentException. The path is built without
        /// inventoryName because the name goes into the body.
        /// </summary>
        private void modifyInventory(HTTPMethods method, string profileID, ItemsCollection items, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
            if (items.Count == 0)
            {
                InvalidArgumentException e = new InvalidArgumentException("Inventory modification dictionary can't be empty");
                CallbackTools.NotifyError(e, errorCallback);
                return;
            }
            if (string.IsNullOrEmpty(applicationID)) applicationID = Settings.ApplicationID;
            string url = createProfileInventoryURI(profileID, applicationID);
            string body = createInventoryModificationRequestBody(items, inventoryName);

            this.PerformRequest(url, method, delegate(IRequest request, IResponse response)
            {
                // _processEditResponse decides whether the response counts as success. Only then
                // does the callback get NotifySuccess; failures go to errorCallback.
                _processEditResponse(request, response,
                delegate
                {
                    CallbackTools.NotifySuccess(callback);
                }, errorCallback);
            }, errorCallback, body: body, idempotency: idempotency, useIdempotency: useIdempotency);
        }
        /// <summary>
        /// Same flow as the collection overload, except that it also rejects a null or empty
        /// itemLabel. quantity is a uint, so a negative count cannot be passed in.
        /// </summary>
        private void modifyInventory(HTTPMethods method, string profileID, string itemLabel, uint quantity = 1, Action<bool> callback = null, Action<Exception> errorCallback = null, string applicationID = null, string inventoryName = null, int idempotency = 0, bool useIdempotency = false)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(itemLabel, "itemLabel", errorCallback)) return;
            if (string.IsNullOrEmpty(applicationID)) applicationID = Settings.ApplicationID;
            string url = createProfileInventoryURI(profileID, applicationID);
            string body = createInventoryModificationRequestBody(itemLabel, quantity, inventoryName);

            this.PerformRequest(url, method, delegate(IRequest request, IResponse response)
            {
                _processEditResponse(request, response,
                delegate
                {
                    CallbackTools.NotifySuccess(callback);
                }, errorCallback);
            }, errorCallback, body: body, idempotency: idempotency, useIdempotency: useIdempotency);
        }
        /// <summary>
        /// Appends segments in call order, so the path reads base, application ID, profile ID, then
        /// the literal "inventory"; for application a1 and profile p1 the segments are profiles,
        /// a1, p1, inventory.
        /// </summary>
        private string createProfileInventoryURI(string profileID, string applicationID, string inventoryName = null)
        {
            string uri = this.BaseServiceUri;
            uri = attachUrlParameter(applicationID, uri);
            uri = attachUrlParameter(profileID, uri);
            uri = attachUrlParameter("inventory", uri);
            // Only a null name skips the query string; an empty string still adds inventory_name.
            if (inventoryName != null)
            {
                Dictionary<string, object> queryParams = new Dictionary<string, object>();
                queryParams["inventory_name"] = inventoryName;
                uri = attachQueryString(queryParams, uri);
            }
            return uri;
        }
        /// <summary>
        /// For label "sword", quantity 3 and no name, the JSON object holds item_label "sword" and
        /// quantity 3, with no inventory_name key.
        /// </summary>
        private string createInventoryModificationRequestBody(string itemLabel, uint quantity, string inventoryName = null)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["item_label"] = itemLabel;
            body["quantity"] = quantity;
            if (inventoryName != null) body["inventory_name"] = inventoryName;
            return JSONConverter.ToJSON(body);
        }
        private string createInventoryModificationRequestBody(ItemsCollection items, string inventoryName = null)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            // JSONConverter serializes the collection as it is under the "items" key.
            body["items"] = items;
            if (inventoryName != null) body["inventory_name"] = inventoryName;
            return JSONConverter.ToJSON(body);
        }

        /// <summary>
        /// The response body is parsed as a whole Inventory entity, and only its Items are returned
        /// to the caller.
        /// </summary>
        private ItemsCollection deserializeInventory(IResponse response)
        {
            Inventory result = EntityFactory<Inventory>.Create(response.BodyAsText);
            return result.Items;
        }
    }
}
