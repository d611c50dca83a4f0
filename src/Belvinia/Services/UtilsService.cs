using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// As a developer you can use this service to obtain various of information from the platform.
    /// </summary>
    public class UtilsService 
		: BelviniaService, IUtilsService
    {
        /// <summary>
        /// Lazy singleton, cleared by ResetInstance.
        /// </summary>
        private static IUtilsService _instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="Belvinia.Services.UtilsService"/> class.
		/// </summary>
		public UtilsService ()
			: base ()
		{
		}

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static IUtilsService Instance {
            get {
                if (_instance == null) {
                    _instance = new UtilsService ();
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
        /// The base service URI.
        /// </summary>
        protected override string BaseServiceUri { 
            get { return "utils"; }
        }

        /// <summary>
        /// Gets the Platform version
        /// </summary>
        /// <param name="callback">Callback to get platform version.</param>
        /// <param name="errorCallback">Callback used to report errors.</param>
        public void GetVersion(Action<PlatformVersion> callback, Action<Exception> errorCallback = null)
        {
			if (!ValidatorTools.ArgumentIsNotNull (callback, "callback", errorCallback)) {
				return;
			}

            // The final false argument is also passed by GetTime; its meaning lies in the base
            // Get.
            Get("version", text => {
                callback(EntityFactory<PlatformVersion>.Create(text, false));
            }, errorCallback, false);
        }

        /// <summary>
        /// Gets the Platform time
        /// </summary>
        /// <param name="callback">Callback to obtain time.</param>
        /// <param name="errorCallback">Callback used to report errors.</param>
        public void GetTime(Action<DateTime> callback, Action<Exception> errorCallback = null)
        {
			if (!ValidatorTools.ArgumentIsNotNull (callback, "callback", errorCallback)) {
				return;
			}

            // The path passed here already starts with utils, unlike "version" above.
            Get("utils/time", text => {
                DateTime dateTime;
                // If the response text does not parse as a date, neither callback is called, so
                // the caller waits without a result.
                if (DateTime.TryParse(text, out dateTime)) {
                    callback(dateTime);
                }
            }, errorCallback, false);
        }
    }
}
