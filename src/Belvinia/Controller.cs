/*
 * Unity component that copies its inspector fields into the static Settings on Awake, then exposes
 * the service singletons and the pending-request registry to game code. Awake must run before
 * services are used, because base URIs, application IDs, log flags and versions are taken from
 * Settings. While the component lives, Update periodically purges finished requests, and quitting
 * calls RequestRegistry.AbortAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Services;
using Belvinia.Request;
using BestHTTP;

namespace Belvinia
{
	public class Controller : MonoBehaviour
	{
		#region public members
		/// <summary>
		/// Selects which of the three URL and application ID pairs Settings treats as current.
		/// </summary>
		public ServerInstanceTypes CurrentServerInstanceType = ServerInstanceTypes.test;
		public string TestServerUrl = "http://10.0.15.1:81/";
		public string TestServerApplicationID = "YOUR_TEST_APPLICATION_ID";

		public string StagingServerUrl = "https://api.gameserver.example:8080/";
		public string StagingServerApplicationID = "YOUR_APPLICATION_ID";

		public string ProductionServerUrl = "https://api.gameserver.example:8080/";
		public string ProductionServerApplicationID = "YOUR_APPLICATION_ID";

		public string APIVersion = "2.2.2";
		public string GameVersion;

		public bool IsLogEnabled = true;
		public bool IsLogPersisted = false;

		public string Proxy;
		#endregion

		/// <summary>
		/// Each property forwards to the service's static Instance, so every Controller shares the
		/// same service objects.
		/// </summary>
		public IAccountsService          Accounts          { get { return AccountsService.Instance; } }
		public IAchievementsService      Achievements      { get { return AchievementsService.Instance; } }
		public IApplicationStatesService ApplicationStates { get { return ApplicationStatesService.Instance; } }
		public ILeaderboardsService      Leaderboards      { get { return LeaderboardsService.Instance; } }
		public IMessagesService          Messages          { get { return MessagesService.Instance; } }
		public IOAuthService             OAuth             { get { return OAuthService.Instance; } }
		public IProfilesService          Profiles          { get { return ProfilesService.Instance; } }
		public IRelationsService         Relations         { get { return RelationsService.Instance; } }
		public IResourcesService         Resources         { get { return ResourcesService.Instance; } }
		public IScoresService            Scores            { get { return ScoresService.Instance; } }
		public ISessionsService          Sessions          { get { return SessionsService.Instance; } }
		public ITopicsService            Topics            { get { return TopicsService.Instance; } }
		public IUtilsService             Utils             { get { return UtilsService.Instance; } }

		public IEnumerable<IRequest> PendingRequests { get { return RequestRegistry.Requests; } }

		protected void Init()
		{
			Settings.CurrentServerInstanceType = CurrentServerInstanceType;

			Settings.ApplicationIDs[ServerInstanceTypes.test]       = TestServerApplicationID;
			Settings.ApplicationIDs[ServerInstanceTypes.staging]    = StagingServerApplicationID;
			Settings.ApplicationIDs[ServerInstanceTypes.production] = ProductionServerApplicationID;

			Settings.IsLogEnabled = IsLogEnabled;
			Settings.IsLogPersisted = IsLogPersisted;

			// new Uri throws on a null, empty or malformed URL, which stops Init before logging
			// and JSON setup run.
			Settings.BaseUris[ServerInstanceTypes.test]       = new Uri(TestServerUrl);
			Settings.BaseUris[ServerInstanceTypes.staging]    = new Uri(StagingServerUrl);
			Settings.BaseUris[ServerInstanceTypes.production] = new Uri(ProductionServerUrl);

			Settings.APIVersion = APIVersion;
			Settings.GameVersion = GameVersion;

			// An empty Proxy field leaves HTTPManager's proxy untouched.
			if(!string.IsNullOrEmpty(Proxy))
			{
				HTTPManager.Proxy = new HTTPProxy(new Uri(Proxy));
			}

			Log.Init ();

			// The environment variable is set before JSONConverter.Init, so it is already in place
			// when the converter initialises.
			System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

			JSONConverter.Init();
			
			Log.Debug("Belvinia Controller initialized");
		}
		
		// Use this for initialization
		void Awake ()
		{
			Init ();
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Purges finished requests on every 60th frame rather than on every frame; for
			// example, frames 60 and 120 clear the registry and frame 90 does not.
			if (Time.frameCount % 60 == 0) Belvinia.Request.RequestRegistry.ClearFinished ();
		}

		void OnApplicationQuit ()
		{
			// Aborts whatever RequestRegistry still holds when the application quits.
			AbortAllRequests();
		}

		public void AbortAllRequests ()
		{
			RequestRegistry.AbortAll ();
		}
	}
}
