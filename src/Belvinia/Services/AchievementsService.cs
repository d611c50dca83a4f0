using System;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// The current profile's achievement progress under "achievements/{application id}/{profile id}".
	/// </summary>
	public class AchievementsService : BelviniaService, IAchievementsService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IAchievementsService _instance;

		/// <summary>
		/// The profiles service is taken from its singleton when this is constructed, as the other
		/// services do; it can be replaced.
		/// </summary>
		public AchievementsService()
		{
			ProfilesService = Belvinia.Services.ProfilesService.Instance;
		}

		public static IAchievementsService Instance
		{
			get
			{
				if (_instance == null) _instance = new AchievementsService();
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
			get { return "achievements"; }
		}

		/// <summary>
		/// A profile with no progress yet is an UndefinedObjectException.
		/// </summary>
		public void Get(Action<AchievementProgress> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			string uri = myProgressUri(errorCallback);
			if (uri == null) return;
			base.Get(uri, delegate(string text)
			{
				callback(EntityFactory<AchievementProgress>.Create(text));
			}, errorCallback);
		}

		/// <summary>
		/// Sets the progress of the given achievements; the others keep theirs.
		/// </summary>
		public void Update(AchievementProgress.ProgressCollection progress, Action<Exception> errorCallback = null, Action callback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(progress, "progress", errorCallback)) return;
			string uri = myProgressUri(errorCallback);
			if (uri == null || !checkSession(errorCallback)) return;
			PerformRequest(uri, HTTPMethods.Put, delegate(IRequest request, IResponse response)
			{
				_processEditResponse(request, response, callback, errorCallback);
			}, errorCallback, null, JSONConverter.ToJSON(progress));
		}

		/// <summary>
		/// achievements/{application id}/{current profile id}, or null (reported) without a current profile.
		/// </summary>
		private string myProgressUri(Action<Exception> errorCallback)
		{
			AbstractProfile profile = ProfilesService.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
			if (profile == null || !ValidatorTools.StringArgumentIsNotNullOrEmpty(profile.ID, "profile id", errorCallback)) return null;
			return attachUrlParameter(profile.ID, attachUrlParameter(Settings.ApplicationID, BaseServiceUri));
		}
	}
}
