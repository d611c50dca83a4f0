/*
 * Sends and queries messages under the "messages" path. Before posting, both Create overloads
 * stamp each message with the application ID from Settings and the current profile as sender. Each
 * parses the response into a Message for the caller. Get limits queries to the configured
 * application and forwards the include_broadcast flag. GetMyMessages builds on Get by adding a
 * destination filter for the current profile.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
    public class MessagesService : BelviniaService, IMessagesService
    {
        public MessagesService()
        {
            this.ProfilesService = Belvinia.Services.ProfilesService.Instance;
            this.SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        //* Singleton

        private static IMessagesService _instance;
        public static IMessagesService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessagesService();
                }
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
            get { return "messages"; }
        }

        /// <summary>
        /// Unlike the string overload, this overload checks the session before filling defaults.
        /// </summary>
        public virtual void Create(Message msg, Action<Message> callback, Action<Exception> errorCallback = null)
        {
            if (!checkSession(errorCallback)) return;
            // If there is no profile, this reports an error and the send below does not run.
            if (!this._addDefaultValues(msg, errorCallback)) return;
            Create(msg, _constructCreateMessageCallback(callback), errorCallback, true, null);
        }

        /// <summary>
        /// Rejects a null or empty destination or body before building the message.
        /// </summary>
        public void Create(string destination, string body, Action<Message> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(destination, "destination", errorCallback)) return;
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(body, "body", errorCallback)) return;

            Message msg = new Message();
            msg.destination = destination;
            msg.body = body;

            if (!this._addDefaultValues(msg, errorCallback)) return;
            Create(msg, _constructCreateMessageCallback(callback), errorCallback, true, null);
        }

        /// <summary>
        /// A missing profile is reported as "Profile not selected", and a profile with an empty id
        /// is reported too; either way no query is sent.
        /// </summary>
        public void GetMyMessages(Action<Message[]> callback, Action<Exception> errorCallback = null, bool includeBroadcast = true)
        {
            AbstractProfile profile = ProfilesService.CurrentProfile;
            if (object.ReferenceEquals(profile, null))
            {
                CallbackTools.NotifyError(new InvalidSDKUsageException("Profile not selected"), errorCallback);
                return;
            }
            if (!object.ReferenceEquals(profile, null) && !ValidatorTools.StringArgumentIsNotNullOrEmpty(profile.id, " profile's id", errorCallback)) return;
            Criteria criteria = new Criteria();
            // Assigning through the indexer replaces any destination filter already present.
            criteria.Filters["destination"] = new Criteria.Filter { Value = ProfilesService.CurrentProfile.ID };
            this.Get(criteria, callback, errorCallback, includeBroadcast);
        }

        /// <summary>
        /// Writes into the caller's Criteria, replacing any application_id filter with
        /// Settings.ApplicationID. The response text is parsed into a Message array for callback.
        /// </summary>
        public void Get(Criteria criteria, Action<Message[]> callback, Action<Exception> errorCallback = null, bool includeBroadcast = true)
        {

            criteria.Filters["application_id"] = new Criteria.Filter { Value = Settings.ApplicationID };
            criteria.Filters.AddSimpleValueFilter("include_broadcast", includeBroadcast);

            base.Get(criteria, delegate(string text) { callback(EntityFactory<Message>.CreateArray(text)); }, errorCallback, true);
        }

        /// <summary>
        /// Returns null when callback is null, so the create request runs without parsing the
        /// response.
        /// </summary>
        protected Action<string> _constructCreateMessageCallback(Action<Message> callback)
        {
            Action<string> textCallback = null;
            if (callback != null)
            {
                textCallback = delegate(string text)
                {
                    Message msg = EntityFactory<Message>.Create(text);
                    if (callback != null) callback(msg);
                };
            }

            return textCallback;
        }

        /// <summary>
        /// This fills in application_id and sender. On failure it reports the error and returns
        /// false, so the caller does not send.
        /// </summary>
        private bool _addDefaultValues(Message msg, Action<Exception> errorCallback)
        {
            AbstractProfile profile = ProfilesService.CurrentProfile;
            if (!ValidatorTools.ArgumentIsNotNull(profile, "CurrentProfile", errorCallback, true, "CurrentProfile not set in ProfilesService")) return false;
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profile.ID, "profile id", errorCallback)) return false;

            // Changes the caller's Message in place; any sender already set is overwritten with
            // the current profile's ID.
            msg.application_id = Settings.ApplicationID;
            msg.sender = profile.ID;
            return true;
        }
    }
}
