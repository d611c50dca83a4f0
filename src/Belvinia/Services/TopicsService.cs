using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// As a developer you can use this service to manage your Topics.
	/// </summary>
	public class TopicsService : BelviniaService, ICommunicationModule, ITopicsService
	{
		/// <summary>
		/// Lazy singleton; ResetInstance clears it so the next read builds a fresh one with current
		/// dependencies.
		/// </summary>
		private static ITopicsService _instance;

		public TopicsService () : base()
		{
			// Dependencies are read from the other singletons at construction and can be replaced
			// through the properties afterwards.
			ProfilesService = Belvinia.Services.ProfilesService.Instance;
			SessionsService = Belvinia.Services.SessionsService.Instance;
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static ITopicsService Instance {
			get {
				if (_instance == null) {
					_instance = new TopicsService ();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Reset the instance.
		/// </summary>
		public static void ResetInstance()
		{
			_instance = null;
		}

		/// <summary>
		/// Gets or sets the profiles service.
		/// </summary>
		/// <value>The profiles service.</value>
		public IProfilesService ProfilesService { get; set; }

		/// <summary>
		/// The base service URI.
		/// </summary>
		protected override string BaseServiceUri { 
			get { return "topics"; }
		}

		/// <summary>
		/// Gets x topics using the criteria
		/// </summary>
		/// <param name="criteria">Criteria to get the topics.</param>
		/// <param name="callback">Callback to obtain topics if successful.</param>
		/// <param name="errorCallback">Callback used to report errors.</param>
		public void Get(Criteria criteria, Action<Belvinia.Entities.Topic[]> callback = null, Action<System.Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull (criteria, "criteria", errorCallback)) {
				return;
			}

			// The session check runs before its application_id is read, so a missing session is
			// reported rather than thrown.
			if (!checkSession (errorCallback)) {
				return;
			}

			string appID = SessionsService.CurrentSession.application_id;
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (appID, "session's application id", errorCallback)) {
				return;
			}

			// The filter is added to the caller's criteria object, so reusing it adds the
			// application filter again.
			criteria.Filters.AddSimpleValueFilter ("application_id", appID);
			Get (criteria, text => {
				// callback is invoked without a null check, so this overload needs a non-null
				// callback despite its null default.
				callback(EntityFactory<Topic>.CreateArray(text));
			}, errorCallback);
		}
		
		/// <summary>
		/// Subscribe to Topic Messaging
		/// </summary>
		/// <param name="topicId">The ID of the target topic.</param>
		/// <param name="pushProperties">Device specific subscription options.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public void Subscribe(string topicId, PushSettings pushProperties = null, System.Action callback = null, System.Action<Exception> errorCallback = null)
		{
			// Session, application id, topic id and current profile are all validated, so the
			// dereferences below do not hit null.
			if (!areParametersValid(topicId, errorCallback)) {
				return;
			}

			// push_properties is only set when given, and ToJSONSkipNulls then leaves it out of
			// the body.
			Subscriber subscriber = new Subscriber ();
			subscriber.profile_id = ProfilesService.CurrentProfile.ID;
			if (pushProperties != null) {
				subscriber.push_properties = pushProperties;
			}

			//build uri
			string uri = createSubscribersEndpointUrl (SessionsService.CurrentSession.application_id, topicId);
			string requestBody = subscriber.ToJSONSkipNulls ();

			PerformRequest (uri, global::BestHTTP.HTTPMethods.Post, CallbackTools.Convert (callback), errorCallback, null, requestBody);
		}

		/// <summary>
		/// Unubscribe from Topic Messaging
		/// </summary>
		/// <param name="topicId">The ID of the target topic.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public void Unsubscribe(string topicId, System.Action callback = null, System.Action<Exception> errorCallback = null)
		{
			if (!areParametersValid(topicId, errorCallback)) {
				return;
			}

			// Unsubscribing sends no body; the profile id becomes the last path segment, giving
			// topics/{app}/{topic}/subscribers/{profile}.
			string uri = createSubscribersEndpointUrl (SessionsService.CurrentSession.application_id, topicId);
			uri = attachUrlParameter (ProfilesService.CurrentProfile.ID, uri);

			PerformRequest (uri, global::BestHTTP.HTTPMethods.Delete, CallbackTools.Convert (callback), errorCallback);
		}
		
		/// <summary>
		/// Subscribes or unsubscribes from a topic.
		/// Used for devices that are already subscribed to the topic and would like to add new devices/OS to the topic
		/// or disable atleast one to be unsubscribed from notifications for this topic.
		/// </summary>
		/// <param name="topicId">The ID of the target topic.</param>
		/// <param name="devicesToSubscribe">set of subscription options of the devices that want to be subscribed for notifications. 
		/// If the subscriber is not subscribed for that topic on that notification label and OS then it will be subscribed from that call. 
		/// If it is already subscribed it will change the existance state to y. 
		/// If the name is the same but the device OS is not found it will subscribe it.</param>
		/// <param name="devicesToUnsubscribe">Set of subscription options of the devices that want to be unsubscribed for notifications. 
		/// If this OS is already unsubscribed or it doesn't exists in the DB - no changes will be applied to that device.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public void ModifySubscription(string topicId, PushSettings[] devicesToSubscribe = null, PushSettings[] devicesToUnsubscribe = null, System.Action callback = null, System.Action<Exception> errorCallback = null)
		{
			if (!areParametersValid(topicId, errorCallback)) {
				return;
			}

			//build uri
			string uri = createSubscribersEndpointUrl (SessionsService.CurrentSession.application_id, topicId);

			// The URI is built before this check, but no request goes out unless at least one list
			// has an entry.
			if (!isPushSettingsConfigurationValid (devicesToSubscribe, devicesToUnsubscribe)) {
				InvalidOperationException ex = new InvalidOperationException ("Nothing to modify", "Provided data does not contain any devices to subscrice/unsubscribe");
				CallbackTools.NotifyError (ex, errorCallback);
				return;
			}

			Subscriber subscriber = new Subscriber ();
			subscriber.profile_id = ProfilesService.CurrentProfile.ID;
			subscriber.push_properties = new Dictionary<string, string> ();
			
			//subscribe devices
			if (devicesToSubscribe != null) {
				// Each list is serialized to a JSON string and nested as a string value, so the
				// server receives JSON inside JSON.
				string devicesToSubscribeStrigified = JSONConverter.ToJSON (devicesToSubscribe);
				subscriber.push_properties.Add ("subscribe", devicesToSubscribeStrigified);
			}

			//unsubscribe devices
			if (devicesToUnsubscribe != null) {
				string devicesToUnsubscribeStrigified = JSONConverter.ToJSON (devicesToUnsubscribe);
				subscriber.push_properties.Add ("unsubscribe", devicesToUnsubscribeStrigified);
			}

			string requestBody = subscriber.ToJSONSkipNulls ();

			PerformRequest (uri, global::BestHTTP.HTTPMethods.Put, CallbackTools.Convert (callback), errorCallback, null, requestBody);
		}

		/// <summary>
		/// Gets the topics list to which the player is already subscribed.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public void GetMySubscribedTopics(System.Action<string[]> callback, System.Action<Exception> errorCallback = null)
		{
			if (!checkSession (errorCallback)) {
				return;
			}

			if (!ValidatorTools.ArgumentIsNotNull (ProfilesService.CurrentProfile, "current profile", errorCallback)) {
				return;
			}

			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (ProfilesService.CurrentProfile.ID, "profileID", errorCallback)) {
				return;
			}

			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (SessionsService.CurrentSession.application_id, "applicationID", errorCallback)) {
				return;
			}

			// Resulting path is /profiles/{app}/{profile}/topics, starting with a slash unlike the
			// topics base URI.
			string uri = "/profiles";
			uri = attachUrlParameter (SessionsService.CurrentSession.application_id, uri);
			uri = attachUrlParameter (ProfilesService.CurrentProfile.ID, uri);
			uri = attachUrlParameter ("topics", uri);

			PerformRequest (uri, global::BestHTTP.HTTPMethods.Get, (request, response) => {
				// callback is invoked without a null check, so a null callback throws inside the
				// response handler.
				string[] result =JSONConverter.ToObject<string[]> (response.BodyAsText);
				callback(result);
			}, errorCallback);
		}

		#region aditional methods 

		private bool isPushSettingsConfigurationValid(PushSettings[] devicesToSubscribe, PushSettings[] devicesToUnsubscribe)
		{
			//both are null - not allowed
			if (devicesToSubscribe == null && devicesToUnsubscribe == null) {
				return false;
			}

			//Subscribers array needs to have atleast 1 item
			if (devicesToSubscribe != null && devicesToSubscribe.Length > 0) {
				return true;
			}

			//unsubscribers array needs to have atleast 1 item
			if (devicesToUnsubscribe != null && devicesToUnsubscribe.Length > 0) {
				return true;
			}

			//if both of the arrays are empty - not allowed
			if ((devicesToSubscribe == null || devicesToSubscribe.Length == 0) && (devicesToUnsubscribe == null || devicesToUnsubscribe.Length == 0)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validates that the parameters to perfom a topic action are valid. 
		/// </summary>
		/// <returns><c>true</c> if all parameters for the specified topicId are valid; otherwise, <c>false</c>.</returns>
		/// <param name="topicId">Topic identifier.</param>
		/// <param name="errorCallback">Error callback.</param>
		private bool areParametersValid(string topicId, Action<Exception> errorCallback)
		{
			//Validate the session
			if (!checkSession (errorCallback)) {
				return false;
			}
			//Validate App Id
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (SessionsService.CurrentSession.application_id, "session's application id", errorCallback)) {
				return false;
			}
			
			//Validate topic id
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (topicId, "topic id", errorCallback)) {
				return false;
			}
			
			//Validate current profile
			if (!ValidatorTools.ArgumentIsNotNull (ProfilesService.CurrentProfile, "current profile", errorCallback)) {
				return false;
			}
			
			//Validate current profile's ID
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty (ProfilesService.CurrentProfile.ID, "profile's id", errorCallback)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Produces topics/{applicationId}/{topicId}/subscribers.
		/// </summary>
		protected string createSubscribersEndpointUrl(string applicationId, string topicId)
		{
			string uri = BaseServiceUri;
			uri = attachUrlParameter (applicationId, uri);
			uri = attachUrlParameter (topicId, uri);
			uri = attachUrlParameter ("subscribers", uri);

			return uri;
		}
		#endregion

		ISessionsService ITopicsService.SessionsService {
			get { return SessionsService; }
			set { SessionsService = value; }
		}
	}
}
