/*
 * Keeps the signed-in player's data in step with the game's online backend: each service property
 * returns that service's shared instance, and this component holds the current profile, the local
 * inventory copy, friend lists and leaderboard caches. A login ends in SynchronizeData, which runs
 * one step after another: version check, server time, profile, inventory, messages, files, shop
 * data, achievements, gachas, linked OAuth providers and friends. Each step starts the next from
 * its success callback. Most failures go to HandleError with a retry lambda that calls the same
 * method again, so a retry repeats only that step. Inventory writes carry an idempotency key, and
 * bookkeeping in a shared dictionary lets a precondition failure be settled by re-reading the
 * inventory. EndSession resets all of this state and returns to the login screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using Belvinia;
using System.Text;
using Belvinia.Services;
using Belvinia.Entities;
using Belvinia.Managers;

/// <summary>
/// Other managers are reached through Singleton&lt;T&gt;.Instance in the same way, and that is how
/// callers reach this one. The public and private fields below keep their values from one call to
/// the next until EndSession resets them.
/// </summary>
public class BelviniaManager : Singleton<BelviniaManager> {
	#region Properties

	/// <summary>
	/// Set by SynchronizeProfiles or CreateProfile and set to null by EndSession. Leaderboard and
	/// achievement methods check it for null, but SynchronizeGachas, GetEnabledOauths and the gacha
	/// calls read it directly, so they need a completed profile sync first.
	/// </summary>
	public Belvinia.CyclingStarsProfile CurrentProfile = null;
	/// <summary>
	/// Local copy of the server inventory, keyed by item label with uint counts. It changes in
	/// place only after a server add, remove or purchase succeeds, and is then pushed into
	/// PlayerData through LoadInfoFromServerInventory. It stays null until SynchronizeInventory or
	/// CreateInventory fills it.
	/// </summary>
	public Belvinia.Entities.Inventory.ItemsCollection CurrentInventory = null;
	/// <summary>
	/// Raw friend entries from the last SynchronizeFriends; their element_id values are the profile
	/// ids that GetFriendsProfile looks up.
	/// </summary>
	public Friend[] FriendList = null;
	/// <summary>
	/// Profiles of the current friends, replaced as a whole by GetFriendsProfile. AddFriend and
	/// AddFacebookFriend search it to skip friends already known, and SynchronizeFriends(profiles)
	/// merges its ids into the list it sends. EndSession sets it to null.
	/// </summary>
	public CyclingStarsProfile[] FriendProfileList = null;

	/// <summary>
	/// Taken from the same GameObject in Awake. It selects the server instance and logging, and
	/// EndSession uses it to abort outstanding requests.
	/// </summary>
	private Belvinia.Controller belviniaController = null;
	/// <summary>
	/// This property and the service properties after it keep no reference of their own: each read
	/// goes back to the service's static Instance.
	/// </summary>
	public Belvinia.Services.IAccountsService AccountsService {
		get { return Belvinia.Services.AccountsService.Instance; }
	}
	public Belvinia.Services.ISessionsService SessionsService {
		get { return Belvinia.Services.SessionsService.Instance; }
	}
	public Belvinia.Services.IProfilesService ProfilesService {
		get { return Belvinia.Services.ProfilesService.Instance; }
	}
	public Belvinia.Services.IResourcesService ResourcesService {
		get { return Belvinia.Services.ResourcesService.Instance; }
	}
	public Belvinia.Services.IInventoryService InventoryService {
		get { return Belvinia.Services.InventoryService.Instance; }
	}
	public Belvinia.Services.IOAuthService OAuthService {
		get { return Belvinia.Services.OAuthService.Instance; }
	}
	public Belvinia.Services.ILeaderboardsService LeaderboardService {
		get { return Belvinia.Services.LeaderboardsService.Instance; }
	}
	/// <summary>
	/// Becomes true once an anonymous or Facebook login returns a session, before data sync has
	/// finished. EndSession sets it back to false.
	/// </summary>
	private bool isLoggedIn = false;
	public bool IsLoggedIn {
		get { return this.isLoggedIn; }
	}

	public Belvinia.Services.IScoresService ScoresService {
		get { return Belvinia.Services.ScoresService.Instance; }
	}

	public Belvinia.Services.IUtilsService UtilsService {
		get { return Belvinia.Services.UtilsService.Instance; }
	}

	public Belvinia.Services.IMessagesService MessageService {
		get { return Belvinia.Services.MessagesService.Instance; }
	}
	
	public Belvinia.Managers.IFriendsManager FriendsManager {
		get { return Belvinia.Managers.FriendsManager.Instance; }
	}
	public Belvinia.Services.IIAPService IAPServive {
		get { return Belvinia.Services.IAPService.Instance; }
	}

	public Belvinia.Services.ITransactionsService TransactionService {
		get { return Belvinia.Services.TransactionService.Instance; }
	}
	public Belvinia.Services.IAchievementsService AchievementsService {
		get { return Belvinia.Services.AchievementsService.Instance; }
	}
	public Belvinia.Services.ITopicsService TopicsService {
		get { return Belvinia.Services.TopicsService.Instance; }
	}

	/// <summary>
	/// Private like its backing service: the gacha calls go through the methods in the Gacha region
	/// rather than through a public property.
	/// </summary>
	private GachaService gachaService {
		get{return GachaService.Instance;}
	}

	/// <summary>
	/// True when the account has a Facebook OAuth link, as reported by GetEnabledOauths or set by
	/// EnableFacebookLogin. SynchronizeData resets it to false at the start of each sync, and
	/// DisableFacebookLogin and EndSession also clear it.
	/// </summary>
	public bool FacebookEnabled = false;
	/// <summary>
	/// Last known progress per achievement label. UpdateAchievement compares against it to skip
	/// uploads that would not raise progress. It is null when the server reported no progress
	/// record.
	/// </summary>
	private AchievementProgress CurrentAchievementProgress = null;
	#endregion
	#region MonoBehaviour methods
	/// <summary>
	/// One entry per in-flight inventory add or remove, keyed by the value from GetIdemPotency. The
	/// request's success callback and HandleError's IdemPotencyError branch share the entry.
	/// RemoveIdemPotencyInfoFromDict deletes it when its count reaches zero, and EndSession clears
	/// the whole dictionary.
	/// </summary>
	private Dictionary<int, IdemPotencyInventoryInfo> idemPotencyInventoryInfoDictionary = new Dictionary<int, IdemPotencyInventoryInfo>();
	/// <summary>
	/// Holds, for one idempotency key, the caller's callbacks and the value before and expected
	/// after for a single item key of the request. This lets a precondition failure be checked
	/// against a freshly read inventory.
	/// </summary>
	public class IdemPotencyInventoryInfo {
		public int idemPotency;
		public Action callback;
		public Action errorCallback;
		public string inventoryKey;
		public uint initialValue;
		public uint expectedValue;
		/// <summary>
		/// Set by whichever path settles the request first, either a success completion or the
		/// idempotency check, so the caller's callbacks run once even when several responses
		/// arrive.
		/// </summary>
		public bool done;
		/// <summary>
		/// Number of calls for this key still waiting on a reply. The first call sets it to 1 and
		/// each retry with the same key adds one. Each completion, and each settled or repeated
		/// idempotency check, takes one away.
		/// </summary>
		public int count;
	}
	/// <summary>
	/// Debug builds talk to staging with logging and release builds to production without it.
	/// BootManager's ForceServerType then overrides the server choice in either kind of build.
	/// These settings need to be in place before the first request is sent.
	/// </summary>
	public void Awake() {
		this.belviniaController = GetComponent<Belvinia.Controller>();
		if (Debug.isDebugBuild) {
			this.belviniaController.CurrentServerInstanceType = Belvinia.ServerInstanceTypes.staging;
			this.belviniaController.IsLogEnabled = true;
		} else {
			this.belviniaController.CurrentServerInstanceType = Belvinia.ServerInstanceTypes.production;
			this.belviniaController.IsLogEnabled = false;
		}

		// Only the server instance is overridden here; the logging flag keeps the value picked
		// from the build type.
		if (BootManager.Instance.ForceServerType) {
			this.belviniaController.CurrentServerInstanceType = BootManager.Instance.ServerType;
		}
	}
	#endregion

	#region Account
	/// <summary>
	/// EndSession sets this so that IllegalAccessException errors from requests still in flight
	/// after logout are dropped silently by HandleError. Account creation and each login path set
	/// it back to false.
	/// </summary>
	private bool ignoreSessionInvalid = false;
	/// <summary>
	/// Returns at once through callback when stored anonymous credentials exist. Otherwise it
	/// creates a new account with a generated email and password and stores both for
	/// LoginAnonymously. A retry from the error popup calls this method again, so it builds a new
	/// email and password each time.
	/// </summary>
	public void CreateAnonymousAccount(Action callback = null, Action errorCallback = null) {
		ignoreSessionInvalid = false;
		// Only the stored login is checked; the stored password is not read here.
		if (!string.IsNullOrEmpty(SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin, string.Empty))) {
			if (callback != null) {
				callback();
			}
			return;
		}
		Debug.Log("Create anonymous account");
		var account = new Account();
		var email = new StringBuilder(SystemInfo.deviceUniqueIdentifier);
		// The email is made unique by joining the device id, the seconds since 1970 in UTC and 20
		// random characters. TotalSeconds is a double, so its text can contain a decimal fraction
		// in the current culture's format.
		email.Append((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds.ToString());
		email.Append(GenerateRandomString(20));
		email.Append("@anonymous.example");
		account.email_address = email.ToString();
		// The password is kept in a local variable because the success callback stores it: the
		// created account returned by the service is read only for its email.
		var password = GenerateRandomString(20);
		account.password = password;
		account.fullname = "Player";
		AccountsService.Create(account, (Belvinia.Entities.Account createdAccount) => {
			SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AnonymousLogin, createdAccount.email_address);
			// Both keys are written only after the server accepts the account, so a failed
			// creation leaves nothing stored and the next call tries again.
			SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AnonymousPassword, password);
			if (callback != null) {
				callback();
			}
		},
		(Exception error) => { 
			// Account creation failures are blocking: the player can retry, and that starts the
			// whole method again, or cancel, which runs errorCallback.
			this.HandleError(error, () => {
				this.CreateAnonymousAccount(callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError);
		}, true);
	}
	/// <summary>
	/// A single cryptographic generator is shared by every call to GenerateRandomString.
	/// </summary>
	private static readonly System.Security.Cryptography.RNGCryptoServiceProvider randomGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();
	/// <summary>
	/// Builds length characters drawn evenly from digits, uppercase letters and lowercase a to y.
	/// Each character is drawn again until it is not one of the listed punctuation marks. A length
	/// of 0 returns an empty string.
	/// </summary>
	public string GenerateRandomString(int length) {
		var builder = new StringBuilder();
		var buffer = new byte[1];
		for (var i = 0; i < length; i++) {
			// The seed '!' is in the rejected set, so the while loop always draws at least one
			// byte for each character.
			var c = '!';
			while ("!:;<=>?@[\\]^_`".Contains(c)) {
				randomGenerator.GetBytes(buffer);
				// 222 is 3 × 74, so bytes 0 to 221 fall evenly onto 74 codes. Bytes 222 to 255 are
				// thrown away and redrawn so no code is favoured.
				if (buffer[0] < 222) {
					// Codes run from 48 ('0') to 121 ('y'). For example, byte 17 gives 65 'A',
					// byte 80 gives 48 + 6 = 54 '6', and byte 10 gives 58 ':', which the loop
					// rejects and redraws.
					c = (char)(48 + buffer[0] % 74);
				}
			}
			builder.Append(c);
		}

		return builder.ToString();
	}
	/// <summary>
	/// On success it removes the stored anonymous credentials and login name, opens the login
	/// screen, and calls EndSession to reset the rest of the state. No error callback is passed to
	/// the service.
	/// </summary>
	public void DeleteAccount() {
		AccountsService.Delete(() => {
			SaveLoadManager.Instance.Delete(SaveLoadManager.SaveDataKey.AnonymousLogin);
			SaveLoadManager.Instance.Delete(SaveLoadManager.SaveDataKey.AnonymousPassword);
			Singleton<GameDataManager>.Instance.LoginName = null;
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Login);
			this.EndSession();}, null);
	}
	/// <summary>
	/// Logs in with the stored anonymous credentials, which are null when nothing was stored. After
	/// a session is returned it marks the player logged in and runs the full SynchronizeData chain.
	/// A retry reads the credentials again.
	/// </summary>
	public void LoginAnonymously(Action callback = null, Action errorCallback = null) {
		ignoreSessionInvalid = false;
		var login = new LoginData()
		{
			email_address = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin, null),
			password = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousPassword, null)
		};
		// The callback receives the session but does not store it here, unlike the Facebook path,
		// which sets SessionsService.CurrentSession itself.
		this.SessionsService.Login(login, (session) => {
			this.isLoggedIn = true;
			this.SynchronizeData(callback, errorCallback);
		} , (Exception error) => {
			this.HandleError(error, () => {
				this.LoginAnonymously(callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError);
		} );
	}
	/// <summary>
	/// Runs the post-login sync as a chain of actions. They are declared in reverse order because
	/// each one must exist before the action that calls it. Order at run time:
	/// CheckVersionSettings, forced GetTime, SynchronizeProfiles, SynchronizeInventory,
	/// GetMyMessages, SynchronizeFiles, SynchronizePlatformSpecificFiles, SynchronizeIAP,
	/// SynchronizeItemsPackages, SynchronizeAchievements, SynchronizeGachas, GetEnabledOauths, then
	/// SynchronizeFriends. Each step also moves the login loading bar forward. A failing step's
	/// cancel path runs errorCallback and the chain stops there.
	/// </summary>
	public void SynchronizeData(Action callback, Action errorCallback) {
		Debug.Log ("BelviniaManager SynchronizeData");
		// Cleared so that GetEnabledOauths, further down the chain, decides the value again from
		// the server's list of linked providers.
		FacebookEnabled = false;

		MenuScreen_Login.Instance.SetLoadingBarPercent (0f);
		// EndCallback is a multicast delegate: the bar is set to full first, then the caller's
		// callback runs, in the order the handlers were added.
		Action EndCallback = new Action(() => MenuScreen_Login.Instance.SetLoadingBarPercent (1f));
		EndCallback+=() =>
		{
			if (callback != null) {
				callback();
			}
		};
		// Last step. It registers for Android push, then syncs friends. Facebook friends are added
		// only if the Facebook SDK is logged in and GetEnabledOauths found a Facebook link.
		Action GetEnabledOauthsSuccess = new Action(() => {
			BootManager.Instance.RegisterAndroidPush();
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.9f);
			// FacebookEnabled here is the value GetEnabledOauths just set, because the flag was
			// cleared at the start of this sync.
			if(Singleton<FacebookManager>.Instance.IsLoggedIn && FacebookEnabled)
			{
				this.SynchronizeFriends(()=>{this.AddAllFacebookFriends(EndCallback, errorCallback);}, errorCallback);
			}
			else
			{
				this.SynchronizeFriends(EndCallback, errorCallback);
			}
		});

		Action SynchronizeGachasSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.8f);
			this.GetEnabledOauths(GetEnabledOauthsSuccess, errorCallback);});

		Action SynchronizeAchievementsSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.75f);
			this.SynchronizeGachas(SynchronizeGachasSuccess, errorCallback);
		});

		Action SynchronizeItemPackagesSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.7f);
			this.SynchronizeAchievements(SynchronizeAchievementsSuccess,errorCallback);
		});

		Action SynchronizeIAPSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.65f);
			this.SynchronizeItemsPackages(SynchronizeItemPackagesSuccess, errorCallback);});
		Action SynchronizeFilesPlatformSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.6f);
			this.SynchronizeIAP(SynchronizeIAPSuccess, errorCallback);
		});
		Action SynchronizeFilesSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.55f);
			this.SynchronizePlatformSpecificFiles(SynchronizeFilesPlatformSuccess, errorCallback);});

		Action<List<BelviniaMessageData>> GetMyMessagesSuccess = new Action<List<BelviniaMessageData>>((messages) => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.3f);
			this.SynchronizeFiles(SynchronizeFilesSuccess, errorCallback);
		});

		Action SynchronizeInventorySuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.2f);
			this.GetMyMessages(GetMyMessagesSuccess, errorCallback);});
		Action SynchronizeProfilesSuccess = new Action(() => {
			// A new account may have no profile yet; in that case SynchronizeProfiles goes through
			// CreateProfile, which sets CurrentProfile before calling back.
			if(CurrentProfile != null)
			{
				// The profile id is saved so later launches can read the last account that synced
				// on this device.
				SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.LastBelviniaId, CurrentProfile.ID);
				CyclingStarsProfile profile = new CyclingStarsProfile();
				profile.properties = new ProfileProperties();
				// Sends an update whose properties set is empty, with no callbacks. The chain does
				// not wait for its result before moving on.
				this.UpdateProfile(profile, null, null);
			}
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.1f);

			// createIfNeeded is true, so a profile that has no inventory_id yet gets an inventory
			// created and seeded during this step.
			this.SynchronizeInventory(SynchronizeInventorySuccess, errorCallback, true);});

		Action GetTimeSuccess = new Action(() => {
			MenuScreen_Login.Instance.SetLoadingBarPercent (0.05f);
			this.SynchronizeProfiles(SynchronizeProfilesSuccess, errorCallback);
		});

		// Clears any earlier time-resync state and its queued callbacks, then forces a fresh
		// GetTime so it is neither skipped nor queued behind an older request.
		Action ResetServerAndSyncData = new Action(() => {
			resynchronizingTime = false;
			getTimeInProgress = false;
			syncTimeCallbacks.Clear();
			syncTimeErrorCallbacks.Clear();
			this.GetTime(GetTimeSuccess, errorCallback, true);});

		// The version check runs first: a forced update popup stops the chain before any data is
		// read.
		this.CheckVersionSettings (ResetServerAndSyncData, errorCallback);
	}
	/// <summary>
	/// Has three cases. If Facebook is both linked and logged in, it succeeds only when the
	/// profile's FacebookId matches the SDK user; otherwise it logs out of Facebook and shows an
	/// error popup. If the SDK is not logged in, it logs in and calls itself again. If the SDK is
	/// logged in but no link is known, it links the account and writes FacebookId into the profile.
	/// </summary>
	public void EnableFacebookLogin(Action callback, Action errorCallback = null) {
		if(FacebookEnabled && Singleton<FacebookManager>.Instance.IsLoggedIn)
		{
			// This reads CurrentProfile.properties directly, so a profile with no properties
			// object would throw here.
			if(CurrentProfile != null && CurrentProfile.properties.FacebookId == Singleton<FacebookManager>.Instance.GetUserId())
			{
				if (callback != null) {
					callback();
				}
			}
			else
			{
				// The mismatched Facebook session is dropped before the popup appears. Dismissing
				// the popup runs errorCallback.
				Singleton<FacebookManager>.Instance.Logout(null);
				MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
				var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
				notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error,Localization.Get("FACEBOOK_ACCOUNT_ERROR"),Localization.Get("FACEBOOK_ACCOUNT_ERROR_DESCRIPTION"), null, errorCallback);
			}
		}
		else
		{
			if(!Singleton<FacebookManager>.Instance.IsLoggedIn)
			{
				Singleton<FacebookManager>.Instance.Login(()=>{
					// After the SDK login, the recursive call takes the first or third case. Its
					// callback then syncs friends and adds Facebook friends before the caller's
					// callback runs.
					this.EnableFacebookLogin(()=>{this.SynchronizeFriends(()=>{this.AddAllFacebookFriends(callback, errorCallback);}, errorCallback);}, errorCallback); },
					(string error) => {if(errorCallback != null){errorCallback();}});
			}
			else
			{
				// The provider name is passed as "Facebook" here, while GetEnabledOauths compares
				// provider_name against "facebook".
				this.OAuthService.EnableAuthorization(
					"Facebook",
					Singleton<FacebookManager>.Instance.GetUserId(),
					Singleton<FacebookManager>.Instance.GetAccessToken(),
					(OAuthAccount OAuthAccount) => {
						((CyclingStarsProfile)ProfilesService.CurrentProfile).properties.FacebookId = Singleton<FacebookManager>.Instance.GetUserId();

						// The update carries only FacebookId, so the other profile properties are
						// not sent in this request.
						CyclingStarsProfile profile = new CyclingStarsProfile();
						profile.properties = new ProfileProperties();
						profile.properties.FacebookId = Singleton<FacebookManager>.Instance.GetUserId();
						// On success FacebookId is set again on the service's current profile. On
						// failure it is cleared there, so the local profile does not show a link
						// that was not saved.
						this.UpdateProfile(profile, () => {
							((CyclingStarsProfile)ProfilesService.CurrentProfile).properties.FacebookId = Singleton<FacebookManager>.Instance.GetUserId();
							if (callback != null) {
								callback();
							}
						}, () => {
							((CyclingStarsProfile)ProfilesService.CurrentProfile).properties.FacebookId = null;
							if (errorCallback != null) {
								errorCallback();
							}
						});
						// Set straight after the profile update is started, without waiting for
						// its result.
						FacebookEnabled = true;
					},
					(Exception error) => {
						// An InvalidOperationException from the link call gets no retry: the SDK
						// is logged out and the same account error popup is shown.
						if (error is Belvinia.InvalidOperationException) {
							Singleton<FacebookManager>.Instance.Logout(() => {
								MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
								var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
								notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error,Localization.Get("FACEBOOK_ACCOUNT_ERROR"),Localization.Get("FACEBOOK_ACCOUNT_ERROR_DESCRIPTION"), null, errorCallback); });
						}
						else {
							this.HandleError(error, () => { this.EnableFacebookLogin(callback, errorCallback); },
								errorCallback, BelviniaErrorLevel.BlockingError);
						}
					}
					);
			}
		}
	}
	/// <summary>
	/// Removes the Facebook OAuth link and clears FacebookEnabled only after the server accepts.
	/// Failures show a blocking retry popup.
	/// </summary>
	public void DisableFacebookLogin(Action callback, Action errorCallback = null) {
		this.OAuthService.DisableAuthorization("Facebook",
			() => { FacebookEnabled = false; if (callback != null) { callback(); } },
			(Exception error) => { this.HandleError(error, () => { this.DisableFacebookLogin(callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError); });
	}
	/// <summary>
	/// Scans the providers linked to this account. A "facebook" entry sets FacebookEnabled. When
	/// the logged-in SDK user matches that entry and the profile lacks that FacebookId, it writes
	/// the id to the server before calling back. An empty or null list goes straight to callback.
	/// </summary>
	public void GetEnabledOauths(Action callback, Action errorCallback = null) {
		this.OAuthService.GetMyEnabledProviders(
			(OAuthAccount[] oauthList) => {
				if(oauthList != null && oauthList.Length > 0)
				{
					for (int i = 0; i < oauthList.Length; i++) {
						if(oauthList[i].provider_name == "facebook")
						{
							FacebookEnabled = true;
							if(Singleton<FacebookManager>.Instance.IsLoggedIn &&
							   Singleton<FacebookManager>.Instance.GetUserId() == oauthList[i].user_id)
							{
								// CurrentProfile must already be loaded here. In SynchronizeData
								// this runs after SynchronizeProfiles, which sets it.
								if(string.IsNullOrEmpty(CurrentProfile.properties.FacebookId) || CurrentProfile.properties.FacebookId != Singleton<FacebookManager>.Instance.GetUserId())
								{
									CyclingStarsProfile profile = new CyclingStarsProfile();
									profile.properties = new ProfileProperties();
									profile.properties.FacebookId = Singleton<FacebookManager>.Instance.GetUserId();
									this.UpdateProfile(profile, () => {
										CurrentProfile.properties.FacebookId = Singleton<FacebookManager>.Instance.GetUserId();
										if (callback != null) {
											callback();
										}
									}, errorCallback);
									// Returns early so the callback at the end does not also run;
									// here the callback fires only from the profile update's
									// success.
									return;
								}
							}
						}
					}
					Debug.LogWarning("FacebookEnabled = "+FacebookEnabled);
				}
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => { this.HandleError(error, () => { this.GetEnabledOauths(callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError); }
			);
	}
	/// <summary>
	/// Makes sure the SDK is logged in, calling itself again after login, then logs into the
	/// backend with the Facebook token. On success it stores the session and runs SynchronizeData.
	/// IllegalAccessException goes to the anonymous-account flows below; other errors show a
	/// blocking retry popup.
	/// </summary>
	public void LoginWithFacebook(Action callback, Action errorCallback = null) {
		ignoreSessionInvalid = false;
		if(!Singleton<FacebookManager>.Instance.IsLoggedIn)
		{
			Singleton<FacebookManager>.Instance.Login(()=> { this.LoginWithFacebook(callback, errorCallback); },
			                         (string error) => {if(errorCallback != null){errorCallback();}});
		}
		else
		{
			this.OAuthService.LogIn(
				"Facebook",
				Singleton<FacebookManager>.Instance.GetUserId(),
				Singleton<FacebookManager>.Instance.GetAccessToken(),
				false,
				(Session session) => {
					// The session from the OAuth login becomes the current one, so later requests
					// run under it.
					this.SessionsService.CurrentSession = session;
					this.isLoggedIn = true;

					this.SynchronizeData(callback, errorCallback);
				},
				(Exception error) => {
					if(error is IllegalAccessException) {
						// With no stored anonymous login, the login name panel is shown. Its
						// action creates an anonymous account, logs in and then links Facebook to
						// it.
						if(string.IsNullOrEmpty(SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin, string.Empty)))
						{
							MenuScreen_Login.Instance.LoginAction = () => {this.CreateAnonymousAccount(()=>{ this.LoginAnonymously(()=>{ this.EnableFacebookLogin(callback, errorCallback);}, errorCallback);}, errorCallback); };
							MenuScreen_Login.Instance.ShowLoginNamePanel();
						}
						else
						{
							// With stored credentials, it logs in anonymously first; that login
							// runs the full SynchronizeData, which sets FacebookEnabled from the
							// server's provider list.
							this.LoginAnonymously(()=>{ 
								if(!this.FacebookEnabled)
								{
									this.EnableFacebookLogin(callback, errorCallback);
								}
								else
								{
									this.SessionsService.Logout();
									// Blanking AnonymousLogin makes CreateAnonymousAccount's
									// stored-login check fail, so a fresh account is created
									// rather than the existing one being reused, and Facebook is
									// then linked to it.
									MenuScreen_Login.Instance.LoginAction = () => {SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AnonymousLogin, string.Empty); this.CreateAnonymousAccount(()=>{ this.LoginAnonymously(()=>{ this.EnableFacebookLogin(callback, errorCallback);}, errorCallback);}, errorCallback); };
									MenuScreen_Login.Instance.ShowLoginNamePanel();
								}
							}, errorCallback);
						}
					}
					else {
						this.HandleError(error, () => { this.LoginWithFacebook(callback, errorCallback); },
							errorCallback, BelviniaErrorLevel.BlockingError);
					}
				}
				);
		}
	}
	#endregion
	#region Profile
	/// <summary>
	/// Loads the account's profiles and adopts the first one. When there are none it creates one.
	/// The profile is stored both on the service and in CurrentProfile, and its id becomes the
	/// analytics user id.
	/// </summary>
	public void SynchronizeProfiles(Action callback = null, Action errorCallback = null) {
		this.ProfilesService.Get<CyclingStarsProfile>(
			profiles => {
				// A zero-length result is treated as a new account, so CreateProfile takes over
				// the callbacks.
				if (profiles.Length == 0) {
					CreateProfile(callback, errorCallback);
				}
				else 
				{
					// Only the first profile is used when several come back.
					this.ProfilesService.CurrentProfile = profiles[0];
					this.CurrentProfile = (CyclingStarsProfile)this.ProfilesService.CurrentProfile;
					AnalyticsEvent.userID = CurrentProfile.id;
					if (callback != null) {
						callback();
					}
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.SynchronizeProfiles(callback, errorCallback); },
					errorCallback, BelviniaErrorLevel.BlockingError);
			}
			);
	}
	/// <summary>
	/// Needs synced server time because it writes date defaults; without it errorCallback runs at
	/// once. Without a login name it shows the name panel, whose action calls this method again.
	/// Otherwise it fills default properties and creates the profile on the server.
	/// </summary>
	public void CreateProfile(Action callback = null, Action errorCallback = null) {
		if (ServerTime.IsUpdated) {
			var profile = CyclingStarsProfile.CreateWithAllSubobjectsInitialized();
			if(string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.LoginName))
			{
				MenuScreen_Login.Instance.LoginAction = () => { this.CreateProfile(callback, errorCallback); };
				MenuScreen_Login.Instance.ShowLoginNamePanel();
			}
			else
			{
				profile.name = Singleton<GameDataManager>.Instance.LoginName;

				//set Default values 
				profile.properties.Add("CardsCollection", "");


				profile.properties.Add("StagesProgression", "");
				profile.properties.Add("RacesProgression", "");

				profile.properties.Add("TournamentTag", "");
				profile.properties.Add("OldTournamentTag", "");

				// Both EnergyRefillDate and DailyCoupon start two days before server time. For
				// example, if ServerTime.Now is 10:00 on the 15th, both are stored as 10:00 on the
				// 13th in round-trip "O" format.
				DateTime d = ServerTime.Now.AddDays (-2);
				string DateAsISO8601String = d.ToString ("O");
				profile.properties.Add("EnergyRefillDate", DateAsISO8601String);

				profile.properties.Add("TotalHonorPoints", "0");

				// Reuses the string from two days back, while DailyReward below is set to the
				// current server time.
				profile.properties.Add("DailyCoupon", DateAsISO8601String);
				d = ServerTime.Now;
				DateAsISO8601String = d.ToString ("O");
				profile.properties.Add("DailyReward",DateAsISO8601String);

				profile.properties.Add("TutoProgress","0");

				// The Facebook id is added only when the SDK is logged in when the profile is
				// created.
				if(Singleton<FacebookManager>.Instance.IsLoggedIn)
				{
					profile.properties.Add("FacebookId",Singleton<FacebookManager>.Instance.GetUserId());
				}

				// On success only this.CurrentProfile and the analytics id are set here. A failure
				// shows a blocking retry popup that builds the profile again from scratch.
				ProfilesService.Create<CyclingStarsProfile>(
					profile,
					(newProfile) => { 
						this.CurrentProfile = newProfile;
						AnalyticsEvent.userID = CurrentProfile.id;
						if (callback != null) {
						callback();
					}},
					(Exception error) => {
						this.HandleError(error, () => { this.CreateProfile(callback, errorCallback); },
							errorCallback, BelviniaErrorLevel.BlockingError); },
					true);
			}
		} else {
			if (errorCallback != null) {
				errorCallback ();
			}
		}
	}
	/// <summary>
	/// Sends the service's whole current profile. The service takes the error handler before the
	/// success callback, which is the reverse of this method's parameters.
	/// </summary>
	public void UpdateProfile(Action callback = null, Action errorCallback = null) {
		this.ProfilesService.Update<CyclingStarsProfile>(
			(CyclingStarsProfile)this.ProfilesService.CurrentProfile,
			(Exception error) => { this.HandleError(error,
				() => { this.UpdateProfile(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); },
			callback
			);
	}
	/// <summary>
	/// Sends a partial profile built by the caller. errorLevel decides how failures are shown, and
	/// a retry re-sends the same profile object.
	/// </summary>
	public void UpdateProfile(CyclingStarsProfile profile, Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError) {
		this.ProfilesService.Update(
			profile,
			(Exception error) => { this.HandleError(error,
				() => { this.UpdateProfile(profile, callback, errorCallback); }, errorCallback, errorLevel); },
			callback
			); 
	}

	/// <summary>
	/// When offline it calls back without contacting the server. Online failures default to
	/// SilentError, so with no popup they just run errorCallback, unless HandleError raises the
	/// level for the exception type.
	/// </summary>
	public void UpdatePlayerTutorialProgress(Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.SilentError) {
		if(Singleton<GameDataManager>.Instance.IsOffline)
		{
			if (callback != null) { callback(); }
		}
		else
		{
			Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
			profile.properties = new ProfileProperties();
			profile.properties.TutoProgress = Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression.ToString();
			UpdateProfile(profile, () => { if (callback != null) { callback(); } }, () => { if (errorCallback != null) { errorCallback(); } }, errorLevel);
		}
	}

	/// <summary>
	/// Same pattern as the tutorial update, but failures use UpdateProfile's default BlockingError
	/// popup.
	/// </summary>
	public void UpdatePlayerTotalHonorPoints(Action callback = null, Action errorCallback = null) {
		if(Singleton<GameDataManager>.Instance.IsOffline)
		{
			if (callback != null) { callback(); }
		}
		else
		{

			Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
			profile.properties = new ProfileProperties();
			profile.properties.TotalHonorPoints = Singleton<GameDataManager>.Instance.PlayerData.TotalHonorPoints.ToString();
			UpdateProfile(profile, () => { if (callback != null) { callback(); } }, () => { if (errorCallback != null) { errorCallback(); } });
		}
	}
	/// <summary>
	/// Serializes the card collection and checks it before anything is saved. An invalid string is
	/// reported to analytics with a stack trace, and the collection goes back to the last string
	/// the server accepted. A valid string is sent along with the leader card, or only recorded
	/// locally when offline.
	/// </summary>
	public void UpdatePlayerCardCollection(Action callback = null, Action errorCallback = null) {
		string cardCollection = Singleton<GameDataManager>.Instance.PlayerData.CardCollectionToServerString();
		// A valid string is the only one that is ever recorded as the server-accepted collection.
		if(Singleton<GameDataManager>.Instance.PlayerData.IsCardCollectionServerStringValid(cardCollection))
		{
			// Offline, the string is taken as accepted at once, so later rollbacks return to it.
			if(Singleton<GameDataManager>.Instance.IsOffline)
			{
				Singleton<GameDataManager>.Instance.PlayerData.UpdateCurrentServerCardCollectionString(cardCollection);
				if (callback != null) { callback(); }
			}
			else
			{
				Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
				profile.properties = new ProfileProperties();
				profile.properties.CardsCollection = cardCollection;
				// The leader card is the first card of the deck, so the deck must hold at least
				// one card here.
				profile.properties.LeaderCard = Singleton<GameDataManager>.Instance.PlayerData.Deck.Cards[0].ToServerString();
				// On success the string becomes the server-accepted collection. On failure, once
				// the popup is cancelled, the profile's CardsCollection and PlayerData both go
				// back to the last accepted string before errorCallback runs.
				UpdateProfile(profile, () => { Singleton<GameDataManager>.Instance.PlayerData.UpdateCurrentServerCardCollectionString(cardCollection); if (callback != null) { callback(); } }, () => { ((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["CardsCollection"] = Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerCardCollectionString(); Singleton<GameDataManager>.Instance.PlayerData.RollbackCardCollection(); if (errorCallback != null) { errorCallback(); } } , BelviniaErrorLevel.BlockingError); 
			}
		}
		else
		{
			// The stack trace is sent with the analytics event so the call that produced the bad
			// collection can be traced.
			System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
			AnalyticsEvent.Create("error_update_card_collection").SetParam("cards_collection", cardCollection).SetParam("rolledback_collection", Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerCardCollectionString()).SetParam("stack_trace", stackTrace.ToString()).Send();
			((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["CardsCollection"] = Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerCardCollectionString();
			Singleton<GameDataManager>.Instance.PlayerData.RollbackCardCollection();
			if (errorCallback != null) { errorCallback(); }
		}
	}

	/// <summary>
	/// Reads the raw property stored on the service's current profile, which the rollback paths
	/// reset to the last accepted string.
	/// </summary>
	public string GetPlayerCardCollectionString() {
		return (string)((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["CardsCollection"];
	}

	/// <summary>
	/// Same success and rollback pattern as the card collection, but without validation or an
	/// offline shortcut.
	/// </summary>
	public void UpdatePlayerStageProgression(Action callback = null, Action errorCallback = null) {
		string stageSc = Singleton<GameDataManager>.Instance.PlayerData.StageProgressionToServerString();

		Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
		profile.properties = new ProfileProperties();
		profile.properties.StagesProgression = stageSc;
		UpdateProfile(profile, () => { Singleton<GameDataManager>.Instance.PlayerData.UpdateCurrentServerStageProgressionString(stageSc); if (callback != null) { callback(); } }, () => { ((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["StagesProgression"] = Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerStageProgressionString(); Singleton<GameDataManager>.Instance.PlayerData.RollbackStageProgression(); if (errorCallback != null) { errorCallback(); } } , BelviniaErrorLevel.BlockingError);
	}

	public string GetPlayerStageProgressionString() {
		return (string)((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["StagesProgression"];
	}

	public void UpdatePlayerRaceProgression(Action callback = null, Action errorCallback = null) {
		string raceSc = Singleton<GameDataManager>.Instance.PlayerData.RaceProgressionToServerString();

		Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
		profile.properties = new ProfileProperties();
		profile.properties.RacesProgression = raceSc;
		UpdateProfile(profile, () => { Singleton<GameDataManager>.Instance.PlayerData.UpdateCurrentServerRaceProgressionString(raceSc); if (callback != null) { callback(); } }, () => { ((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["RacesProgression"] = Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerRaceProgressionString(); Singleton<GameDataManager>.Instance.PlayerData.RollbackRaceProgression(); if (errorCallback != null) { errorCallback(); } } , BelviniaErrorLevel.BlockingError);
	}

	public string GetPlayerRaceProgressionString() {
		return (string)((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["RacesProgression"];
	}

	/// <summary>
	/// The local profile gets the new tags only after the server accepts them. On failure the local
	/// tags stay as they were.
	/// </summary>
	public void UpdateTournamentInfo(string currentTournament, string oldTournament, Action callback = null, Action errorCallback = null){

		Belvinia.CyclingStarsProfile profile = new CyclingStarsProfile();
		profile.properties = new ProfileProperties();
		profile.properties.TournamentTag = currentTournament;
		profile.properties.OldTournamentTag = oldTournament;
		UpdateProfile(profile, () => { ((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["TournamentTag"] = currentTournament;
										((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["OldTournamentTag"] = oldTournament; 
										if (callback != null) { callback(); } }, 
						() => { if (errorCallback != null) { errorCallback(); } } , 
						BelviniaErrorLevel.BlockingError);
	}

	/// <summary>
	/// Like UpdateTournamentInfo, but only the old tournament tag is sent and updated.
	/// </summary>
	public void UpdateOnlyOldTournamentInfo(string oldTournament, Action callback = null, Action errorCallback = null){
		CyclingStarsProfile profile = new CyclingStarsProfile();
		profile.properties = new ProfileProperties();
		profile.properties.OldTournamentTag = oldTournament;
		UpdateProfile(profile, () => { ((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["OldTournamentTag"] = oldTournament; 
			if (callback != null) { callback(); } }, 
			() => { if (errorCallback != null) { errorCallback(); } } , 
			BelviniaErrorLevel.BlockingError);
	}

	/// <summary>
	/// Needs synced server time. Without it, it queues a retry on the time resync. It stores the
	/// current server time as the energy refill date on the server, on the local profile and in
	/// PlayerData.
	/// </summary>
	public void UpdateEnergyRefillTime(Action callback = null, Action errorCallback = null) {
		if (ServerTime.IsUpdated) {
			DateTime lastDate = DateTime.ParseExact((string)((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["EnergyRefillDate"], "O", CultureInfo.InvariantCulture);

			// Formatting and parsing with "O" round-trips the time, so the string sent matches the
			// one later stored locally.
			DateTime serverTime = DateTime.ParseExact(ServerTime.Now.ToString("O"), "O", CultureInfo.InvariantCulture);

			string strDate = serverTime.ToString ("O");

			CyclingStarsProfile profile = new CyclingStarsProfile();
			profile.properties = new ProfileProperties();
			profile.properties.EnergyRefillDate = strDate;
			UpdateProfile(profile,
				() => { 
					((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["EnergyRefillDate"] = strDate;
					Singleton<GameDataManager>.Instance.PlayerData.UpdateEnergyRefillDate(strDate);
					if (callback != null) {
						callback (); 
					}
				},
				() => { 
					if (errorCallback != null) {
						errorCallback (); 
					}
				},
				BelviniaErrorLevel.BlockingError);
		} else {
			// Only a success callback is queued. If the player cancels the resync popup, the
			// session ends without this caller's errorCallback running.
			ResynchTime (() => {UpdateEnergyRefillTime (callback, errorCallback);});
		}
	}

	/// <summary>
	/// Same flow as the energy date, but the server time is written to the DailyReward property and
	/// PlayerData's daily reward date.
	/// </summary>
	public void UpdateDailyRewardTime(Action callback = null, Action errorCallback = null) {
		if (ServerTime.IsUpdated) {
			DateTime serverTime = DateTime.ParseExact(ServerTime.Now.ToString("O"), "O", CultureInfo.InvariantCulture);
			string strDate = serverTime.ToString ("O");

			CyclingStarsProfile profile = new CyclingStarsProfile();
			profile.properties = new ProfileProperties();
			profile.properties.DailyReward = strDate;
			UpdateProfile(profile, () => { 
					((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["DailyReward"] = strDate;
								Singleton<GameDataManager>.Instance.PlayerData.UpdateDailyRewardDate(strDate);
					if (callback != null) {
						callback (); 
					}
				}, 
				() => { 
					if (errorCallback != null) {
						errorCallback (); 
					}
				}, 
				BelviniaErrorLevel.BlockingError);
		} else {
			// A plain Exception keeps the NoNetworkError level in HandleError, which queues the
			// retry on a time resync.
			HandleError(new Exception(), () => {UpdateDailyRewardTime(callback, errorCallback); }, errorCallback , BelviniaErrorLevel.NoNetworkError);
		}
	}

	public void UpdateDailyCouponTime(Action callback = null, Action errorCallback = null) {
		if (ServerTime.IsUpdated) {
			DateTime serverTime = DateTime.ParseExact(ServerTime.Now.ToString("O"), "O", CultureInfo.InvariantCulture);
			string strDate = serverTime.ToString ("O");

			CyclingStarsProfile profile = new CyclingStarsProfile();
			profile.properties = new ProfileProperties();
			profile.properties.DailyCoupon = strDate;
			UpdateProfile(profile, () => { 
					((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["DailyCoupon"] = strDate;
					Singleton<GameDataManager>.Instance.PlayerData.UpdateDailyCouponDate(strDate);
					if (callback != null) {
						callback (); 
					}
				}, 
				() => { 
					if (errorCallback != null) {
						errorCallback (); 
					}
				}, 
				BelviniaErrorLevel.BlockingError);
		} else {
			HandleError(new Exception(), () => {UpdateDailyCouponTime(callback, errorCallback); }, errorCallback , BelviniaErrorLevel.NoNetworkError);
		}
	}
	#endregion

	#region Friends

	/// <summary>
	/// Looks up profiles for at most the first 50 friend entries, with duplicate ids removed,
	/// limited to this application's profiles. The result replaces FriendProfileList. For example,
	/// 60 friends send 50 lookups, or fewer if some of those 50 share an id.
	/// </summary>
	public void GetFriendsProfile(Friend[] friends, Action callback, Action errorCallback) {
		var criteria = new Criteria();
		criteria.Filters["application_id"] = new Criteria.Filter() { Value = Settings.ApplicationID };
		Debug.Log ("GetFriendsProfile number = "+friends.Length);

		List<string> friendsId = new List<string>();
		// Only the first 50 entries are considered; the rest are not looked up.
		if(friends.Length > 50)
		{
			for (int i = 0; i < 50; i++) {
				if(!friendsId.Contains(friends[i].element_id))
				friendsId.Add(friends[i].element_id);
			}
		}
		else
		{
			for (int i = 0; i < friends.Length; i++) {
				if(!friendsId.Contains(friends[i].element_id))
				friendsId.Add(friends[i].element_id);
			}
		}
		// The filter value is the whole id list, so all profiles come back from one request.
		criteria.Filters["id"] = new Criteria.Filter() { Value = friendsId };
		
		ProfilesService.Get<CyclingStarsProfile>(
			criteria,
			(profiles) => {
				FriendProfileList = profiles;
				if(callback!= null)
				{
					callback.Invoke();
				}
			},
			(Exception error) => {
			this.HandleError(error, () => { this.GetFriendsProfile(friends, callback, errorCallback); }
		         , errorCallback, BelviniaErrorLevel.BlockingError); }
			);
	}

	/// <summary>
	/// Fetches generic profiles by id for this application and passes each to
	/// GameDataManager.AddAnonymousFriend. A null result still runs callback.
	/// </summary>
	public void GetAnonymousFriendsProfile(List<string>  friendsId, Action callback, Action errorCallback) {
		var criteria = new Criteria();
		criteria.Filters["application_id"] = new Criteria.Filter() { Value = Settings.ApplicationID };
		criteria.Filters["id"] = new Criteria.Filter() { Value = friendsId };
		
		ProfilesService.Get<Belvinia.Entities.Profile>(
			criteria,
			(profiles) => {
			// A null profile array adds nothing and still counts as success.
			if(profiles != null)
			{
				for (int i = 0; i < profiles.Length; i++) {
					Singleton<GameDataManager>.Instance.AddAnonymousFriend(profiles[i]);
				}
			}
			if(callback!= null)
			{
				callback.Invoke();
			}
		},
		(Exception error) => {
			this.HandleError(error, () => { this.GetAnonymousFriendsProfile(friendsId, callback, errorCallback); }
		                 , errorCallback, BelviniaErrorLevel.BlockingError); }
		);
	}


	#endregion
	#region Inventory

	/// <summary>
	/// Works only when the current profile holds a non-empty inventory_id. It fetches the inventory
	/// and stores it as CurrentInventory. An empty inventory early in the tutorial gets starting
	/// currencies. A null result shows a blocking retry popup. With no inventory_id, an inventory
	/// is created only when createIfNeeded is set.
	/// </summary>
	public void SynchronizeInventory(Action callback = null, Action errorCallback = null, bool createIfNeeded = false) {
		if (((CyclingStarsProfile)ProfilesService.CurrentProfile).properties.ContainsKey("inventory_id") && !string.IsNullOrEmpty((string)((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["inventory_id"])) {
			this.InventoryService.GetMyInventory(
				(Inventory.ItemsCollection inventory) => {
					if (inventory != null) {
						this.CurrentInventory = inventory;
						// An inventory with no values counts as empty even though the server
						// returned an object.
						if (inventory.Values.Count == 0) {
							Debug.Log("Empty inventory");
							// Only players before the GamePlay_2 tutorial step get starting
							// currencies. Later players with an empty inventory are left as they
							// are.
							if(CurrentProfile != null && CurrentProfile.properties != null && Convert.ToInt32(CurrentProfile.properties.TutoProgress) < (int)PlayerData.TutorialState.GamePlay_2)
							{
								Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
								newInventory["C_ENERGY"] = 0;
								newInventory["C_GEM"] = 0;
								newInventory["C_GOLD"] = 500;
								// Starting currencies are 0 energy, 0 gems and 500 gold. They go
								// through AddItemsToMyInventory so the local copy changes only
								// after the server accepts them.
								this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
							}
							else
							{
							if (callback != null) {
									callback();
								}
							}
						}
						else
						{
							Debug.Log("Inventory retrieved");
							if (callback != null) {
								callback();
							}
						}
					}
					else {
						// A null inventory is handled like a request error, with a blocking retry
						// popup.
						HandleError(new Exception(), () => {
							SynchronizeInventory(callback, errorCallback, createIfNeeded); }, errorCallback, BelviniaErrorLevel.BlockingError);
					}
				},
				(Exception error) =>{ 
					HandleError(error, () => {
						SynchronizeInventory(callback, errorCallback, createIfNeeded); }, errorCallback, BelviniaErrorLevel.BlockingError); }
			);
		}
		else if (createIfNeeded) {
			// Creating the inventory also runs the callbacks.
			CreateInventory(callback, errorCallback);
		}
	}
	/// <summary>
	/// Creates an empty server inventory for the current profile, starts an empty local copy, saves
	/// the new inventory's relation_id into the profile's inventory_id, and then seeds the same
	/// starting currencies as SynchronizeInventory.
	/// </summary>
	public void CreateInventory(Action callback = null, Action errorCallback = null) {
		this.InventoryService.CreateEmptyInventory(
			this.ProfilesService.CurrentProfile.id,
			(Inventory inventory) => {
				this.CurrentInventory = new Inventory.ItemsCollection();
				((CyclingStarsProfile)this.ProfilesService.CurrentProfile).properties["inventory_id"] = inventory.relation_id;
				// The profile update runs before seeding so that inventory_id is saved on the
				// server first; a later SynchronizeInventory then finds the inventory.
				this.UpdateProfile(() => {
					Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
					newInventory["C_ENERGY"] = 0;
					newInventory["C_GEM"] = 0;
					newInventory["C_GOLD"] = 500;
					this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
				}, errorCallback);
			},
			(Exception error) => {
				this.HandleError(error, () => {
					this.CreateInventory(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
		);
	}
	/// <summary>
	/// This helper and the next two each add currency under a fresh idempotency key, so a retry of
	/// the same request reuses that key.
	/// </summary>
	public void AddGoldToInventory(UInt32 amount, Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
		newInventory["C_GOLD"] = amount;
		this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
	}
	public void AddGemToInventory(UInt32 amount, Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
		newInventory["C_GEM"] = amount;
		this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
	}
	public void AddGoldAndGemToInventory(UInt32 goldAmount,  UInt32 gemAmount, Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
		newInventory["C_GOLD"] = goldAmount;
		newInventory["C_GEM"] = gemAmount;
		this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
	}
	/// <summary>
	/// Sends an add request and updates the local copy only after the server confirms. Each call
	/// carries an idempotency key; one is generated when the caller gives none. A first-time key
	/// gets a tracking entry, and a retry with the same key raises its count. A failure goes to
	/// HandleError with the key, so a precondition failure can be settled by re-reading the
	/// inventory.
	/// </summary>
	public void AddItemsToMyInventory(Inventory.ItemsCollection items, Action callback = null, Action errorCallback = null, int idemPotency = 0, bool useIdemPotency = false) {
		// Null or empty input needs no server call and counts as success.
		if (items == null || items.Count == 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		// After this check every request carries a key, and HandleError's retry passes the same
		// key and flag back in.
		if (!useIdemPotency) {
			useIdemPotency = true;
			idemPotency = GetIdemPotency();
		}
		// Example: with C_GOLD at 500 and 100 gold added, the entry records initialValue 500 and
		// expectedValue 600 for C_GOLD. A key that CurrentInventory lacks records initialValue 0
		// and expectedValue equal to the amount added. CurrentInventory must not be null here.
		if (!idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency)) {
			var info = new IdemPotencyInventoryInfo();
			info.idemPotency = idemPotency;
			info.callback = callback;
			info.errorCallback = errorCallback;
			foreach (var key in items.Keys) {
				if (CurrentInventory.ContainsKey(key)) {
					info.inventoryKey = key;
					info.expectedValue = CurrentInventory[key] + items[key];
					info.initialValue = CurrentInventory[key];
				}
				else {
					info.inventoryKey = key;
					info.expectedValue = items[key];
					info.initialValue = 0;
				}
				// Only the first key the collection yields is tracked, so a multi-item add is
				// verified on that one item alone.
				break;
			}
			info.done = false;
			info.count = 1;
			idemPotencyInventoryInfoDictionary[idemPotency] = info;
		}
		else {
			// A retry reaches this branch: the first request may still be pending, so the count
			// tracks both calls.
			idemPotencyInventoryInfoDictionary[idemPotency].count += 1;
		}
		InventoryService.AddItemsToMyInventory(
			items,
			(bool success) => {
				// Only the first completion for a key changes the inventory and runs callbacks. A
				// later completion, or one arriving after the idempotency check has settled the
				// key, only logs.
				if (idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency) &&
					!idemPotencyInventoryInfoDictionary[idemPotency].done) {
					idemPotencyInventoryInfoDictionary[idemPotency].done = true;
					if (success) {
							// Each item is added on top of its current count; a label missing from
							// the local copy starts at the amount added.
							foreach (var key in items.Keys) {
								if (CurrentInventory.ContainsKey(key)) {
									CurrentInventory[key] += items[key];
								} else {
									CurrentInventory[key] = items[key];
								}
							}
						Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
						
						if (callback != null) {
							callback();
						}
					}
					else {
						if (errorCallback != null) {
							errorCallback();
						}
					}
				} else {
					// This log also fires when EndSession has cleared the dictionary while a
					// request was still pending.
					Debug.LogError("Add items Idem Potency callbacks already done in error");
				}
				// Runs on every completion, duplicates included, so the count taken by this call
				// is given back.
				RemoveIdemPotencyInfoFromDict(idemPotency);
			},
			(Exception error) => {
				// The retry reuses items, callbacks and key. The key passed to HandleError lets a
				// PreconditionFailedException find this tracking entry.
				HandleError(error, () => {
					this.AddItemsToMyInventory(items, callback, errorCallback, idemPotency, useIdemPotency); }, errorCallback, BelviniaErrorLevel.BlockingError, idemPotency); },
			null, idemPotency, useIdemPotency
			);
	}
	/// <summary>
	/// Same idempotency flow as AddItemsToMyInventory, but the server request removes items, and
	/// local counts are lowered and floored at zero.
	/// </summary>
	public void RemoveItemsFromMyInventory(Inventory.ItemsCollection items, Action callback = null, Action errorCallback = null, int idemPotency = 0, bool useIdemPotency = false) {
		if (items == null || items.Count == 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		if (!useIdemPotency) {
			useIdemPotency = true;
			idemPotency = GetIdemPotency();
		}
		if (!idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency)) {
			var info = new IdemPotencyInventoryInfo();
			info.idemPotency = idemPotency;
			info.callback = callback;
			info.errorCallback = errorCallback;
			foreach (var key in items.Keys) {
				if (CurrentInventory.ContainsKey(key)) {
					info.inventoryKey = key;
					// The subtraction is done in int and stored in a uint. Example: C_GEM 5 minus
					// 8 gives -3, stored as a large uint whose int reading is -3 again, so the
					// check below sets the expected value to 0.
					info.expectedValue = (uint)((int)CurrentInventory[key] - (int)items[key]);
					if((int)info.expectedValue < 0)
					{
						info.expectedValue = 0;
					}
					info.initialValue = CurrentInventory[key];
				}
				else {
					info.inventoryKey = key;
					info.expectedValue = items[key];
					info.initialValue = 0;
				}
				break;
			}
			info.done = false;
			info.count = 1;
			idemPotencyInventoryInfoDictionary[idemPotency] = info;
		}
		else {
			idemPotencyInventoryInfoDictionary[idemPotency].count += 1;
		}
		InventoryService.RemoveItemsFromMyInventory(
			items,
			(bool success) => {
				if (idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency) &&
					!idemPotencyInventoryInfoDictionary[idemPotency].done) {
					idemPotencyInventoryInfoDictionary[idemPotency].done = true;
					if (success) {
							foreach (var key in items.Keys) {
								if (CurrentInventory.ContainsKey(key)) {
									// Each key is floored at 0 the same way. Keys missing from the
									// local copy are left missing.
									int newValue = (int)CurrentInventory[key] - (int)items[key];
									if(newValue < 0)
									{
										newValue = 0;
									}
									CurrentInventory[key] = (uint)newValue;
								}
							}
						Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
						if (callback != null) {
							callback();
						}
					}
					else {
						if (errorCallback != null) {
							errorCallback();
						}
					}
				} else {
					Debug.LogError("Remove items Idem Potency callbacks already done in error");
				}
				RemoveIdemPotencyInfoFromDict(idemPotency);
			},
			(Exception error) =>{
				HandleError(error, () => {
					this.RemoveItemsFromMyInventory(items, callback, errorCallback, idemPotency, useIdemPotency); }, errorCallback, BelviniaErrorLevel.BlockingError, idemPotency); },
			null, idemPotency, useIdemPotency
			);
	}

	/// <summary>
	/// Adds positive energy and then stamps the refill time. Zero or negative energy stamps the
	/// refill time without touching the inventory.
	/// </summary>
	public void AddEnergyToInventory(int energy, Action callback = null, Action errorCallback = null) {
		if (energy > 0) {
			Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
			newInventory["C_ENERGY"] = (uint)energy;
			// The refill time is written only after the energy add succeeds, so a failed add
			// leaves the old refill time in place.
			this.AddItemsToMyInventory(newInventory, () => {
				UpdateEnergyRefillTime(callback, errorCallback);
			}, errorCallback, GetIdemPotency(), true);
		} else {
			UpdateEnergyRefillTime(callback, errorCallback);
		}
	}

	/// <summary>
	/// Adds one to C_PARTICIPATION under a fresh idempotency key.
	/// </summary>
	public void IncreaseParticipation(Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection newInventory = new Inventory.ItemsCollection();
		newInventory["C_PARTICIPATION"] = 1;
		this.AddItemsToMyInventory(newInventory, callback, errorCallback, GetIdemPotency(), true);
	}

	/// <summary>
	/// Removes the full local amount of both participation counters, which sets them to zero. With
	/// neither key present, it calls back without contacting the server.
	/// </summary>
	public void ClearParticipation(Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection inventory = new Inventory.ItemsCollection();
		if(CurrentInventory.ContainsKey("C_PARTICIPATION"))
		{
			inventory["C_PARTICIPATION"] = CurrentInventory["C_PARTICIPATION"];
		}
		if(CurrentInventory.ContainsKey("C_PARTICIPATION_REWARDS"))
		{
			inventory["C_PARTICIPATION_REWARDS"] = CurrentInventory["C_PARTICIPATION_REWARDS"];
		}
		// RemoveItemsFromMyInventory is called without a key here, so it generates its own.
		if(inventory.Count > 0)
		{
			this.RemoveItemsFromMyInventory(inventory, callback, errorCallback);
		}
		else if(callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Adds one to the claimed-rewards counter and the reward amount to the matching currency or
	/// gacha key, both in one request. For example, a SoftCurrency reward of 200 sends
	/// {C_PARTICIPATION_REWARDS: 1, C_GOLD: 200}. A reward type not matched below only increments
	/// the counter.
	/// </summary>
	public void ClaimParticipationReward(TournamentStaticData.ParticipationReward reward, Action callback = null, Action errorCallback = null) {
		Inventory.ItemsCollection inventory = new Inventory.ItemsCollection();
		inventory["C_PARTICIPATION_REWARDS"] = 1;
		if(reward.RewardType == RewardType.SoftCurrency)
		{
			inventory["C_GOLD"] = (uint)reward.RewardAmount;
		}
		else if(reward.RewardType == RewardType.HardCurrency)
		{
			inventory["C_GEM"] = (uint)reward.RewardAmount;
		}
		else if(reward.RewardType == RewardType.NormalGacha)
		{
			inventory["C_GACHA_NORMAL"] = (uint)reward.RewardAmount;
		}
		else if(reward.RewardType == RewardType.SuperGacha)
		{
			inventory["C_GACHA_SUPER"] = (uint)reward.RewardAmount;
		}
		else if(reward.RewardType == RewardType.HyperGacha)
		{
			inventory["C_GACHA_HYPER"] = (uint)reward.RewardAmount;
		}
		
		// Idempotency tracking covers only the first key the collection yields, so the check after
		// a precondition failure may look at the counter rather than the reward.
		this.AddItemsToMyInventory(inventory, callback, errorCallback, GetIdemPotency(), true);
	}
	#endregion
	#region Friends

	/// <summary>
	/// Replaces FriendList with the server's friend list and then loads their profiles. With no
	/// friends it calls back directly and leaves FriendProfileList as it was.
	/// </summary>
	public void SynchronizeFriends(Action callback = null, Action errorCallback = null) {
		this.FriendsManager.Get(
			(Friend[] friends) => { 
				FriendList = friends;
				
				if (friends.Length > 0) {
					this.GetFriendsProfile(friends,  callback, errorCallback);
				} else if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.SynchronizeFriends(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
		);
	}
	/// <summary>
	/// Returns at once if the profile is already in FriendProfileList. Otherwise it asks
	/// FriendsManager to add it. FriendProfileList is not updated here; that happens on the next
	/// SynchronizeFriends.
	/// </summary>
	public void AddFriend(string profileId, Action callback = null, Action errorCallback = null) {
		if(FriendProfileList != null)
		{
			for (int i = 0; i < FriendProfileList.Length; i++) {
				if(FriendProfileList[i].ID == profileId)
				{
					if(callback != null)
					{
						callback();
					}
					return;
				}
			}
		}
		// The added friend passed to the callback is ignored; only success is reported.
		this.FriendsManager.Add(profileId,(friend)=> {if(callback != null) {callback();}}, (Exception error) => {
				this.HandleError(error, () => {this.AddFriend(profileId, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); });
	}

	/// <summary>
	/// After the server removes the friend, it deletes the first favourite entry with that id. The
	/// local friend profile lists are not changed.
	/// </summary>
	public void RemoveFriend(string profileId, Action callback = null, Action errorCallback = null) {
		this.FriendsManager.Remove(profileId,() => {for(int i = 0; i < Singleton<GameDataManager>.Instance.PlayerData.FavoriteFriends.Count; i++)
		{
			if(Singleton<GameDataManager>.Instance.PlayerData.FavoriteFriends[i].BelviniaId == profileId)
			{
				Singleton<GameDataManager>.Instance.PlayerData.FavoriteFriends.RemoveAt(i);
				break;
			}
		}; if(callback != null) {callback();}}, 
		                            (Exception error) => {
			this.HandleError(error, () => {this.RemoveFriend(profileId, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); });
	}
	/// <summary>
	/// Needs a known backend id. After the friend is added on the server, the player moves from the
	/// anonymous list into the friend list as a favourite. Without an id it logs and still calls
	/// back.
	/// </summary>
	public void AddAnonymousAsFriend(PlayerData playerData, Action callback = null, Action errorCallback = null) {

		if(!string.IsNullOrEmpty(playerData.BelviniaId))
		{
		AddFriend(playerData.BelviniaId, ()=> {
				Singleton<GameDataManager>.Instance.AnonymousFriendsList.Remove(playerData);
				playerData.FriendStatus = PlayerData.FriendRelation.Favorite;
				Singleton<GameDataManager>.Instance.PlayerData.friends.Add(playerData);
			if (callback != null) {
				callback();}},errorCallback);
		}
		else
		{
			Debug.LogError("Tyring to add player with belvinia id");
			if (callback != null) {
				callback();
			}
		}
	}
	/// <summary>
	/// Sends FriendsManager.Synchronize the union of the given profiles' ids and the ids already in
	/// FriendProfileList. For example, given A and B with B and C already known, it sends [A, B,
	/// C]. An empty array sends nothing and calls back.
	/// </summary>
	public void SynchronizeFriends(CyclingStarsProfile[] profiles, Action callback = null, Action errorCallback = null) {
		if (profiles.Length >= 1) {
			List<string> friendsId = new List<string>();
			for (int i = 0; i < profiles.Length; i++) {
				friendsId.Add(profiles[i].ID);
			}
			// Ids from FriendProfileList are added only when missing, so known friends stay in the
			// list sent even if they were not in the new profiles.
			if(FriendProfileList != null)
			{
				for(int i = 0; i < FriendProfileList.Length;i++)
				{
					if(!friendsId.Contains(FriendProfileList[i].ID))
					{
						friendsId.Add(FriendProfileList[i].ID);
					}
				}
			}
			// The success callback goes straight to FriendsManager; only errors are wrapped.
			this.FriendsManager.Synchronize(
				friendsId, 
				callback,
				(Exception error) => {
				this.HandleError(error, () => {this.SynchronizeFriends(profiles, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); });
		} else if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Skips the lookup when a known friend already has this Facebook id. Otherwise it searches
	/// this application's profiles by FacebookId and adds the friend only when exactly one profile
	/// matches. No match, or more than one, logs a warning and still calls back.
	/// </summary>
	public void AddFacebookFriend(string facebookId, Action callback = null, Action errorCallback = null) {
		if(FriendProfileList != null)
		{
			for (int i = 0; i < FriendProfileList.Length; i++) {
				if(FriendProfileList[i].properties.FacebookId == facebookId)
				{
					if(callback != null)
					{
						callback();
					}
					return;
				}
			}
		}


        var filters = new Criteria();
		filters.Filters["FacebookId"] = new Criteria.Filter() { Value = facebookId };
		filters.Filters["application_id"] = new Criteria.Filter() { Value = Settings.ApplicationID };
		
		ProfilesService.Get<CyclingStarsProfile>(
			filters,
			(profiles) => {
				if(profiles.Length == 1)
				{
					AddFriend(profiles[0].id,callback,errorCallback);
				}
				else
				{
					Debug.LogWarning("Facebook friend " + facebookId + " not found on Belvinia");
					if(callback!= null)
					{
						callback.Invoke();
					}
				}
				   },
			(Exception error) => {
				this.HandleError(error, () => {this.AddFacebookFriend(facebookId, callback, errorCallback);}, errorCallback, BelviniaErrorLevel.BlockingError);}
				);

    }
    /// <summary>
    /// Reads the Facebook friends from the SDK, finds the profiles whose FacebookId is in that
    /// list, and passes them to SynchronizeFriends(profiles). An SDK error shows the blocking retry
    /// popup with a plain Exception.
    /// </summary>
    public void AddAllFacebookFriends(Action callback = null, Action errorCallback = null) {

		Criteria criteria = new Criteria();
		Singleton<FacebookManager>.Instance.GetFriends(
            (List<FacebookUser> friendsList) => {
				List<string> idList = new List<string>();
				for(int i = 0; i < friendsList.Count; i++)
				{
					idList.Add(friendsList[i].ID);
				}
				// The criteria object is built before the SDK call and filled in its callback, so
				// one request carries every Facebook id.
				criteria.Filters["FacebookId"] = new Criteria.Filter() { Value = idList };
				ProfilesService.Get<CyclingStarsProfile>(
					criteria,
					(profiles) => {
						SynchronizeFriends(profiles, callback, errorCallback);
		},
						(Exception error) => {
			this.HandleError(error, () => {this.AddAllFacebookFriends(callback, errorCallback);}, errorCallback, BelviniaErrorLevel.BlockingError);}
						);
		},
			(string error) => {
			this.HandleError(new Exception(), () => {this.AddAllFacebookFriends(callback, errorCallback);}, errorCallback, BelviniaErrorLevel.BlockingError);});
	}
	#endregion
	#region Files and Resources
	/// <summary>
	/// Fetches the file handlers tagged "Startup" and downloads and writes each whose checksum
	/// differs from the stored one. fileToDownload counts files still pending, and the file that
	/// brings it to zero runs the final callback. For example, with 3 handlers of which 1 is valid,
	/// the loop brings it to 2, and the second finished download runs callback, or errorCallback if
	/// any write failed.
	/// </summary>
	public void SynchronizeFiles(Action callback = null, Action errorCallback = null) {
		// Shared by every download in this call; one failed write makes the last finishing file
		// run errorCallback instead of callback.
		bool errorWriteFile = false;
		var criteria = new Criteria();
		criteria.Filters["description"] = new Criteria.Filter(){ Value = "Startup" };
		Debug.Log("Get files");
		this.ResourcesService.Get<FileHandler>(
				criteria,
				(FileHandler[] fileHandlers) => {
					Debug.Log("Got file handlers");
					// With no handlers there is nothing to count down, so callback runs here and
					// the loop below does nothing.
					if (fileHandlers.Length == 0) {
						callback();
					}
					var fileToDownload = fileHandlers.Length;
					for (var i = 0; i < fileHandlers.Length; i++) {
						// Up-to-date files count down in the loop itself, so when every file is
						// valid the last one in the loop runs callback.
						if (!IsFileValid(fileHandlers[i])) {
							var toDownload = fileHandlers[i];
							this.DownloadFile(toDownload,
								() => { 
									// The write happens before the counter drops, so a failed
									// write sets the flag in time for the final check.
									WriteFile(toDownload, () => {errorWriteFile = true;});
									fileToDownload--;
									if (fileToDownload == 0) {
										if (callback != null && !errorWriteFile) {
											callback();
										}
										else if(errorWriteFile){
											errorCallback();
										}
									}
								},errorCallback);
						} else {
							fileToDownload--;
							if (fileToDownload == 0 && callback != null) {
								callback();
							}
						}
					}
				},
				(Exception error) => { this.HandleError(error, () => { this.SynchronizeFiles(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
			);
	}

	/// <summary>
	/// Same countdown flow as SynchronizeFiles, for the handlers tagged "Startup_Android".
	/// </summary>
	public void SynchronizePlatformSpecificFiles(Action callback = null, Action errorCallback = null) {
		bool errorWriteFile = false;
		var criteria = new Criteria();
		criteria.Filters["description"] = new Criteria.Filter(){ Value = "Startup_Android" };
		Debug.Log("Get files");
		this.ResourcesService.Get<FileHandler>(
			criteria,
			(FileHandler[] fileHandlers) => {
			Debug.Log("Got file handlers");
			if (fileHandlers.Length == 0) {
				callback();
			}
			var fileToDownload = fileHandlers.Length;
			for (var i = 0; i < fileHandlers.Length; i++) {
				if (!IsFileValid(fileHandlers[i])) {
					var toDownload = fileHandlers[i];
					this.DownloadFile(toDownload,
					                  () => { 
						WriteFile(toDownload, () => {errorWriteFile = true;});
						fileToDownload--;
						if (fileToDownload == 0) {
							if (callback != null && !errorWriteFile) {
								callback();
							}
							else if(errorWriteFile){
								errorCallback();
							}
						}
					},errorCallback);
				} else {
					fileToDownload--;
					if (fileToDownload == 0 && callback != null) {
						callback();
					}
				}
			}
		},
		(Exception error) => { this.HandleError(error, () => { this.SynchronizePlatformSpecificFiles(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
		);
	}
	
	/// <summary>
	/// Downloads the content into the handler, where WriteFile reads it. A failure shows a blocking
	/// popup whose retry repeats only this download.
	/// </summary>
	public void DownloadFile(FileHandler fileHandler, Action callback = null, Action errorCallback = null) {
		fileHandler.DownloadContent(
			() => {if (callback != null) { callback(); }},
			(Exception error) => { this.HandleError(error, () => { this.DownloadFile(fileHandler, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
			);
	}
	/// <summary>
	/// Compares the server's "_checksum" property against the checksum stored under the file's
	/// label. If GetString returns null instead, it hashes the bundled text asset
	/// Data/&lt;label&gt; with MD5, stores that hash, and compares it case-insensitively. Empty
	/// bundled text counts as not valid.
	/// </summary>
	public bool IsFileValid(FileHandler fileHandler) {
		Debug.Log("File handle checksum = " + ((string)fileHandler.properties["_checksum"]).ToLowerInvariant() ); 
		// GetString is given string.Empty as its default, and the branch taken depends on what
		// GetString returns for a label that has never been stored.
		if (SaveLoadManager.Instance.GetString(fileHandler.label, string.Empty) != null) {
			if(((string)fileHandler.properties["_checksum"]).ToLower() != SaveLoadManager.Instance.GetString(fileHandler.label,string.Empty))
				return false;
			else
				return true;
		}
		else
		{

				// Loads the copy bundled with the app, named after the file's label under Data.
				UnityEngine.TextAsset bindata= (UnityEngine.TextAsset)(Resources.Load("Data/"+fileHandler.label,typeof(TextAsset)));
				string theTextContainsInTheFile = bindata.text;
			string localChecksum = MD5Helper.GetMd5Hash(theTextContainsInTheFile);
			SaveLoadManager.Instance.SetString(fileHandler.label, localChecksum);
			// The hash is stored before this check, so a later call takes the first branch.
			if(!string.IsNullOrEmpty(theTextContainsInTheFile))
			{
				StringComparer stringComparer = StringComparer.OrdinalIgnoreCase;
				if ( stringComparer.Compare(localChecksum, ((string)fileHandler.properties["_checksum"]).ToLowerInvariant() ) == 0) {
					return true;
				}
				else
					return false;
			}
			else
			{
			 return false;
			}
		}
	}
	/// <summary>
	/// Replaces the file named after the handler's label under persistentDataPath with the
	/// downloaded bytes. Null content writes an empty file. Any exception is logged and reported
	/// through errorCallback.
	/// </summary>
	public void WriteFile(FileHandler fileHandler, Action errorCallback = null) {
		try {
			FileStream fs;
			var file = new FileInfo(Path.Combine(Application.persistentDataPath, fileHandler.label));
			if (!file.Exists) {
				fs = file.Create();
			} else {
				file.Delete();
				fs = file.Create();
			}
			// Content is read from the handler after DownloadContent filled it.
			if (fileHandler.Content != null) {
				fs.Write(fileHandler.Content, 0, fileHandler.Content.Length);
			}
			fs.Close();
			Debug.Log("Wrote file : " + file);
			// The server checksum is stored only after the write succeeds, so a failed write
			// leaves the old value and the next sync downloads the file again.
			SaveLoadManager.Instance.SetString(fileHandler.label, (string)fileHandler.properties["_checksum"]);
		} catch(Exception error) {
			
			Debug.LogError("WriteFile error : " + error);
			if (errorCallback != null) {
				errorCallback();
			}
		}
	}
	#endregion

	#region Achievemnets
	/// <summary>
	/// Stores the server's progress and passes each label and value to AchievementsManager.
	/// UndefinedObjectException means no progress record yet; it counts as success with no known
	/// progress.
	/// </summary>
	public void SynchronizeAchievements(Action callback = null, Action errorCallback = null) {
		this.AchievementsService.Get(
			(AchievementProgress progress) => {
				CurrentAchievementProgress = progress;
				foreach(var kvp in progress.Progress) {
					Singleton<AchievementsManager>.Instance.SyncAchievement(kvp.Key, kvp.Value);
				}
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				// Other errors show a blocking retry popup; this exception type is the only one
				// treated as success.
				if (error is Belvinia.UndefinedObjectException) {
					CurrentAchievementProgress = null;
					if (callback != null) {
						callback();
					}
				}
				else {
					this.HandleError(error, () => { this.SynchronizeAchievements(callback, errorCallback); },
						errorCallback, BelviniaErrorLevel.BlockingError);
				}
			}
			);
	}
	/// <summary>
	/// Uploads a new value for one achievement when it beats the known progress, then records it
	/// locally. Example: with 10 stored, a progress of 8 just calls back, while 12 is uploaded and
	/// stored. Nothing is sent when CurrentProfile is null.
	/// </summary>
	public void UpdateAchievement(string achievementLabel, uint progress, Action callback = null, Action errorCallback = null) {
		// progress is a uint, so this test catches exactly zero.
		if (progress <= 0) {
			if (callback != null) {
				Debug.LogWarning("Achievmeent warning, trying to upload progress <= 0, should not happen");
				callback();
			}
			return;
		}
		if (CurrentProfile != null) {
			// An unknown label, or no progress record at all, lets the upload go ahead.
			if (CurrentAchievementProgress != null && 
			    CurrentAchievementProgress.Progress != null &&
			    CurrentAchievementProgress.Progress.ContainsKey(achievementLabel) && CurrentAchievementProgress.Progress[achievementLabel] >= progress) {
				if (callback != null) {
					Debug.LogWarning("Achievement warning, trying to upload progress <= to current progress on Belvinia");
					callback();
				}
				return;
			}
			AchievementProgress.ProgressCollection achievement = new AchievementProgress.ProgressCollection();
			achievement[achievementLabel] = progress;
			// The service takes the error handler before the success callback.
			this.AchievementsService.Update(
				achievement,
				(Exception error) => {
					this.HandleError(error, () => { this.UpdateAchievement(achievementLabel, progress, callback, errorCallback); },
						() => { if (errorCallback != null) { errorCallback(); }},
						BelviniaErrorLevel.BlockingError);
				},
				() => {
					// The local record changes only after the server accepts, so a failed upload
					// can be retried with the same value.
					this.UpdateLocalProgress(achievementLabel, progress);
					if (callback != null) {
						callback();
					}
				}
			);
		}
	}
	/// <summary>
	/// Records progress for one label and creates the progress object when no record exists yet.
	/// </summary>
	private void UpdateLocalProgress(string achievementLabel, uint progress) {
		if (CurrentAchievementProgress != null) {
			CurrentAchievementProgress.Progress[achievementLabel] = progress;
		}
		else {
			CurrentAchievementProgress = new AchievementProgress();
			CurrentAchievementProgress.Progress = new AchievementProgress.ProgressCollection();
			CurrentAchievementProgress.Progress[achievementLabel] = progress;
		}
	}
    #endregion

	#region Leaderboards
	/// <summary>
	/// Passes through the leaderboard service's own current leaderboard; this class does not set
	/// it.
	/// </summary>
	public Leaderboard CurrentLeaderboard {
		get {
			return LeaderboardService.CurrentLeaderboard;
		}
	}
	/// <summary>
	/// Set by GetMyScore and, below, oldLeaderboardName by GetMyOldScore, to the last leaderboard
	/// name each was called with.
	/// </summary>
	private string currentLeaderboardName = string.Empty;
	private string oldLeaderboardName = string.Empty;

	/// <summary>
	/// Number of scores in each leaderboard, keyed by name and filled by
	/// GetScoresCountForLeaderboard. Opponent selection needs it, and GetMyScore uses it to rank a
	/// player who has no score.
	/// </summary>
	private Dictionary<string, int> leaderboardsScoreCounts = new Dictionary<string, int>();

	/// <summary>
	/// Needs the leaderboard id cached. Otherwise it looks up the leaderboard and caches its id
	/// before trying again.
	/// </summary>
	public void GetScoresCountForLeaderboard(string leaderboardName, Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError) {
		// With the id cached it stores the count and calls back. For the current tournament's
		// leaderboard, other than "DeckPower", it also copies the count into the tournament's
		// ScoreCount.
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName))
		{
			ScoresService.Count(
				leaderboardsIds[leaderboardName],
				(uint count) => {
					leaderboardsScoreCounts[leaderboardName] = (int)count;
					if (leaderboardName != "DeckPower" && Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.CurrentTournament != null && Singleton<GameDataManager>.Instance.CurrentTournament.LeaderboardTag == leaderboardName)
					{
						Singleton<GameDataManager>.Instance.CurrentTournament.ScoreCount = leaderboardsScoreCounts[leaderboardName];
						if (callback != null) {
							callback();
						}
					}
					else if (callback != null) {
						callback();
					}
				},
				(Exception error) => { 
					this.HandleError(error, () => {
						this.GetScoresCountForLeaderboard(leaderboardName, callback, errorCallback, errorLevel); }, errorCallback, errorLevel); }
				);
		}
		else {
			// Looks up the leaderboard by name. A missing leaderboard or profile runs
			// errorCallback without a popup.
			LeaderboardService.GetSingleByName(
				leaderboardName,
				(Leaderboard leaderboard) => {
					if (leaderboard != null && CurrentProfile != null) {
						leaderboardsIds[leaderboardName] = leaderboard.ID;
						// The id is now cached, so the recursive call takes the counting branch.
						this.GetScoresCountForLeaderboard(leaderboardName, callback, errorCallback, errorLevel);
					}
					else if (errorCallback != null) {
						errorCallback();
					}
				},
				(Exception error) => {
					this.HandleError(error, () => {
						this.GetScoresCountForLeaderboard(leaderboardName, callback, errorCallback, errorLevel); }, errorCallback, errorLevel); }, true
				);
		}
	}
	
	/// <summary>
	/// Needs a cached leaderboard id, score count and the player's own score. When one is missing
	/// it fetches it and calls itself again. It then picks random zero-based score offsets in bands
	/// around the player, fetches one score at each, turns them into PlayerData opponents, and
	/// publishes the list once every reply has arrived.
	/// </summary>
	public void GetOpponentsFromLeaderboard(string leaderboardName, Action callback = null, Action errorCallback = null) {
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName) && leaderboardsScoreCounts.ContainsKey(leaderboardName)) {
			if (LeaderboardsScores.ContainsKey(leaderboardName)) {
				///based on rank pick opponent randomly but 
				///2 weaker and 2 stronger

				///use count and rank to determine
				///if rank is 1, take rank 2, 3, 4, 5 (only if no total 5 players)

				///if rank = Count (bottom) take rank count - 1, count - 2, count - 3, count - 4
				///opponent get is only ranks != from current

				int? rank = LeaderboardsScores[leaderboardName].rank;//player rank
				// rank is one-based; the count includes every score in the leaderboard, the
				// player's own among them.
				int count = leaderboardsScoreCounts[leaderboardName];//number of players in leaderboard
				Debug.Log("GetOpponentsFromLeaderboard get opponents profiles");
				Debug.Log("My score = " + LeaderboardsScores[leaderboardName].value + " my rank = " + LeaderboardsScores[leaderboardName].rank + " number of score in leaderboard = " +count);
				// The scores are requested with these profile properties, so the opponent's cards,
				// Facebook id and name come back with them.
				List<string> additionalProperties = new List<string>();
				additionalProperties.Add("CardsCollection");
				additionalProperties.Add("FacebookId");
				additionalProperties.Add("name");
				// A null rank fails this comparison, and so does rank 0, which GetMyScore assigns
				// when it has no count. Both lead to an empty opponent list.
				if (rank > 0 && count > 0) {
					List<uint> ranksFounds = new List<uint>();
					// Converts the rank to the zero-based offset that ScoresService.Get takes.
					if (rank.HasValue)
						rank -= 1;
					int? tempRank = rank;
					bool isBottomOrTop = false;
					Debug.Log(" my rank offset = " + rank);
					// Band width is a tenth of the leaderboard, at least 1. For example, 250
					// scores give 25, and 7 scores give 0, raised to 1.
					int percent = Mathf.Clamp(count / 10, 1, count);
					uint lowerRange = 0, higherRange = 0;
					// Near the top there are too few better players for two bands above. The first
					// band becomes offsets 0 to percent, and a fifth band further down is added
					// later.
					if (rank < percent && count > 2) {
						lowerRange = 0;
						higherRange = (uint)percent;
						isBottomOrTop = true;
					}
					else {
						Debug.Log("Score count = " + count + " percent = " + percent);
						// Example with 250 scores and offset 100 (rank 101), percent 25: this band
						// is offsets 50 to 74, the band two steps above the player.
						lowerRange = (uint)Mathf.Clamp(rank.Value - 2 * percent, 0, count);
						higherRange = (uint)Mathf.Clamp(rank.Value - 1 - percent, 0, count - percent);
					}
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Band just above the player. In the example above it is offsets 75 to 99.
					lowerRange = (uint)Mathf.Clamp(rank.Value - percent, 0, count);
					higherRange = (uint)Mathf.Clamp(rank.Value - 1, 0, count - 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Band just below. In the example it is offsets 101 to 125; the minimum keeps
					// it from starting above the player.
					higherRange = (uint)Mathf.Clamp(rank.Value + percent, rank.Value + 1, count - 1);
					lowerRange = (uint)(rank.Value + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Second band below. In the example the upper bound is 150 and the clamped
					// lower bound is 125, giving offsets 125 to 150; AddRank skips an offset
					// already chosen.
					higherRange = (uint)Mathf.Clamp(rank.Value + 2 * percent, rank.Value + percent, count - 1);
					lowerRange = (uint)Mathf.Clamp((rank.Value + 1), (rank.Value + percent), (int)higherRange + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Example near the top, with 250 scores and offset 10: the bands are 0 to 25,
					// 0 to 9, 11 to 35, 35 to 60, and this extra one, 35 to 85.
					if (isBottomOrTop) {
						higherRange = (uint)Mathf.Clamp(rank.Value + 3 * percent, rank.Value + 2 * percent, count - 1);
						lowerRange = (uint)Mathf.Clamp((rank.Value + 1), (rank.Value + percent), (int)higherRange + 1);
						Debug.Log("Need 3rd weaker");
						this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					}
					List<PlayerData> opponentList = new List<PlayerData>();
					// Counts replies still expected. It and opponentList are local to this call,
					// so the replies of a retried call do not mix with the first call's.
					int opponentsToGet = ranksFounds.Count;
					if (opponentsToGet > 0) {
						for (int i = 0; i < ranksFounds.Count; i++) {
							uint index = ranksFounds[i];
							// The arguments after the error handler are limit 1 and offset index,
							// so each request returns the single score at that position.
							ScoresService.Get(
								leaderboardsIds[leaderboardName],
								new Action<Belvinia.Entities.Score[]>(
									(Score[] scores) => {
										if (scores.Length == 1) {
											PlayerData player = new PlayerData();
											var profile = CyclingStarsProfile.CreateWithAllSubobjectsInitialized();
											profile.name = scores[0].profile.name;
											object value;
											// A profile without CardsCollection leaves value null,
											// so the opponent gets a null collection string.
											scores[0].profile.properties.TryGetValue("CardsCollection", out value);
											profile.properties.CardsCollection = (string)value;
											
											if (scores[0].profile.properties.ContainsKey("FacebookId")) {
												profile.properties.FacebookId = (string)scores[0].profile.properties["FacebookId"];
											}
											player.LoadInfoFromServerProfile(profile);
											// Only opponents whose card collection passes
											// validation are kept, so the list can be shorter than
											// the number of offsets chosen.
											if(player.IsCardCollectionServerStringValid(player.GetCurrentServerCardCollectionString())) {
												player.Rank = (int)scores[0].rank;
												player.HonorPoints = (int)scores[0].value;
												opponentList.Add(player);
											}
										}
										// Counts down on every reply, including ones that yielded
										// no opponent, so the list is still published when some
										// lookups come back empty.
										opponentsToGet -= 1;
										if (opponentsToGet == 0) {
											Singleton<GameDataManager>.Instance.OpponentsList = opponentList;
											Debug.Log("opponent list count " + opponentList.Count);
											if (callback != null) {
												callback();
											}
										}
									}),
								(Exception error) => { this.HandleError(error, () => { this.GetOpponentsFromLeaderboard(leaderboardName, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); },
								(uint?)1, (uint?)index, additionalProperties);
						}
					} else {
						Singleton<GameDataManager>.Instance.OpponentsList = new List<PlayerData>();
						if (callback != null) {
							callback();
						}
					}
				} else {
					Singleton<GameDataManager>.Instance.OpponentsList = new List<PlayerData>();
					if (callback != null) {
						callback();
					}
				}
			} else {
				Debug.Log("GetOpponentsFromLeaderboard my score is null, retrieve my score");
				// Fetching the player's score also refreshes the score count, after which the call
				// starts again.
				this.GetMyScore(leaderboardName, () => { this.GetOpponentsFromLeaderboard(leaderboardName, callback, errorCallback); }, errorCallback);
			}
		} else {
			// GetLeaderboard caches the id and then fetches the player's score and count before
			// calling back.
			this.GetLeaderboard(leaderboardName, () => { this.GetOpponentsFromLeaderboard(leaderboardName, callback, errorCallback); }, errorCallback);
		}
	}
	
	/// <summary>
	/// Chooses one random offset from the inclusive range. The player's own offset and offsets
	/// already in ranksToGet are excluded. Reversed bounds are swapped first. If nothing is left,
	/// nothing is added. Example: range 75 to 99 with 80 already taken leaves 24 candidates.
	/// </summary>
	private void AddRank(uint lowerRange, uint higherRange, List<uint> ranksToGet, int? myRealRank) {
		List<uint> tempRanksToGet = new List<uint>();
		if (higherRange < lowerRange) {
			uint t = lowerRange;
			lowerRange = higherRange;
			higherRange = t;
		}
		Debug.Log("rank opponent between " + lowerRange + " and " + higherRange);
		if (higherRange >= lowerRange) {
			uint addMaxNumber = 0;
			for (uint i = lowerRange; i <= higherRange; i++) {
				tempRanksToGet.Add(i);
			}
			// myRealRank must not be null here; both callers pass the zero-based offset they
			// computed.
			tempRanksToGet.Remove((uint)myRealRank);
			for (int j = 0; j < ranksToGet.Count; j++) {
				if (tempRanksToGet.Contains(ranksToGet[j])) {
					tempRanksToGet.Remove(ranksToGet[j]);
				}
			}
			if (tempRanksToGet.Count > 0) {
				// UnityEngine.Random.Range with int arguments excludes its maximum, so each
				// remaining candidate can be picked.
				addMaxNumber = tempRanksToGet[UnityEngine.Random.Range (0, tempRanksToGet.Count)];
				Debug.Log("Add rank : " + addMaxNumber);
				ranksToGet.Add(addMaxNumber);
			}
		}
	}

	/// <summary>
	/// Uses the same band selection as GetOpponentsFromLeaderboard on the "DeckPower" leaderboard.
	/// It takes one band above the player and four below, with no special case for the top. Each
	/// score found passes its profile to GameDataManager.AddAnonymousFriend.
	/// </summary>
	public void GetAnonymousFriends(Action callback = null, Action errorCallback = null) {
		string leaderboardName = "DeckPower";
		// The same prerequisites as opponent selection are fetched on demand, and then this method
		// runs again.
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName) && leaderboardsScoreCounts.ContainsKey(leaderboardName)) {
			if (LeaderboardsScores.ContainsKey(leaderboardName)) {
				///based on rank pick opponent randomly but 
				///2 weaker and 2 stronger
				
				///use count and rank to determine
				///if rank is 1, take rank 2, 3, 4, 5 (only if no total 5 players)
				
				///if rank = Count (bottom) take rank count - 1, count - 2, count - 3, count - 4
				///opponent get is only ranks != from current
				
				int? rank = LeaderboardsScores[leaderboardName].rank;//player rank
				int count = leaderboardsScoreCounts[leaderboardName];//number of players in leaderboard
				Debug.Log("GetAnonymousFriends");
				Debug.Log("My score = " + LeaderboardsScores[leaderboardName].value + " my rank = " + LeaderboardsScores[leaderboardName].rank + " number of score in leaderboard = " +count);
				List<string> additionalProperties = new List<string>();
				additionalProperties.Add("CardsCollection");
				additionalProperties.Add("FacebookId");
				additionalProperties.Add("name");
				// Also asks for each profile's "updated" property, which opponent selection does
				// not request.
				additionalProperties.Add("updated");
				if (rank > 0 && count > 0) {
					List<uint> ranksFounds = new List<uint>();
					if (rank.HasValue)
						rank -= 1;
					int? tempRank = rank;
					Debug.Log(" my rank offset = " + rank);
					int percent = Mathf.Clamp(count / 10, 1, count);
					uint lowerRange = 0, higherRange = 0;

					
					// Band just above. Example with 100 scores and offset 40, percent 10: offsets
					// 30 to 39.
					lowerRange = (uint)Mathf.Clamp(rank.Value - percent, 0, count);
					higherRange = (uint)Mathf.Clamp(rank.Value - 1, 0, count - 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					higherRange = (uint)Mathf.Clamp(rank.Value + percent, rank.Value + 1, count - 1);
					lowerRange = (uint)(rank.Value + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// In the same example this band is offsets 50 to 60. The lower bound stays at
					// offset + percent here and in the next two bands, so each later band only
					// widens downward.
					higherRange = (uint)Mathf.Clamp(rank.Value + 2 * percent, rank.Value + percent, count - 1);
					lowerRange = (uint)Mathf.Clamp((rank.Value + 1), (rank.Value + percent), (int)higherRange + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Example: offsets 50 to 70, and the next band 50 to 80. AddRank skips offsets
					// already chosen, so each pick is distinct.
					higherRange = (uint)Mathf.Clamp(rank.Value + 3 * percent, rank.Value + 2 * percent, count - 1);
					lowerRange = (uint)Mathf.Clamp((rank.Value + 1), (rank.Value + percent), (int)higherRange + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					higherRange = (uint)Mathf.Clamp(rank.Value + 4 * percent, rank.Value + 3 * percent, count - 1);
					lowerRange = (uint)Mathf.Clamp((rank.Value + 1), (rank.Value + percent), (int)higherRange + 1);
					this.AddRank(lowerRange, higherRange, ranksFounds, tempRank);
					// Replies are counted down as in opponent selection, but the results go into
					// GameDataManager's anonymous friend list rather than a local list.
					int opponentsToGet = ranksFounds.Count;
					if (opponentsToGet > 0) {
						for (int i = 0; i < ranksFounds.Count; i++) {
							uint index = ranksFounds[i];
							ScoresService.Get(
								leaderboardsIds[leaderboardName],
								new Action<Belvinia.Entities.Score[]>(
									(Score[] scores) => {
									if (scores.Length == 1) {
										Debug.Log("scores[0].profile_id = " + scores[0].profile_id );
										// The nested profile gets the score's profile_id as its ID
										// before it is handed on, so the anonymous friend carries
										// the scorer's id.
										scores[0].profile.ID = scores[0].profile_id;
										Singleton<GameDataManager>.Instance.AddAnonymousFriend(scores[0].profile);
										}
									opponentsToGet -= 1;
									if (opponentsToGet == 0) {
										Debug.Log("AnonymousFriendsList list count " + Singleton<GameDataManager>.Instance.AnonymousFriendsList.Count);
										if (callback != null) {
											callback();
										}
										}
									}),
								(Exception error) => { this.HandleError(error, () => { this.GetAnonymousFriends(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); },
								(uint?)1, (uint?)index, additionalProperties);
							}
						} else {
						Singleton<GameDataManager>.Instance.OpponentsList = new List<PlayerData>();
						if (callback != null) {
							callback();
							}
						}
					} else {
					Singleton<GameDataManager>.Instance.OpponentsList = new List<PlayerData>();
					if (callback != null) {
						callback();
					}
				}
			} else {
				Debug.Log("GetOpponentsFromLeaderboard my score is null, retrieve my score");
				this.GetMyScore(leaderboardName, () => { this.GetAnonymousFriends(callback, errorCallback); }, errorCallback);
				}
			} else {
			this.GetLeaderboard(leaderboardName, () => { this.GetAnonymousFriends(callback, errorCallback); }, errorCallback);
		}
	}
	
	/// <summary>
	/// The player's own score per leaderboard name. When the server has none, GetMyScore stores a
	/// score of 0 ranked one place after the last.
	/// </summary>
	public Dictionary<string, Score> LeaderboardsScores = new Dictionary<string, Score>();
	/// <summary>
	/// Leaderboard name to id. GetLeaderboard and GetScoresCountForLeaderboard fill it, and the
	/// score methods fall back to GetLeaderboard when a name is missing.
	/// </summary>
	private Dictionary<string, string> leaderboardsIds = new Dictionary<string, string>();
	/// <summary>
	/// When each leaderboard's score was last fetched. GetMyScore fetches again after one minute,
	/// and InvalidateCachedScore and ClearCachedScore remove entries to force a fetch.
	/// </summary>
	private Dictionary<string, DateTime> scoresCacheDate = new Dictionary<string, DateTime>();



	/// <summary>
	/// Serves the cached score when it is less than a minute old. Otherwise it refreshes the
	/// leaderboard's score count and then the player's score. With no score on the server, it
	/// stores value 0 and rank count + 1; for example, with 42 scores the player is ranked 43.
	/// Without a cached id it goes through GetLeaderboard.
	/// </summary>
	public void GetMyScore(string leaderboardName, Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError) {
		// Set even when the cached score is served.
		this.currentLeaderboardName = leaderboardName;
		#region Cache Score if no expired
		//Retust if score already in dict if cache time isn't over
		if (!scoresCacheDate.ContainsKey(leaderboardName) ||
			!LeaderboardsScores.ContainsKey(leaderboardName) ||
			(scoresCacheDate[leaderboardName] != DateTime.MinValue &&
		    (DateTime.Now - scoresCacheDate[leaderboardName]).TotalMinutes > 1)) {
		
		//Try to get if no score in dict or cache time is over
		#endregion
			if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName)) {
				// The count is fetched first so that a missing score gets a rank based on an
				// up-to-date count.
				GetScoresCountForLeaderboard(leaderboardName, () => {			
				ScoresService.Get(
					leaderboardsIds[leaderboardName],
					CurrentProfile.ID,
					new Action<Score>(
						(Score score) => {
							// The fetch time is stored before branching, so real and placeholder
							// scores are both cached for a minute.
							scoresCacheDate[leaderboardName] = DateTime.Now;
							if (score != null) {
								LeaderboardsScores[leaderboardName] = score;
								if (callback != null) {
									callback();
								}
							}
							else {
								LeaderboardsScores[leaderboardName] = new Score();
								LeaderboardsScores[leaderboardName].value = 0;
								// Rank 0 is used only when no count is known; opponent selection
								// then returns an empty list.
								if (leaderboardsScoreCounts.ContainsKey(leaderboardName) && leaderboardsScoreCounts[leaderboardName] >= 0) {
									LeaderboardsScores[leaderboardName].rank = leaderboardsScoreCounts[leaderboardName] + 1;
								} else {
									LeaderboardsScores[leaderboardName].rank = 0;
								}
								if (callback != null) {
									callback();
								}
							}
						}),
					(Exception error) => {
						// UndefinedObjectException is treated as having no score and gets the same
						// placeholder as a null result.
						if (error is UndefinedObjectException) {
							scoresCacheDate[leaderboardName] = DateTime.Now;
							LeaderboardsScores[leaderboardName] = new Score();
							LeaderboardsScores[leaderboardName].value = 0;
							if (leaderboardsScoreCounts.ContainsKey(leaderboardName) && leaderboardsScoreCounts[leaderboardName] >= 0) {
								LeaderboardsScores[leaderboardName].rank = leaderboardsScoreCounts[leaderboardName] + 1;
							} else {
								LeaderboardsScores[leaderboardName].rank = 0;
							}
							if (callback != null) {
								callback();
							}
						}
						else {
							this.HandleError(error, () => { this.GetMyScore(leaderboardName, callback, errorCallback, errorLevel); }, errorCallback, errorLevel);
						}
					});
				},errorCallback, errorLevel);}
			else {
				// GetLeaderboard caches the id and calls back into GetMyScore, so this call's
				// callbacks reach the end of that chain.
				GetLeaderboard(leaderboardName, () => { this.GetMyScore(leaderboardName, callback, errorCallback, errorLevel); },
					errorCallback, errorLevel);
			}
		#region Cache
		} else {
			// Reached only when the cache is fresh; the score entry is expected to exist because
			// the condition above checked for it.
			if (LeaderboardsScores.ContainsKey(leaderboardName)) {
				if (callback != null) {
					callback();
				}
			} else {
				Debug.LogError("Score error shouldn't happen");
				if (errorCallback != null) {
					errorCallback();
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Removing the date forces the next GetMyScore for this leaderboard to fetch again; the stored
	/// score itself is kept.
	/// </summary>
	public void InvalidateCachedScore(string leaderboardName) {
		scoresCacheDate.Remove(leaderboardName);
	}

	public void ClearCachedScore() {
		scoresCacheDate.Clear();
	}

	/// <summary>
	/// Fetches the player's score on a leaderboard with no caching and stores it in
	/// GameDataManager.MyOldScore. It stores null when there is no score or the server returns
	/// UndefinedObjectException.
	/// </summary>
	public void GetMyOldScore(string leaderboardName, Action callback = null, Action errorCallback = null) {
		this.oldLeaderboardName = leaderboardName;
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName)) {
			ScoresService.Get(
				leaderboardsIds[leaderboardName],
				CurrentProfile.ID,
				new Action<Score>(
					(Score score) => {
						if (score != null) {
							Singleton<GameDataManager>.Instance.MyOldScore = score;
							if (callback != null) {
								callback();
							}
						}
						else {
							Singleton<GameDataManager>.Instance.MyOldScore = null;
							if (callback != null) {
								callback();
							}
						}
					}),
				(Exception error) => {
					if (error is UndefinedObjectException) {
						Singleton<GameDataManager>.Instance.MyOldScore = null;
						if (callback != null) {
							callback();
						}
					}
					else {
						this.HandleError(error, () => { this.GetMyOldScore(leaderboardName, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError);
					}
				});
		}
		else {
			GetLeaderboard(leaderboardName, () => { this.GetMyOldScore(leaderboardName, callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError);
		}
	}
	/// <summary>
	/// Looks up the leaderboard by name, caches its id, and then runs GetMyScore, so callers who
	/// fall back to this also get the player's score and the score count refreshed. A missing
	/// leaderboard or profile runs errorCallback without a popup.
	/// </summary>
	public void GetLeaderboard(string leaderboardName, Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError) {
		Debug.Log("GetLeaderboard " + leaderboardName);
		// The cached score is dropped first, so the GetMyScore that follows always fetches from
		// the server.
		InvalidateCachedScore(leaderboardName);
		LeaderboardService.GetSingleByName(
			leaderboardName,
			(Leaderboard leaderboard) => {
				if (leaderboard != null && CurrentProfile != null) {
					// The id is cached under the name the server returns, while GetMyScore is
					// called with the name that was requested.
					leaderboardsIds[leaderboard.name] = leaderboard.ID;
					this.GetMyScore(leaderboardName, callback, errorCallback, errorLevel);
				}
				else if (errorCallback != null) {
					errorCallback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.GetLeaderboard(leaderboardName, callback, errorCallback, errorLevel); },
					errorCallback, errorLevel); }, true
			);
	}
	/// <summary>
	/// Submits a value under the current profile. The cached score in LeaderboardsScores is not
	/// touched, so it stays in place until it expires or is invalidated.
	/// </summary>
	public void SubmitScore(string leaderboardName, int value, Action callback = null, Action errorCallback = null, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError) {
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName)) {
			ScoresService.Submit(
				leaderboardsIds[leaderboardName],
				CurrentProfile.ID,
				value,
				new Action<Score>(
					(Score score) => {
						if (callback != null) {
							callback();
						}
					}),
				(Exception error) => {
					this.HandleError(error, () => { this.SubmitScore(leaderboardName, value, callback, errorCallback, errorLevel); },
						errorCallback, errorLevel); }
				);
		}
		else {
			GetLeaderboard(leaderboardName, () => { this.SubmitScore(leaderboardName, value, callback, errorCallback, errorLevel); },
				errorCallback, errorLevel);
		}
	}
	/// <summary>
	/// Fetches a page of scores with the LeaderCard and name properties and stores it in
	/// GameDataManager.LeaderboardScores.
	/// </summary>
	public void GetScores(string leaderboardName, uint? offset, uint? limit, Action callback = null, Action errorCallback = null) {
		if (CurrentProfile != null && leaderboardsIds.ContainsKey(leaderboardName)) {
			List<string> additionalProperties = new List<string>();
			additionalProperties.Add("LeaderCard");
			additionalProperties.Add("name");
			// The service takes limit before offset, the reverse of this method's parameters.
			ScoresService.Get(
				leaderboardsIds[leaderboardName],
				(Score[] scores) => {
					Singleton<GameDataManager>.Instance.LeaderboardScores = scores;
					if (callback != null) {
						callback();
					}
				},
				(Exception error) => {
					this.HandleError(error, () => { this.GetScores(leaderboardName, offset, limit, callback, errorCallback); },
						errorCallback, BelviniaErrorLevel.BlockingError); },
				limit, offset, additionalProperties
				);
		}
		else {
			GetLeaderboard(leaderboardName, () => { this.GetScores(leaderboardName, offset, limit, callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.BlockingError);
		}
	}
	#endregion
	#region Transaction / Items
	/// <summary>
	/// Buys quantity of one item at the given unit price. The local copy and PlayerData are updated
	/// only after the transaction succeeds. A failure shows a blocking popup whose retry repeats
	/// the whole purchase.
	/// </summary>
	public void BuyItem(string itemLabel, Price price, int quantity, Action callback, Action errorCallback) {
		this.TransactionService.BuyItem(
			itemLabel,
			price,
			(BuyTransaction buyTransaction) => {
				// The local mirror adds the quantity passed and pays the price that many times. The
				// price is subtracted as uint, so a key missing from the inventory throws.
				if (this.CurrentInventory.ContainsKey(itemLabel)) {
					this.CurrentInventory[itemLabel] += (uint)quantity;
				}
				else {
					this.CurrentInventory[itemLabel] = (uint)quantity;
				}
				foreach (var priceItem in price) {
					// For example, a price of {C_GOLD: 100} with quantity 3 takes 300 gold.
					CurrentInventory[priceItem.Key] -= priceItem.Value * (uint)quantity;
				}
				Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.BuyItem(itemLabel, price, quantity, callback, errorCallback);
				}, errorCallback, BelviniaErrorLevel.BlockingError);
			},
			(int)quantity
			);
	}

	/// <summary>
	/// Buys a package by label. Two labels adjust the local copy with fixed amounts; other labels,
	/// or a null local copy, reload the inventory from the server. For example, 2 × IP_1000_COINS
	/// adds 2000 gold and takes 20 gems. The price argument is sent to the service but not used for
	/// the local update.
	/// </summary>
	public void BuyItemPackage(string itemLabel, Price price, int quantity, Action callback, Action errorCallback) {
		this.TransactionService.BuyPackage(
			itemLabel,
			price,
			(BuyTransaction buyTransaction) => {
			// With no local copy there is nothing to adjust, so the inventory is read from the
			// server instead.
			if (this.CurrentInventory == null) {
				this.SynchronizeInventory(() => {
					Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
					if (callback != null) {
						callback();
					}
				}, errorCallback);
			}
			else {
				switch (itemLabel) {
				case "IP_5_ENERGIES":
					if (this.CurrentInventory.ContainsKey("C_ENERGY")) {
						this.CurrentInventory["C_ENERGY"] += (UInt32)(5 * quantity);
					}
					else {
						this.CurrentInventory["C_ENERGY"] = (UInt32)(5 * quantity);
					}
					// Gems are taken only when the key exists; a missing key is left missing.
					if (this.CurrentInventory.ContainsKey("C_GEM")) {
						this.CurrentInventory["C_GEM"] -= (UInt32)(1 * quantity);
					}
					Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
					break;
				case "IP_1000_COINS":
					if (this.CurrentInventory.ContainsKey("C_GOLD")) {
						this.CurrentInventory["C_GOLD"] += (UInt32)(1000 * quantity);
					}
					else {
						this.CurrentInventory["C_GOLD"] = (UInt32)(1000 * quantity);
					}
					if (this.CurrentInventory.ContainsKey("C_GEM")) {
						this.CurrentInventory["C_GEM"] -= (UInt32)(10 * quantity);
					}
					Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
					break;
				default:
					this.SynchronizeInventory(()=>
					{Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
					 if (callback != null) {
						callback();
						}
					}, errorCallback);
						// Returns so the callback at the end of the switch does not run as well;
						// the reload path runs it itself.
						return;
				}
				if (callback != null) {
					callback();
				}
			}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.BuyItemPackage(itemLabel, price, quantity, callback, errorCallback);
				}, errorCallback, BelviniaErrorLevel.BlockingError);
			},
			(int)quantity
			);
	}

	/// <summary>
	/// Buys a package object. For each content item it adds item quantity × purchase quantity to
	/// the local copy when one exists, then takes price × quantity. For example, a package holding
	/// 3 of an item bought twice adds 6.
	/// </summary>
	public void BuyItemPackage(Belvinia.Entities.ItemPackage package, Price price, int quantity, Action callback, Action errorCallback) {
		this.TransactionService.BuyPackage<Belvinia.Entities.ItemPackage>(
			package,
			price,
			(BuyTransaction buyTransaction) => {
					for (int i = 0; i < package.content.items.Count; i++) {
					if (this.CurrentInventory != null) {
								if (this.CurrentInventory.ContainsKey(package.content.items[i].item_label))
							{
									this.CurrentInventory[package.content.items[i].item_label] += (uint)(package.content.items[i].quantity * quantity);
							}
								else {
									this.CurrentInventory[package.content.items[i].item_label] = (uint)(package.content.items[i].quantity * quantity);
							}
						}
					}
				// The price loop runs outside the null check, so CurrentInventory must exist and
				// hold each price key.
				foreach (var priceItem in price) {
					CurrentInventory[priceItem.Key] -= priceItem.Value * (uint)quantity;
				}
				
				Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.BuyItemPackage(package, price, quantity, callback, errorCallback);
				}, errorCallback, BelviniaErrorLevel.BlockingError);
			},
			(int)quantity
			);
	}

	/// <summary>
	/// The shop's item packages, replaced as a whole by SynchronizeItemsPackages.
	/// </summary>
	public List<Belvinia.Entities.ItemPackage> ItemPackages = new List<ItemPackage>();
	/// <summary>
	/// An empty Criteria has no filters, so every package the resources service returns is loaded.
	/// </summary>
	public void SynchronizeItemsPackages(Action callback = null, Action errorCallback = null) {
		var criteria = new Criteria();
		
		this.ResourcesService.Get<Belvinia.Entities.ItemPackage>(
			criteria,
			(ItemPackage[] packages) => {
				ItemPackages = new List<ItemPackage>(packages);
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.SynchronizeItemsPackages(callback, errorCallback);
				}, errorCallback, BelviniaErrorLevel.BlockingError);
			});
	}
	
	/// <summary>
	/// Coin packs are the packages whose label contains COINS_PACK, sorted by the quantity of their
	/// first content item, smallest first.
	/// </summary>
	public List<ItemPackage> GetCoinsPackages() {
		return ItemPackages.Where(x => x.label.Contains ("COINS_PACK")).OrderBy(x => x.content.items[0].quantity).ToList<ItemPackage>();
	}
	/// <summary>
	/// Gacha packs are sorted by the C_GEM amount in their first price entry, so each needs at
	/// least one price with that key.
	/// </summary>
	public List<ItemPackage> GetGachaPackages() {
		return ItemPackages.Where(x => x.label.Contains ("GACHA_PACK")).OrderBy(x => x.content.price[0]["C_GEM"]).ToList<ItemPackage>();
	}

	/// <summary>
	/// Loads every IAP package and hands them to IAPManager after initialising it.
	/// </summary>
	public void SynchronizeIAP(Action callback = null, Action errorCallback = null) {
		var criteria = new Criteria();
		this.ResourcesService.Get<IAPPackage>(
			criteria,
			(IAPPackage[] packages) => {
				// Init runs before SynchronizePackages on each sync.
				Singleton<IAPManager>.Instance.Init();
				Singleton<IAPManager>.Instance.SynchronizePackages(packages);
				if (callback != null) {
					callback();
				}
			},
			(Exception error) => {
				this.HandleError(error, () => { this.SynchronizeIAP(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError);
			});
	}

    /// <summary>
    /// Fetches the new messages addressed to the current profile and parses each body as JSON into
    /// BelviniaMessageData. Bodies that give null are skipped. The list replaces
    /// GameDataManager.Messages and is passed to the callback.
    /// </summary>
    public void GetMyMessages(Action<List<BelviniaMessageData>> callback = null, Action errorCallback = null) {
        Criteria criteria = new Criteria();
        // The current profile must be set, since its ID is read for the filter.
        criteria.Filters["destination"] = new Criteria.Filter() { Value = this.ProfilesService.CurrentProfile.ID };
        criteria.Filters["status"] = new Criteria.Filter() { Value = "new" };
        this.MessageService.Get(
            criteria,
            (Message[] messages) => {
                List<BelviniaMessageData> list = new List<BelviniaMessageData>();
                for (int i = 0; i < messages.Length; ++i) {
	                    Belvinia.Entities.Message message = messages[i];
	                    WyrmTale.JSON json = new WyrmTale.JSON();
	                    json.serialized = message.body;
	                    // The "Message" key picks which JSON object is converted to message data.
	                    BelviniaMessageData data = (BelviniaMessageData)json.ToJSON("Message");
	                    Debug.Log("new data = " + data);
	                    // The raw message is kept on the data so SetMessageRead can update it
	                    // later.
	                    if (data != null) {
	                        data.BelviniaMessage = message;
	                        list.Add(data);
	                    }
                }
                Singleton<GameDataManager>.Instance.Messages = list;
                if (callback != null) {
                    callback(list);
                }
            },
            (Exception error) => {
                HandleError(error, () => { GetMyMessages(callback, errorCallback); }, errorCallback);
            }, false
        );
    }

    /// <summary>
    /// Marks the message read on the server, then claims its reward. The status is changed locally
    /// before the request, and a retry re-sends the same object.
    /// </summary>
    public void SetMessageRead(BelviniaMessageData message, Action callback, Action errorCallback) {
        // The service takes the error handler first, then an unused slot passed as null, then the
        // success callback.
        message.BelviniaMessage.status = "read";
        MessagesService.Instance.Update(
            message.BelviniaMessage.ID,
            message.BelviniaMessage,
            (Exception error) => {
                HandleError(error, () => { SetMessageRead(message, callback, errorCallback); }, errorCallback);
            },
            null,
            () => {
                // The reward is claimed only after the read status is saved.
                Singleton<GameDataManager>.Instance.ClaimReward(message.RewardType, message.RewardAmount, -1, string.Empty, callback, errorCallback);
            }
        );
    }

	/// <summary>
	/// The message is converted to WyrmTale.JSON and its serialized text becomes the body, the same
	/// form GetMyMessages parses.
	/// </summary>
	public void SendBelviniaMessage(BelviniaMessageData message, string recipientdId, Action callback = null, Action errorCallback = null) {
		string content = ((WyrmTale.JSON)message).serialized;
		Belvinia.Services.MessagesService.Instance.Create(
			recipientdId,
			content,
			(Message resultMessage) => {
				if(callback != null)
				{
					callback();
				}
			},
			(Exception error) => { HandleError(error, () => { SendBelviniaMessage(message, recipientdId, callback, errorCallback); }, errorCallback, BelviniaErrorLevel.BlockingError); }
			);
	}
	#endregion

	#region Gacha
	/// <summary>
	/// Fills the three gacha compositions in PlayerData. It copies them from the profile's
	/// read-only gacha status when present. Otherwise it makes three requests and calls back when
	/// the last one answers. A failure in any request, once retried, starts all three again.
	/// </summary>
	public void SynchronizeGachas(Action callback, Action errorCallback) {

		// CurrentProfile and its properties must be loaded here; SynchronizeData runs this after
		// the profile step.
		if(CurrentProfile.properties.read_only == null
		   || CurrentProfile.properties.read_only.gacha_status == null)
		{
		// Shared by the three response lambdas; each success lowers it, and the one that reaches
		// zero runs callback.
		int gachasToSync = 3;
		gachaService.GetCurrentGacha(CurrentProfile , GachaType.NORMAL_GACHA,
			(int[] gacha) => {
				Singleton<GameDataManager>.Instance.PlayerData.NormalGachaComposition = gacha;
				gachasToSync--;
				if(gachasToSync == 0 && callback != null)
				{
					callback();
				}
			},
			(Exception error) => {
				HandleError (error, () => {
					SynchronizeGachas (callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
			});
		gachaService.GetCurrentGacha(CurrentProfile , GachaType.SUPER_GACHA,
			(int[] gacha) => {
				Singleton<GameDataManager>.Instance.PlayerData.SuperGachaComposition = gacha;
				gachasToSync--;
				if(gachasToSync == 0 && callback != null)
				{
					callback();
				}
			},
			(Exception error) => {
				HandleError (error, () => {
					SynchronizeGachas (callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
			});
		gachaService.GetCurrentGacha(CurrentProfile , GachaType.HYPER_GACHA,
			(int[] gacha) => {
				Singleton<GameDataManager>.Instance.PlayerData.HyperGachaComposition = gacha;
				gachasToSync--;
				if(gachasToSync == 0 && callback != null)
				{
					callback();
				}
			},
			(Exception error) => {
				HandleError (error, () => {
					SynchronizeGachas (callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
			});
		}
		else
		{
			Singleton<GameDataManager>.Instance.PlayerData.NormalGachaComposition = CurrentProfile.properties.read_only.gacha_status.simple;
			Singleton<GameDataManager>.Instance.PlayerData.SuperGachaComposition = CurrentProfile.properties.read_only.gacha_status.super;
			Singleton<GameDataManager>.Instance.PlayerData.HyperGachaComposition = CurrentProfile.properties.read_only.gacha_status.hyper;
			if(callback != null)
			{
				callback();
			}
		}
	}
	/// <summary>
	/// Fetches one gacha's composition and stores it under the matching PlayerData field. An
	/// unknown type only logs, then still calls back.
	/// </summary>
	public void GetGachaStatus(GachaType gt, Action callback, Action errorCallback) {
		gachaService.GetCurrentGacha(CurrentProfile , gt,
			(int[] gacha) => {
			switch(gt) {
			case GachaType.NORMAL_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.NormalGachaComposition = gacha;
				break;
			case GachaType.SUPER_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.SuperGachaComposition = gacha;
				break;
			case GachaType.HYPER_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.HyperGachaComposition = gacha;
				break;
			default:
				Debug.LogError("Error invalid gacha type in GetGachaStatus");
				break;
			}
			if(callback != null)
			{
				callback();
			}
		},
			(Exception error) => {
			HandleError (error, () => {
				GetGachaStatus (gt, callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
		});
	}


	/// <summary>
	/// During the gacha tutorial step it returns a random rare card without contacting the server.
	/// Otherwise it asks the gacha service. Either way the card id goes to callback, which must not
	/// be null.
	/// </summary>
	public void GetCard(GachaType gt, Action<string> callback, Action errorCallback) {
		if(Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Gacha)
		{
			callback(Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity(CardRarity.Rare).serialNumber.ToString());
		}
		else
		{
		gachaService.GetCard(CurrentProfile , gt, 
			(string cardId) => {
			callback(cardId);
		},
			(Exception error) => {
			HandleError (error, () => {
				GetCard (gt, callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
		});
		}
	}

	/// <summary>
	/// Asks the gacha service to remove cards. InvalidOperationException counts as success. For
	/// other errors, cancelling the popup rolls the card collection back to the last accepted
	/// string while online, then runs errorCallback.
	/// </summary>
	public void RemoveCards(string[] ids, Action callback, Action errorCallback) {
		gachaService.RemoveCards(CurrentProfile , ids, callback,
			(Exception error) => {
			// No retry popup is shown for this exception type.
			if( error is Belvinia.InvalidOperationException) {
				if(callback != null)
				{
					callback();
				}
			}
			else
			{
				HandleError (error, () => {
					RemoveCards (ids, callback, errorCallback);
				}, () => {
					// Offline there is no server-accepted string to return to, so the rollback is
					// skipped.
					if(!Singleton<GameDataManager>.Instance.IsOffline)
					{
						((CyclingStarsProfile)ProfilesService.CurrentProfile).properties["CardsCollection"] = Singleton<GameDataManager>.Instance.PlayerData.GetCurrentServerCardCollectionString();
						Singleton<GameDataManager>.Instance.PlayerData.RollbackCardCollection();
					}
					if (errorCallback != null) {
					errorCallback();
					}
				}, BelviniaErrorLevel.BlockingError);
			}
		});
	}

	/// <summary>
	/// Converts each card to its serial number text and calls the array overload.
	/// </summary>
	public void RemoveCards(List<CardData> cardsList, Action callback, Action errorCallback) {
		string[] tempTable = new string[cardsList.Count];
		for(int i = 0; i < cardsList.Count; i++){
			tempTable [i] = cardsList[i].StaticData.serialNumber.ToString ();
		}
		RemoveCards (tempTable, callback, errorCallback);
	}

	/// <summary>
	/// Passes the call through to the gacha service with the current profile; failures show a
	/// blocking retry popup.
	/// </summary>
	public void GiveCard(string cardId, string serviceId, string content, Action callback, Action errorCallback) {
		gachaService.GiveCard(CurrentProfile , cardId, serviceId, content, callback,
			(Exception error) => {
			HandleError (error, () => {
				GiveCard (cardId, serviceId, content, callback, errorCallback);
			},errorCallback, BelviniaErrorLevel.BlockingError);
		});
	}

	/// <summary>
	/// Resets one gacha and stores the returned composition, using the same type switch as
	/// GetGachaStatus.
	/// </summary>
	public void ResetGacha(GachaType gt, Action callback, Action errorCallback) {
		gachaService.ResetGacha(CurrentProfile , gt,
			(int[] gacha) => {
			switch(gt) {
			case GachaType.NORMAL_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.NormalGachaComposition = gacha;
				break;
			case GachaType.SUPER_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.SuperGachaComposition = gacha;
				break;
			case GachaType.HYPER_GACHA:
				Singleton<GameDataManager>.Instance.PlayerData.HyperGachaComposition = gacha;
				break;
			default:
				Debug.LogError("Error invalid gacha type in GetGachaStatus");
				break;
			}
			if(callback != null)
			{
				callback();
			}
		},
			(Exception error) => {
			HandleError (error, () => {
				ResetGacha (gt, callback, errorCallback); },errorCallback, BelviniaErrorLevel.BlockingError);
		});
	}
	#endregion
    #region Settings

	/// <summary>
	/// Reads the forced and available Android version settings and compares them with the running
	/// version. An outdated forced version shows a popup whose only action ends the session and
	/// opens the store, without calling callback. An outdated available version offers the same
	/// action or lets the player continue with callback. A failure shows a critical popup whose
	/// cancel ends the session.
	/// </summary>
	public void CheckVersionSettings(Action callback, Action errorCallback) {
		Criteria criteria = new Criteria();
		criteria.Filters["description"] = new Criteria.Filter(){ Value = "ANDROID_VERSION_FILTER" };
		
		this.ResourcesService.Get<Setting>(
			criteria,
			(Setting[] settings) => {
			Setting forced = null;
				Setting available = null;
				for (int i = 0; i < settings.Length; i++) {
					if(settings[i].label == "S_VERSION_FORCED_ANDROID") {
						forced = settings[i];
					}
					else if(settings[i].label == "S_VERSION_AVAILABLE_ANDROID") {
						available = settings[i];
					}
				}
				// With no forced setting the forced check is skipped and only the available
				// version is checked.
				if(forced != null)
				{
					bool updated = true;
					// The running version string comes from TrackedBundleVersion.
					TrackedBundleVersionInfo currentVersion = new TrackedBundleVersion().current;
					//minor update
					var currentVersionArray = currentVersion.version.Split(new char[]{'.'});
					// Each part must parse as an integer, or Convert.ToInt32 throws.
					var serverVersionArray = ((string)forced.content.data).Split(new char[]{'.'});
					// Compares part by part. A larger running part stops the loop as up to date; a
					// smaller or missing part marks it outdated. For example, 1.4.2 against 1.3.9
					// stops at the second part and counts as up to date, while 1.2 against 1.2.1
					// has no third part and is outdated.
					for(int j = 0; j < serverVersionArray.Length; j++) {
						if(j < currentVersionArray.Length && Convert.ToInt32(currentVersionArray[j]) > Convert.ToInt32(serverVersionArray[j])) {
							break;
						}
						else if(j >= currentVersionArray.Length || Convert.ToInt32(currentVersionArray[j]) < Convert.ToInt32(serverVersionArray[j])) {
							updated = false;
						}
					}
					if(!updated) {
						MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
						var notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
						// The popup has no cancel action, so the sync chain waits here until the
						// player leaves through the update button.
						notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("NEW_VERSION_REQUIRED"), Localization.Get("NEW_VERSION_REQUIRED_DESCRIPTION"), null, () => { 
							if (errorCallback != null) {
								errorCallback(); }
							EndSession();
							Application.OpenURL("market://details?id=fr.selrolor.cyclingstars");
						}, MenuPopup_Notification.ImageToDisplayType.None, true, string.Empty, Localization.Get("UPDATE"));
						return;
					}
				}
				// Without an available-version setting, the callback runs straight away.
				if(available != null) {
					// Same part-by-part comparison, against the available version.
					bool updated = true;
					TrackedBundleVersionInfo currentVersion = new TrackedBundleVersion().current;
					//patch update
					var currentVersionArray = currentVersion.version.Split(new char[]{'.'});
					var serverVersionArray = ((string)available.content.data).Split(new char[]{'.'});
					for(int j = 0; j < serverVersionArray.Length; j++) {
						if(j < currentVersionArray.Length && Convert.ToInt32(currentVersionArray[j]) > Convert.ToInt32(serverVersionArray[j])) {
							break;
						}
						else if(j >= currentVersionArray.Length || Convert.ToInt32(currentVersionArray[j]) < Convert.ToInt32(serverVersionArray[j])) {
							updated = false;
						}
					}
					if(!updated) {
						MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
						var notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
						// Choosing to update ends the session just like the forced case. Declining
						// continues the sync through callback.
						notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("NEW_VERSION_AVAILABLE"), Localization.Get("NEW_VERSION_AVAILABLE_DESCRIPTION"), ()=>{ 
							if (errorCallback != null) { errorCallback(); }
							EndSession();
							Application.OpenURL("market://details?id=fr.selrolor.cyclingstars"); 
						}, () => {
							if(callback!= null) {
								callback();
							}
						}, MenuPopup_Notification.ImageToDisplayType.None, true, Localization.Get("UPDATE"), Localization.Get("NO_THANKS"));
					}
					else if(callback != null) {
						callback();
					}
				}
				else if(callback != null) {
					callback();
				}
			},
			(Exception error) => {
				HandleError(error, () => {
					CheckVersionSettings(callback, errorCallback);
				}, errorCallback, BelviniaErrorLevel.BlockingCriticalError);
			});
	}


	#endregion

	/// <summary>
	/// Subscribes the device token to the "global" topic. Failures default to SilentError, which
	/// only runs errorCallback, unless HandleError raises the level for the exception type.
	/// </summary>
	public void Subscribe(string devtoken, Action callback = null, Action errorCallback = null) {
		this.TopicsService.Subscribe("global", PushHelpers.CreateGCMSettings("YOUR_GCM_SENDER_ID", devtoken),
			callback, //if success
			(Exception error) => { this.HandleError(error, () => { this.Subscribe(devtoken, callback, errorCallback); },
				errorCallback, BelviniaErrorLevel.SilentError); }
			);
	}
	/// <summary>
	/// Leaves the "global" topic, with the same silent error handling as Subscribe.
	/// </summary>
	public void Unsubscribe(Action callback = null, Action errorCallback = null) {
		this.TopicsService.Unsubscribe("global",
			callback, //if success
			(Exception error) => { this.HandleError(error, () => {
				this.Unsubscribe(callback, errorCallback); }, errorCallback, BelviniaErrorLevel.SilentError); }
			);
	}


    
    /// <summary>
    /// True while a plain GetTime request is outstanding, so repeated calls with no callbacks are
    /// dropped.
    /// </summary>
    private bool getTimeInProgress = false;
    /// <summary>
    /// True while the no-internet popup flow of ResynchTime is active. Non-forced GetTime calls
    /// then join its queue.
    /// </summary>
    private bool resynchronizingTime = false;
    /// <summary>
    /// Callbacks waiting on the resync: successes run after time is fetched, and errors run if the
    /// player cancels. Both lists are emptied after either outcome and by EndSession.
    /// </summary>
    private List<Action> syncTimeCallbacks = new List<Action>();
    private List<Action> syncTimeErrorCallbacks = new List<Action>();
	/// <summary>
	/// Fetches server time into ServerTime. A call with no callbacks is dropped while another is in
	/// flight. A non-forced call during a resync is queued on it. A failure hands the callbacks to
	/// ResynchTime, which shows the no-internet popup.
	/// </summary>
	public void GetTime(Action callback = null, Action errorCallback = null, bool forced = false) {
		// Only calls with no callbacks are dropped; calls with callbacks always issue their own
		// request.
		if (callback == null && errorCallback == null && this.getTimeInProgress && !forced)
			return;
		// Joining the resync queue means this caller's callback runs when the popup's retry
		// succeeds.
		if (this.resynchronizingTime && !forced) {
            ResynchTime (callback, errorCallback);
			return;
		}
		getTimeInProgress = true;
		this.UtilsService.GetTime(
			serverTime => {
				getTimeInProgress = false;
				ServerTime.Update(serverTime);
				if (callback != null) {
					callback();
				}
			},
			error => {
				getTimeInProgress = false;
				Debug.LogWarning("GetTime fail");
				// The flag is cleared before the resync so later plain calls are not dropped.
				ResynchTime(callback, errorCallback);
			});
	}

	/// <summary>
	/// Queues the given callbacks and shows a no-internet popup. Retry shows a loading popup,
	/// clears ServerTime and fetches the time again; success runs every queued callback. Cancel
	/// runs every queued error callback and ends the session. A call with no callbacks, unless
	/// forced, becomes a plain GetTime.
	/// </summary>
	public void ResynchTime(System.Action callback = null, System.Action errorCallback = null, bool forceResync = false) {
		if(callback == null && errorCallback == null && !forceResync) {
			this.GetTime();
			return;
		}
		if(callback != null) {
			syncTimeCallbacks.Add(callback);
		}
		if(errorCallback != null) {
			syncTimeErrorCallbacks.Add(errorCallback);
		}
		// While a resync is active, new callbacks join the queue and no second popup is shown.
		if(this.resynchronizingTime) {
			//should not occur
			Debug.LogWarning("synch time in progres");
			return;
		}
		this.resynchronizingTime = true;
		// ServerTime is cleared before fetching, so code that checks ServerTime.IsUpdated waits
		// for this resync.
		System.Action retryCallback = () => {
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
			ServerTime.Invalidate();
			Debug.LogWarning("start synch time");
			this.UtilsService.GetTime(
				(DateTime serverTime) => {
					ServerTime.Update(serverTime);
					// The flag is cleared before the queued callbacks run, so a callback that
					// starts a new time check is not queued behind this one.
					this.resynchronizingTime = false;
					MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
					for(int i = 0; i < syncTimeCallbacks.Count; i++) {
						syncTimeCallbacks[i]();
					}
					syncTimeCallbacks.Clear();
					syncTimeErrorCallbacks.Clear();
				},
				(Exception error) => {
					Debug.LogWarning("synch time fail " + error);
					this.resynchronizingTime = false;
					MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
					// forceResync makes the call show the popup again even with no new callbacks,
					// and the queue built so far is kept.
					this.ResynchTime(forceResync: true);
				});
		};
		// Cancelling gives up on every waiting caller, then ends the session.
		System.Action cancelCallback = () => {
			this.resynchronizingTime = false;
			for(int i = 0; i < syncTimeErrorCallbacks.Count; i++) {
				syncTimeErrorCallbacks[i]();
			}
			syncTimeCallbacks.Clear();
			syncTimeErrorCallbacks.Clear();
			this.EndSession();
		};
		MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
		var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
		notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("NO_INTERNET_TITLE"), Localization.Get("NO_INTERNET_DESC"), retryCallback, cancelCallback);
	}

    //Idem potency
	private int lastIdemPotency = -1;
	/// <summary>
	/// Callers such as AddGoldToInventory get a key before AddItemsToMyInventory adds it to the
	/// dictionary; lastIdemPotency still keeps two calls in the same millisecond from sharing it.
	/// Example: two calls at 3,723,004 return 3,723,004 and 3,723,005.
	/// </summary>
	public int GetIdemPotency(){
		// Builds an idempotency key as milliseconds since local midnight, so values run from 0 to
		// 86,399,999. For example, 01:02:03.004 gives 4 + 3*1000 + 2*60000 + 1*3600000 =
		// 3,723,004. A key equal to the previous one or still in the dictionary is raised by one
		// until it is free.
		int value = DateTime.Now.Millisecond+DateTime.Now.Second*1000 + DateTime.Now.Minute*60*1000 +DateTime.Now.Hour*60*60*1000;
		while (value == lastIdemPotency || idemPotencyInventoryInfoDictionary.ContainsKey(value)) {
			value++;
		}
		lastIdemPotency = value;
		return value;
	}
    
	#region Error Handling

	/// <summary>
	/// Selects how HandleError reacts. BlockingError gives retry and cancel, BlockingCriticalError
	/// also ends the session on cancel, CriticalError has no retry, SilentError only cancels,
	/// NoNetworkError waits for a time resync, and IdemPotencyError checks the inventory.
	/// </summary>
	public enum BelviniaErrorLevel {
		BlockingError,
		BlockingCriticalError,
		CriticalError,
		SilentError,
        NoNetworkError,
        IdemPotencyError
	}
	/// <summary>
	/// Chooses the reaction by error type and then by level. With ignoreSessionInvalid set,
	/// IllegalAccessException is dropped without running any callback. Otherwise it is raised to
	/// CriticalError. PreconditionFailedException becomes IdemPotencyError and
	/// ServerUnreachableException becomes NoNetworkError. Other errors, null among them, keep the
	/// level the caller gave, so callers pass a plain Exception to force a level.
	/// </summary>
	public void HandleError(Exception error, Action retryCallback, Action cancelCallback, BelviniaErrorLevel errorLevel = BelviniaErrorLevel.BlockingError, int idemPotency = 0) {
        if (error != null) {
            if (error is Belvinia.IllegalAccessException) {
                if (this.ignoreSessionInvalid == true) {
                    return;
                }
                errorLevel = BelviniaErrorLevel.CriticalError;
            }
            else if (error is Belvinia.PreconditionFailedException) {
                errorLevel = BelviniaErrorLevel.IdemPotencyError;
            }
            else if (error is Belvinia.ServerUnreachableException) {
                errorLevel = BelviniaErrorLevel.NoNetworkError;
            }
            Debug.LogError("Belvinia error " + error.ToString());
	}
        // retryCallback usually calls the failed method again with the same arguments, and
        // cancelCallback is the caller's errorCallback or a rollback wrapped around it.
        switch (errorLevel) {
            case BelviniaErrorLevel.BlockingError: {
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                    var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                    notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("BELVINIA_ERROR"), Localization.Get("SYNC_ERROR_DESC"), retryCallback, cancelCallback);
                    break;
			}
		    case BelviniaErrorLevel.BlockingCriticalError: {
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                    var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                    notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("BELVINIA_BLOCKING_ERROR"), Localization.Get("SYNC_ERROR_DESC"), retryCallback, () => {
							if (cancelCallback != null) { cancelCallback(); }
							this.EndSession(); });
                    break;
                }
            // The retry waits in the time-resync queue, so it runs only after the server is
            // reached again; cancelling the popup ends the session.
            case BelviniaErrorLevel.NoNetworkError: {
					this.ResynchTime(retryCallback, cancelCallback);
				break;
				}
			// No retry is offered; dismissing the popup runs cancelCallback and ends the session.
			case BelviniaErrorLevel.CriticalError: {
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                    var notificationCode = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                    notificationCode.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("BELVINIA_CRITICAL_ERROR"), Localization.Get("SYNC_ERROR_DESC"), null, () => {
							if (cancelCallback != null) { cancelCallback(); }
							this.EndSession(); });
                    break;
                }
            case BelviniaErrorLevel.SilentError: {
                    if (cancelCallback != null) {
                        cancelCallback();
                    }
                    break;
                }
            // A precondition failure on an idempotent request can mean an earlier attempt already
            // went through. If the key is tracked and not yet settled, it marks it done, reloads
            // the inventory and compares the tracked item with the expected value. Example: gold
            // 500 plus 100 expects 600; a server value of 600 runs the success callback, and 500
            // runs the error callback. An untracked key does nothing.
            case BelviniaErrorLevel.IdemPotencyError: {
                    Debug.LogError("Idem Potency Error " + idemPotency + " in dict ? " + idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency));
                    if(idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency)) {
                        if(!idemPotencyInventoryInfoDictionary[idemPotency].done) {
                            Debug.LogError("Idem Potency Error first time, do the callbacks");
                            // Marking it done first means a late success reply for the same key
                            // only logs instead of applying the change to the local copy again.
                            idemPotencyInventoryInfoDictionary[idemPotency].done = true;
                            //check if expectedValue is the actual value
                            SynchronizeInventory(() => {
                                // SynchronizeInventory has replaced CurrentInventory with the
                                // server copy, so the comparison below reads server values.
                                Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(CurrentInventory);
                                Debug.LogError("expected inventory = " + idemPotencyInventoryInfoDictionary[idemPotency].expectedValue);
                                // An exact match means the earlier attempt succeeded, so the
                                // caller's success callback runs without sending again.
                                if(CurrentInventory.ContainsKey(idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey) && CurrentInventory[idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey] == idemPotencyInventoryInfoDictionary[idemPotency].expectedValue) {
                                    Debug.LogError("inventory value = " + CurrentInventory[idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey]);
                                    if(idemPotencyInventoryInfoDictionary[idemPotency].callback != null) {
                                        idemPotencyInventoryInfoDictionary[idemPotency].callback();
                                    }
                                }
                                else if(!CurrentInventory.ContainsKey(idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey) && idemPotencyInventoryInfoDictionary[idemPotency].expectedValue == 0 )
                                {
                                    Debug.LogError("inventory value = 0");
                                    if(idemPotencyInventoryInfoDictionary[idemPotency].callback != null) {
                                        idemPotencyInventoryInfoDictionary[idemPotency].callback();
                                    }
                                }
                                else {
											if(CurrentInventory.ContainsKey(idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey)) {
												Debug.LogError("inventory sync error"+CurrentInventory[idemPotencyInventoryInfoDictionary[idemPotency].inventoryKey]);
											}
											else {
												Debug.LogError("inventory sync error");
											}
                                    // A mismatch is reported through the caller's error callback;
                                    // the local copy already holds the server's values.
                                    if(idemPotencyInventoryInfoDictionary[idemPotency].errorCallback != null) {
                                        idemPotencyInventoryInfoDictionary[idemPotency].errorCallback();
                                    }
                                }
                                // Gives back this key's count on every outcome, and the error path
                                // below does the same.
                                RemoveIdemPotencyInfoFromDict(idemPotency);
                            }, () => {
                                // Reached when the inventory reload fails and its popup is
                                // cancelled; the caller's error callback runs.
                                if(idemPotencyInventoryInfoDictionary[idemPotency].errorCallback != null) {
                                    idemPotencyInventoryInfoDictionary[idemPotency].errorCallback();
                                }
                                RemoveIdemPotencyInfoFromDict(idemPotency);
								}, false);
                        }
                        else {
                            // Another path already settled this key; only its count is given back.
                            Debug.LogError("Idem Potency Error callbacks already done");
                            RemoveIdemPotencyInfoFromDict(idemPotency);
                        }
                    }
                    break;
			}
		}
	}

    /// <summary>
    /// Takes one away from the key's count and removes the entry at zero. Example: the original
    /// call plus one retry give a count of 2, and both completions bring it to 0, removing it.
    /// </summary>
    private void RemoveIdemPotencyInfoFromDict(int idemPotency) {
        if(idemPotencyInventoryInfoDictionary.ContainsKey(idemPotency)) {
            idemPotencyInventoryInfoDictionary[idemPotency].count -= 1;
            if (idemPotencyInventoryInfoDictionary[idemPotency].count <= 0) {
                idemPotencyInventoryInfoDictionary.Remove(idemPotency);
            }
        }
    }

	/// <summary>
	/// Logs out and resets session state. Queued time callbacks are dropped without running. The
	/// profile, inventory, friend profiles, Facebook flag, score cache and idempotency entries are
	/// cleared. The login screen opens, popups are cleared and PlayerData is reset, and then the
	/// controller's requests are aborted.
	/// </summary>
	public void EndSession() {
		SessionsService.Logout();
        // Set right after logout, so session errors from requests still in flight are dropped by
        // HandleError.
        ignoreSessionInvalid = true;
		isLoggedIn = false;
        resynchronizingTime = false;
        getTimeInProgress = false;
        syncTimeCallbacks.Clear();
        syncTimeErrorCallbacks.Clear();
		ClearCachedScore ();
		FriendProfileList = null;
		CurrentProfile = null;
		CurrentInventory = null;
		FacebookEnabled = false;
        // Replies that still arrive later find no entry and only log, so no caller callbacks run
        // for them.
        idemPotencyInventoryInfoDictionary.Clear();
        // The login screen opens before the popup stack is cleared, so popups opened for it are
        // removed too.
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Login);
        MenusPopupsManager.Instance.ClearPopupStack();
		Resources.UnloadUnusedAssets ();
		Singleton<GameDataManager>.Instance.TournamentPlayed = null;
		if(Singleton<GameDataManager>.Instance.PlayerData != null) {
			Singleton<GameDataManager>.Instance.PlayerData.ResetData();
		}
            belviniaController.AbortAllRequests();
        }
		/// <summary>
		/// Aborts pending requests without resetting any of the session state that EndSession
		/// clears.
		/// </summary>
		public void AbortAllRequests() {
			belviniaController.AbortAllRequests();
		}
	#endregion
	}
