using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// State machines of profiles under "states/{application id}/{name}": each call applies an action and
	/// answers the new state.
	/// </summary>
	public class ApplicationStatesService : BelviniaService, IApplicationStatesService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IApplicationStatesService _instance;

		public static IApplicationStatesService Instance
		{
			get
			{
				if (_instance == null) _instance = new ApplicationStatesService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "states"; }
		}

		/// <summary>
		/// Applies the state; the callback gets the new State (null when the answer does not parse).
		/// </summary>
		public void Create(string name, AppliedState state, Action<State> callback, Action<Exception> errorCallback = null)
		{
			CreateWithRawResponse(name, state, convertToStringCallback(callback), errorCallback);
		}

		/// <summary>
		/// Applies the state; the callback gets the body text of the new state, for callers that read it
		/// as their own result type.
		/// </summary>
		public void CreateWithRawResponse(string name, AppliedState state, Action<string> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(name, "name", errorCallback)) return;
			if (!ValidatorTools.ArgumentIsNotNull(state, "state", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			base.Create(state, callback, errorCallback, true, attachUrlParameter(name, attachUrlParameter(Settings.ApplicationID, BaseServiceUri)));
		}
	}
}
