using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Profiles under "profiles/{application id}". Keeps the current profile, which the other services
	/// act for.
	/// </summary>
	public class ProfilesService : BelviniaService, IProfilesService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance (which also forgets the current profile).
		/// </summary>
		private static IProfilesService _instance;

		public static IProfilesService Instance
		{
			get
			{
				if (_instance == null) _instance = new ProfilesService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "profiles"; }
		}

		public AbstractProfile CurrentProfile { get; set; }

		/// <summary>
		/// The current profile as T, or null, reported as an InvalidSDKUsageException, when there is none
		/// of that type.
		/// </summary>
		public T GetCurrentProfileOrNullAndNotifyError<T>(Action<Exception> errorCallback) where T : AbstractProfile
		{
			T profile = CurrentProfile as T;
			if (profile == null)
			{
				CallbackTools.NotifyError(new InvalidSDKUsageException("Current profile not set in ProfilesService"), errorCallback);
			}
			return profile;
		}

		/// <summary>
		/// The profiles of the session's account in this application, oldest first.
		/// </summary>
		public void Get<T>(Action<T[]> callback, Action<Exception> errorCallback = null) where T : AbstractProfile
		{
			if (!checkSession(errorCallback)) return;
			Criteria criteria = new Criteria();
			criteria.Filters.AddSimpleValueFilter("account_id", SessionsService.CurrentSession.account_id);
			Get(criteria, callback, errorCallback);
		}

		/// <summary>
		/// The profiles of any account in this application that match the criteria. A filter on a name
		/// that is not a profile field applies to the property of that name; a list value means any of
		/// its values.
		/// </summary>
		public void Get<T>(Criteria criteria, Action<T[]> callback, Action<Exception> errorCallback = null) where T : AbstractProfile
		{
			if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback)) return;
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			base.Get(attachCriteria(criteria, applicationUri()), delegate(string text)
			{
				callback(EntityFactory<T>.CreateArray(text));
			}, errorCallback);
		}

		/// <summary>
		/// Creates the profile for the session's account; with setAsCurrent the created profile becomes
		/// the current one.
		/// </summary>
		public void Create<T>(T profile, Action<T> callback, Action<Exception> errorCallback = null, bool setAsCurrent = false) where T : AbstractProfile
		{
			if (!ValidatorTools.ArgumentIsNotNull(profile, "profile", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			base.Create(profile, delegate(string text)
			{
				T created = EntityFactory<T>.Create(text);
				if (setAsCurrent && created != null) CurrentProfile = created;
				if (callback != null) callback(created);
			}, errorCallback, true, applicationUri());
		}

		/// <summary>
		/// Sends the profile's non-null values, which the server merges into the stored profile
		/// (properties key by key). A profile without id updates the current profile. The local
		/// profiles are left as they are.
		/// </summary>
		public void Update<T>(T profile, Action<Exception> errorCallback = null, Action callback = null) where T : AbstractProfile
		{
			if (!ValidatorTools.ArgumentIsNotNull(profile, "profile", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			string id = profile.ID;
			if (id == null && CurrentProfile != null) id = CurrentProfile.ID;
			base.Update(id, profile, errorCallback, applicationUri(), callback);
		}

		private string applicationUri()
		{
			return attachUrlParameter(Settings.ApplicationID, BaseServiceUri);
		}
	}
}
