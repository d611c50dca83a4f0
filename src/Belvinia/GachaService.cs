namespace Belvinia {
    using System;
    using UnityEngine;

    using Belvinia.Entities;
    using Belvinia.Services;

    /// <summary>
    /// Gacha card service
    /// </summary>
    public class GachaService {
        /// <summary>
        /// Name of state machine that used to handle requests
        /// </summary>
        private const string STATE_MACHINE_NAME = "GachaStateMachine";

        /// <summary>
        /// Singleton instance of a gacha service
        /// </summary>
        private static GachaService instance;

        /// <summary>
        /// State service
        /// </summary>
        private IApplicationStatesService statesService;

        /// <summary>
        /// Создает экземпляр сервиса.
        /// </summary>
        public GachaService() {
            statesService = ApplicationStatesService.Instance;
        }

        /// <summary>
        /// Экземпляр сервиса
        /// </summary>
        public static GachaService Instance {
            get {
                if (GachaService.instance == null) {
                    // The instance is created on first access to Instance and reused after that.
                    // The constructor is public, so other code can still create its own separate
                    // instances.
                    GachaService.instance = new GachaService();
                }
                return GachaService.instance;
            }
        }

        /// <summary>
        /// Gets the amount of drawn cards from selected gacha
        /// </summary>
        /// <typeparam name="TProfile">Profile type</typeparam>
        /// <param name="p">Profile</param>
        /// <param name="gt">Gacha type</param>
        /// <param name="callback">
        /// Callback with array of drawn cards id 
        /// (value on index i show how many times card with i id was drawn
        /// </param>
        /// <param name="errorCallback">Callback with errors</param>
        public void GetCurrentGacha<TProfile>(TProfile p, GachaType gt, Action<int[]> callback, Action<Exception> errorCallback)
            where TProfile : AbstractProfile {
            // Validate parameters and exit function is anything is wrong
            if (!this.isProfileValid<TProfile>(p, errorCallback)) {
                // If validation fails, nothing is sent and the callback is never invoked.
                return;
            }

            // Парсим тип гачи в строчку для сервиса.
            AppliedState appState = this.initializeState<TProfile>(p);
            // For an unsupported GachaType this throws ArgumentException straight to the caller,
            // before any request is made. It does not go through errorCallback.
            string gachaType = GachaService.gachaTypeToPlatformValue(gt);
            appState.parameters.Add("gacha_type", gachaType);
            appState.parameters.Add("action", "status");

            // делаем запрос к серверу и, если все прошло успешно,
            // вызываем callback-ом
            this.statesService.CreateWithRawResponse("gacha", appState, delegate(string raw_body) {

                // The try also covers the callback call. An exception thrown inside the caller's
                // callback is therefore passed to errorCallback, as if it were a parse failure.
                try {
                    // парсим в ответ.
                    GachaStatusResult result = EntityFactory<GachaStatusResult>.Create(raw_body);

                    // Если пришел null значит ответ не соответсвует формату.
                    if (result == null) {
                        // When errorCallback is null, a response that does not match the format is
                        // dropped with no report.
                        if (errorCallback != null) {
                            errorCallback(new InvalidOperationException("Unexpected response"));
                        }
                        return;
                    }
                    // возвращаем результирующий список.
                    callback(result.properties.gacha_status);
                } catch (Exception e) {
                    if (errorCallback != null) {
                        errorCallback(e);
                    }
                }

            }, errorCallback);
        }

        /// <summary>
        /// Gets info of card, that will drown after buying gacha
        /// </summary>
        /// <typeparam name="TProfile">Type of profile</typeparam>
        /// <param name="p">Profile</param>
        /// <param name="gt">Gacha Type</param>
        /// <param name="callback">Callback for id of drawn card</param>
        /// <param name="errorCallback">Callback for errors</param>
        public void GetCard<TProfile>(TProfile p, GachaType gt, Action<string> callback, Action<Exception> errorCallback)
            where TProfile : AbstractProfile {
            // Validate parameters and exit function is anything is wrong
            if (!this.isProfileValid<TProfile>(p, errorCallback)) {
                return;
            }

            AppliedState appState = this.initializeState<TProfile>(p);
            string gachaType = GachaService.gachaTypeToPlatformValue(gt);
            appState.parameters.Add("gacha_type", gachaType);
            appState.parameters.Add("action", "get");

            // This uses the same parse pattern as GetCurrentGacha. A response that cannot be
            // parsed, or any exception from callback, goes to errorCallback when one is given.
            this.statesService.CreateWithRawResponse("gacha", appState, delegate(string raw_body) {
                try {
                    GetCardResult result = EntityFactory<GetCardResult>.Create(raw_body);

                    if (result == null) {
                        if (errorCallback != null) {
                            errorCallback(new InvalidOperationException("Unexpected response"));
                        }
                        return;
                    }
                    callback(result.properties.card_id);
                } catch (Exception e) {
                    if (errorCallback != null) {
                        errorCallback(e);
                    }
                }

            }, errorCallback);
        }

        /// <summary>
        /// Removes cards from user acount
        /// </summary>
        /// <typeparam name="TProfile">Type of profile</typeparam>
        /// <param name="p">Profile</param>
        /// <param name="ids">Ids of cards to remove</param>
        /// <param name="callback">Callback</param>
        /// <param name="errorCallback">Callback for errors</param>
        public void RemoveCards<TProfile>(TProfile p, string[] ids, Action callback, Action<Exception> errorCallback)
            where TProfile : AbstractProfile {
            // Validate parameters and exit function is anything is wrong
            if (!this.isProfileValid<TProfile>(p, errorCallback)) {
                return;
            }

            AppliedState appState = this.initializeState<TProfile>(p);

            // Removal sends no gacha_type, so this request is not tied to a single gacha pool.
            appState.parameters.Add("action", "remove");

            // The ids are sent as one comma-separated string, for example {"12","40"} becomes
            // "12,40". An id that itself contains a comma would be read back as two ids.
            string cards_str = String.Join(",", ids);

            appState.parameters.Add("cards_id", cards_str);

            // The created state is ignored. Success is reported only as a call to callback, with
            // no data.
            this.statesService.Create("gacha", appState, delegate(State createdState) {
                callback();
            }, errorCallback);
        }

        /// <summary>
        /// Resets gacha (Zero out all drawn cards)
        /// </summary>
        /// <typeparam name="TProfile">Type of profile</typeparam>
        /// <param name="p">Current profile</param>
        /// <param name="gt">Gacha type</param>
        /// <param name="callback">Callback for empty gacha status</param>
        /// <param name="errorCallback">Callback for errors</param>
        public void ResetGacha<TProfile>(TProfile p, GachaType gt, Action<int[]> callback, Action<Exception> errorCallback)
            where TProfile : AbstractProfile {
            // Validate parameters and exit function is anything is wrong
            if (!this.isProfileValid<TProfile>(p, errorCallback)) {
                return;
            }
            
            AppliedState appState = this.initializeState<TProfile>(p);
            string gachaType = gachaTypeToPlatformValue(gt);
            appState.parameters.Add("gacha_type", gachaType);
            appState.parameters.Add("action", "reset");

            // A reset answers in the same status format as GetCurrentGacha. The callback gets the
            // status array after the reset.
            this.statesService.CreateWithRawResponse("gacha", appState, delegate(string raw_body) {
                try {
                    GachaStatusResult result = EntityFactory<GachaStatusResult>.Create(raw_body);

                    if (result == null) {
                        if (errorCallback != null) {
                            errorCallback(new InvalidOperationException("Unexpected response"));
                        }
                        return;
                    }
                    callback(result.properties.gacha_status);
                } catch (Exception e) {
                    if (errorCallback != null) {
                        errorCallback(e);
                    }
                }

            }, errorCallback);
        }

        /// <summary>
        /// Generates new card for profile
        /// </summary>
        /// <typeparam name="TProfile">Profile type</typeparam>
        /// <param name="p">Profile</param>
        /// <param name="cardId">Card Id</param>
        /// <param name="serviceId">Service Id</param>
        /// <param name="content">Content</param>
        /// <param name="callback">Callback</param>
        /// <param name="errorCallback">Callback for errors</param>
        public void GiveCard<TProfile>(TProfile p, string cardId, string serviceId, string content, Action callback, Action<Exception> errorCallback)
            where TProfile : AbstractProfile {
            // Validate parameters and exit function is anything is wrong
            if (!this.isProfileValid<TProfile>(p, errorCallback)) {
                return;
            }

            // Only cardId is checked here. serviceId and content are added to the parameters
            // exactly as given.
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(cardId, "card id", errorCallback)) {
                return;
            }
            
            AppliedState appState = this.initializeState<TProfile>(p);
            appState.parameters.Add("action", "give");
            appState.parameters.Add("card_id", cardId);
            appState.parameters.Add("service_id", serviceId);
            appState.parameters.Add("content", content);

            // As with removal, the returned state is ignored and callback receives nothing.
            this.statesService.Create("gacha", appState, delegate(State createdState) {
                callback();
            }, errorCallback);
        }

        /// <summary>
        /// Extracts int[] with drawn cards (Status)
        /// </summary>
        /// <returns>int[] with drawn cards</returns>
        /// <param name="state">State with status info</param>
        public int[] ExtractGachaStatus(State state) {
            // The extract methods report problems by throwing ArgumentException, not through a
            // callback. This is because they work on a State that is already in hand.
            GachaService.checkState(state);

            if (!state.properties.ContainsKey("gacha_status")) {
                throw new ArgumentException("Properties doesn't contain status field");
            }
            try {
                // The direct cast works only when the stored object is an int[] array. Any other
                // array or list type fails the cast and is rethrown as ArgumentException. A key
                // that is present with a null value returns null.
                int[] cardsDrawn = (int[])state.properties["gacha_status"];
                return cardsDrawn;
            } catch (InvalidCastException) {
                throw new ArgumentException("Status is not array of ints");
            }
        }

        /// <summary>
        /// Extracts info about drawn card
        /// </summary>
        /// <returns>Info about drawn card (if everthing is ok)</returns>
        /// <param name="state">State with response</param>
        public string ExtractDrawnCard(State state) {
            GachaService.checkState(state);

            if (!state.properties.ContainsKey("card_id")) {
                throw new ArgumentException("Properties doesn't contain card_id field");
            }
            try {
                // If the key is present but its value is null, the cast succeeds and null is
                // returned.
                string card = (string)state.properties["card_id"];
                return card;
            } catch (InvalidCastException) {
                throw new ArgumentException("Card id is not string");
            }
        }

        /// <summary>
        /// Checks if state has needed properties
        /// </summary>
        /// <param name="state">State</param>
        private static void checkState(State state) {

            // No error callback is given to the validator, so a failed check is reported only by
            // the exception thrown below.
            if (!ValidatorTools.ArgumentIsNotNull(state, "state", null)) {
                throw new ArgumentException("State is null");
            }

            if (!ValidatorTools.ArgumentIsNotNull(state.properties, "state properties", null)) {
                throw new ArgumentException("No properties in state");
            }
        }

        /// <summary>
        /// Gets string value config on gacha type
        /// </summary>
        /// <returns>Config as string</returns>
        /// <param name="gt">Gachatype</param>
        private static string gachaTypeToPlatformValue(GachaType gt) {

            // The platform values do not match the enum names. NORMAL_GACHA is sent as "simple".
            switch (gt) {
                case GachaType.HYPER_GACHA:
                    return "hyper";
                case GachaType.SUPER_GACHA:
                    return "super";
                case GachaType.NORMAL_GACHA:
                    return "simple";
                default:
                    throw new ArgumentException("Unsupported gacha type!");
            }
        }

        /// <summary>
        /// Creates applied state object
        /// </summary>
        /// <typeparam name="TProfile">Profile type</typeparam>
        /// <param name="p">Profile</param>
        /// <returns>Applied state with profile and application parameters</returns>
        private AppliedState initializeState<TProfile>(TProfile p) where TProfile : AbstractProfile {
            // Every request carries the profile id, the state machine name and the profile's
            // application_id. Each method then adds its own action and other keys.
            AppliedState appState = new AppliedState();
            appState.profile_id = p.ID;
            appState.state_machine_type = GachaService.STATE_MACHINE_NAME;
            appState.parameters = new PropertyCollection();
            appState.parameters.Add("application_id", p.application_id);
            return appState;
        }

        /// <summary>
        /// Check if profile is valid
        /// </summary>
        /// <typeparam name="TProfile">Profile type</typeparam>
        /// <param name="p">Profile</param>
        /// <param name="errorCallback">Callback for errors</param>
        /// <returns>True if profile is valid</returns>
        private bool isProfileValid<TProfile>(TProfile p, Action<Exception> errorCallback) where TProfile : AbstractProfile {
            // Validate profile
            if (!ValidatorTools.ArgumentIsNotNull(p, "current profile", errorCallback)) {
                return false;
       
            }
            // The null check on the profile has to run first, because this line reads p.ID.
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(p.ID, "profile ID", errorCallback)) {
                return false;

            }

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(p.application_id, "application id", errorCallback)) {
                return false;
            }
            return true;
        }
    }
}
