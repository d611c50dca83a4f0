/*
 * Wraps the Facebook SDK (FB) for the game: setup, login and logout, the player's profile and
 * friends, app requests used as in-game messages, outgoing energy, help, reward and overtake
 * requests, invites and feed posts. Login runs as a chain: Login, then FB.Login and LoginResult,
 * then OnLoggedIn, then GetInfoCallback, which loads the profile, then app requests, then friends,
 * and only then calls the stored login callback. The state field gates Init and Login, while
 * profile, currentUser and the cached friends list feed the getters and are cleared on Logout.
 * Received app requests become BelviniaMessageData entries in GameDataManager.LocalMessages, and
 * repeated Request messages are grouped in DuplicatedMessagesDictionary so that deleting one
 * deletes all its copies. Per-friend send times are saved through SaveLoadManager to limit rewards
 * to one per day.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;
using Facebook;


/// <summary>
/// Reached through Singleton&lt;FacebookManager&gt;.Instance, which is also how this class reads
/// its own user id when building outgoing payloads.
/// </summary>
public class FacebookManager : Singleton<FacebookManager>
{
	/// <summary>
	/// Init runs only from NOT_INITIALIZED, and Login only from INITIALIZED or LOGGED_OUT.
	/// LOGGED_IN is set in GetInfoCallback once the profile has been parsed, not when the SDK
	/// session opens.
	/// </summary>
	private enum FacebookManagerState
	{
		NOT_INITIALIZED = 0,
		INITIALIZING,
		INITIALIZED,
		LOGGING_IN,
		LOGGED_IN,
		LOGGING_OUT,
		LOGGED_OUT			
	}

	FacebookManagerState state = FacebookManagerState.NOT_INITIALIZED;
	Dictionary<string, object> profile;	
	/// <summary>
	/// Kept in fields because the login chain crosses several SDK callbacks. A later Login call
	/// replaces them.
	/// </summary>
	Action loginCallback;
	Action<string> loginErrorCallback;
	/// <summary>
	/// Shared by every GetFriends caller. Only the most recent caller's callbacks fire when a load
	/// finishes.
	/// </summary>
	Action<List<FacebookUser>> friendsCallback;
	Action<string> friendsErrorCallback;
	/// <summary>
	/// Null means not loaded yet; Logout resets it so the next GetFriends call fetches again.
	/// </summary>
	List<FacebookUser> friends;
	FacebookUser currentUser;

	/// <summary>
	/// Each key is a Request message kept in LocalMessages. Its list holds matching copies that
	/// were left out of LocalMessages, and DeleteRequest(BelviniaMessageData) deletes those copies
	/// together with the key.
	/// </summary>
	public Dictionary<BelviniaMessageData, List<BelviniaMessageData>> DuplicatedMessagesDictionary = new Dictionary<BelviniaMessageData, List<BelviniaMessageData>>();

	/// <summary>
	/// Filled in the same order as friends by GetFriendsCallback.
	/// </summary>
	private string[] friendIds;

	public void Awake()
	{
		Init();
	}

	/// <summary>
	/// Awake calls this, so later calls return early. State stays INITIALIZING until
	/// OnInitComplete, and a Login made before then shows the error popup.
	/// </summary>
	public void Init()
	{
		if (state != FacebookManagerState.NOT_INITIALIZED)
		{
			return;
		}

		state = FacebookManagerState.INITIALIZING;
		FB.Init(OnInitComplete, OnHideUnity, null);
	}

	public void OnInitComplete()
	{
		state = FacebookManagerState.INITIALIZED;
	}

	/// <summary>
	/// Handed to FB.Init as the hide-Unity handler; it does nothing, so the game is not paused when
	/// the SDK shows its UI.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
	}

	/// <summary>
	/// If the SDK already holds a session, the dialog is skipped and the profile is fetched
	/// directly. The permission user_friends is needed for the /me/friends call in LoadFriends.
	/// </summary>
	public void Login(Action callback, Action<string> errorCallback)
	{
		if (state == FacebookManagerState.INITIALIZED || state == FacebookManagerState.LOGGED_OUT)
		{
			loginCallback = callback;
			loginErrorCallback = errorCallback;
			state = FacebookManagerState.LOGGING_IN;

			if (FB.IsLoggedIn)
			{
				OnLoggedIn();
			}
			else
			{
				FB.Login("email,user_friends", LoginResult);
			}
		}
		else
		{
			// Any other state, including an ongoing or finished login, ends here. errorCallback is
			// not called directly; it is handed to the popup as its delegate.
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("CANT_CONNECT_TO_FACEBOOK"), Localization.Get("CANT_CONNECT_TO_FACEBOOK_DESC"), null,
			delegate()
			{
				if (errorCallback != null)
					errorCallback("CAN'T CONNECT TO FACEBOOK");
			},
			MenuPopup_Notification.ImageToDisplayType.None);
		}
	}

	/// <summary>
	/// Checks FB.IsLoggedIn instead of the result, so both a cancelled dialog and an error take the
	/// else branch. State drops back to INITIALIZED so Login can be tried again.
	/// </summary>
	void LoginResult(FBResult result)
	{
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
		}
		else
		{
			state = FacebookManagerState.INITIALIZED;

			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("CANT_CONNECT_TO_FACEBOOK"), Localization.Get("CANT_CONNECT_TO_FACEBOOK_DESC"), null,
				delegate()
			{
				if (loginErrorCallback != null)
					loginErrorCallback(result.Error);	
			},
			MenuPopup_Notification.ImageToDisplayType.None);
		}
	}

	void OnLoggedIn()
	{
		// The profile request drives the rest of the login chain through GetInfoCallback.
		FB.API("/me?fields=id,name,first_name,last_name", Facebook.HttpMethod.GET, GetInfoCallback);
        
        // Saved at once, before the profile arrives. An empty token leaves the saved value
        // unchanged.
        if (!string.IsNullOrEmpty(FB.AccessToken))
        {
            SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.FacebookAccessToken, FB.AccessToken);
        }
	}

	/// <summary>
	/// Runs from any state with no check. It clears local messages and the friends cache and blanks
	/// the saved token and user name. The callback runs synchronously after the state reaches
	/// LOGGED_OUT.
	/// </summary>
	public void Logout(Action callback)
	{
		Singleton<GameDataManager>.Instance.LocalMessages.Clear();
		friends = null;
        SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.FacebookAccessToken, string.Empty);
        SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.FacebookUserName, string.Empty);

        state = FacebookManagerState.LOGGING_OUT;
		profile = null;
		currentUser = null;
		FB.Logout();

		Debug.Log("Facebook logout");			
		state = FacebookManagerState.LOGGED_OUT;
		if (callback != null)
		{
			callback();
		}
	}

	public bool IsLoggedIn
	{
		get
		{
			// Both must agree. During LOGGING_IN the SDK may already report a session while this
			// still returns false.
			return (FB.IsLoggedIn && state == FacebookManagerState.LOGGED_IN);
		}
	}

	public string GetUserId()
	{
        // Empty until GetInfoCallback runs. The save keys built in CanSendReward, SaveRewardSent
        // and GetFriendsForEnergyRequest begin with this value.
        if(currentUser == null)
        {
            return string.Empty;
        }        
        return currentUser.ID;        
	}

	public string GetUserName()
	{
		// profile and currentUser are set together in GetInfoCallback and cleared together in
		// Logout, so this guard stands for both.
		if (profile == null)
		{
			return string.Empty;
		}       
		return currentUser.Name;
	}

	public string GetUserPictureURL()
	{
		if (profile == null)
		{
			return string.Empty;
		}

		// Set asynchronously by the picture request in GetInfoCallback; it is null until that
		// request returns, and stays null if the request failed.
		return currentUser.PictureURL;
	}

	public string GetAccessToken()
	{
		if (profile == null)
		{
			return string.Empty;
		}

		return FB.AccessToken;
	}

	/// <summary>
	/// On error, state goes back to INITIALIZED and the login error callback gets "FACEBOOK_ERROR".
	/// On success it builds currentUser, saves the name and requests the picture without waiting
	/// for it.
	/// </summary>
	void GetInfoCallback(FBResult result)
	{
		if (result.Error != null)
		{
			state = FacebookManagerState.INITIALIZED;
			if (loginErrorCallback != null)
				loginErrorCallback("FACEBOOK_ERROR");
			return;
		}

		profile = DeserializeJSONProfile(result.Text);

		Debug.Log("facebook id = " + profile["id"] + " Facebook name = " + profile["name"]);

		currentUser = new FacebookUser();
		currentUser.ID = (string)profile["id"];
		currentUser.Name = (string)profile["name"];
        SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.FacebookUserName, currentUser.Name);

        Action<string> pictureCallback = delegate(string picUrl)
		{
			currentUser.PictureURL = picUrl;			
		};

		GetPictureURL("me", 64, 64, null, pictureCallback);

		// Set before app requests and friends load, so IsLoggedIn is already true while those two
		// requests are still running.
		state = FacebookManagerState.LOGGED_IN;

        // Two steps: app requests, then friends. loginCallback runs only after both succeed. An
        // app-request error goes through BelviniaManager.HandleError, and the delegate below is
        // what it receives as the error path.
        GetAppRequests(delegate()
        {
            GetFriends(delegate(List<FacebookUser> friends) 
	        {
                if (loginCallback != null)
                {
                    loginCallback();
                }
	        }, loginErrorCallback);            
        }, delegate()
        {
            if (loginErrorCallback != null)
                loginErrorCallback("FACEBOOK_ERROR");
        });
	}

	Dictionary<string, object> DeserializeJSONProfile(string response)
	{
		// The `as` cast yields null when the top-level JSON value is not an object.
		Dictionary<string, object> responseObject = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		return responseObject;
	}

	/// <summary>
	/// Callbacks are stored before the cache check. A cached list is returned synchronously;
	/// otherwise a single request is made.
	/// </summary>
	public void GetFriends(Action<List<FacebookUser>> callback, Action<string> errorCallback)
	{
		friendsCallback = callback;
        friendsErrorCallback = errorCallback;

        if (friends != null)
		{
			if (friendsCallback != null)
				friendsCallback(friends);
			return;
		}

		LoadFriends();
	}

	void LoadFriends()
	{
		// Reads only the first page of up to 100 friends; no further pages are requested.
		FB.API("/me/friends?limit=100&offset=0", Facebook.HttpMethod.GET, GetFriendsCallback);
	}

	/// <summary>
	/// An error leaves friends unchanged, so on a first load it stays null and the next GetFriends
	/// call requests again.
	/// </summary>
	void GetFriendsCallback(FBResult response)
	{
		if (!string.IsNullOrEmpty(response.Error))
		{
			if (friendsErrorCallback != null)
				friendsErrorCallback(response.Error);
			return;
		}        

		Debug.Log("friends list = " + response.Text);
		Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize(response.Text) as Dictionary<string, object>;

		object friendsObj;
		if (dict.TryGetValue("data", out friendsObj))
		{
			List<object> friendsList = (List<object>)friendsObj;

			friends = new List<FacebookUser>();            
			friendIds = new string[friendsList.Count];

            int cont = 0;
			// Each friend's picture is requested separately. The closure writes into the same
			// FacebookUser object held in friends, so URLs appear in the list after
			// friendsCallback has already run.
			foreach (Dictionary<string, object> dictObject in friendsList)
			{
				FacebookUser newFriend = new FacebookUser();

				newFriend.ID = (string)dictObject["id"];
				newFriend.Name = (string)dictObject["name"];

				Action<string> callback = delegate(string result)
				{					
					newFriend.PictureURL = result;
				};

				GetPictureURL(newFriend.ID, 64, 64, null, callback);

				friends.Add(newFriend);

                friendIds[cont] = newFriend.ID;
                cont++;
			}

			if (friendsCallback != null)
				friendsCallback(friends);
		}
		else
		{
			// A response without "data" also leaves friends unchanged.
			if (friendsErrorCallback != null)
				friendsErrorCallback("Response Wrong Format");
		}
	}

	/// <summary>
	/// Linear search. Returns null when friends are not loaded, the id is empty, or nothing
	/// matches.
	/// </summary>
	public FacebookUser GetFriendInfo(string facebookId)
	{
		if (friends != null)
		{
			if (friends != null && !string.IsNullOrEmpty(facebookId))
			{
				for (int i = 0; i < friends.Count; i++)
				{
					if (friends[i].ID == facebookId)
					{
						return friends[i];
					}
				}
			}				
		}
		return null;		
	}

	/// <summary>
	/// Walks the game's PlayerData.friends, not the Facebook list, and reads the same "_energySent"
	/// key that SaveRewardSent writes. When ServerTime is not synced, the result is an empty list.
	/// </summary>
	public List<object> GetFriendsForEnergyRequest()
	{		
		List<object> friendIds = new List<object>();

		if (ServerTime.IsUpdated)
		{
			for (int i = 0; i < Singleton<GameDataManager>.Instance.PlayerData.friends.Count; i++)
			{
				string facebookID = Singleton<GameDataManager>.Instance.PlayerData.friends[i].FacebookId;

				if (!string.IsNullOrEmpty(facebookID))
				{
					string SaveStringKey = GetUserId() + "_" + facebookID + "_energySent";
					string saveData = SaveLoadManager.Instance.GetString(SaveStringKey, string.Empty);

					// MaxValue marks "no usable time". A saved value is parsed with the round-trip
					// "O" format it was written in.
					DateTime energySentTime = DateTime.MaxValue;

					if (!string.IsNullOrEmpty(saveData))
					{
						energySentTime = DateTime.ParseExact(saveData, "O", CultureInfo.InvariantCulture);

						if (energySentTime != DateTime.MaxValue)
						{
							TimeSpan timer = ServerTime.Now - energySentTime;

							// Days counts whole days only. Energy sent 23 h 59 min ago gives 0, so
							// the friend is left out; 25 h ago gives 1, so the friend is included.
							// A friend never sent energy is always included.
							if (timer.Days >= 1)
							{
								//we will add the friend to the list							
								friendIds.Add(facebookID);
							}
						}
					}
					else
					{
						friendIds.Add(facebookID);
					}
				}
			}
		}

		return friendIds;
	}

	/// <summary>
	/// GetPictureURL("me", 64, 64) builds
	/// "/me/picture?g&amp;width=64&amp;height=64&amp;redirect=false". With redirect=false the Graph
	/// API returns JSON holding the URL instead of image bytes. The callback gets null on error.
	/// </summary>
	public void GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null, Action<string> callback = null)
	{
		string query = string.Format("/{0}/picture", facebookID);
		string param = width != null ? "&width=" + width.ToString() : "";
		param += height != null ? "&height=" + height.ToString() : "";
		param += type != null ? "&type=" + type : "";
		param += "&redirect=false";
	
		// "&redirect=false" is always appended, so param is never empty and the query string is
		// always added.
		if (param != "") query += "?g" + param;

		FB.API(query, Facebook.HttpMethod.GET, delegate(FBResult result)
		{
			if (result.Error != null)
			{
				if (callback != null)
					callback(null);
				return;
			}

			string url = DeserializePictureURLString (result.Text);

			if (callback != null)
				callback(url);
		});
	}

	/// <summary>
	/// Same lookup as GetFriendInfo but returns only the picture URL. That URL may still be null
	/// while its request is pending.
	/// </summary>
	public string GetFriendPictureURL(string facebookID)
	{
		if (friends != null)
		{
			for (int i = 0; i < friends.Count; i++)
			{
				if (friends[i].ID == facebookID)
				{
					return friends[i].PictureURL;
				}
			}
			return null;
		}
		return null;
	}

	string DeserializePictureURLString(string response)
	{
		return DeserializePictureURLObject(Facebook.MiniJSON.Json.Deserialize(response));
	}

	/// <summary>
	/// Expects {"data":{"url":...}} and returns null when "url" is missing.
	/// </summary>
	string DeserializePictureURLObject(object pictureObj)
	{
		var picture  = ((Dictionary<string, object>)pictureObj)["data"];
		object urlH = null;
		if (((Dictionary<string, object>) picture).TryGetValue ("url", out urlH))
			return (string) urlH;
		return null;
	}

    /// <summary>
    /// Error handling goes through HandleError at BlockingError level. Its retry delegate calls
    /// this method again with the same callbacks.
    /// </summary>
    public void GetAppRequests(Action callback, Action errorCallback)
	{

		FB.API("/me/apprequests", Facebook.HttpMethod.GET, delegate(FBResult result)
		{
			if (!string.IsNullOrEmpty(result.Error))
			{
				Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
					{
						GetAppRequests(callback, errorCallback);
					}, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
				return;
			}
			else
			{                
                WyrmTale.JSON json = new WyrmTale.JSON();				

				// When the response text is empty, LocalMessages is left as it was, but callback
				// still runs below.
				if (!string.IsNullOrEmpty(result.Text))
				{
					json.serialized = result.Text;					
					WyrmTale.JSON[] messages = json.ToArray<WyrmTale.JSON>("data");
                    Debug.Log("messages lenght " + messages.Length);

					// Maps request id to its data payload. A request with no data gets "Test" as
					// its payload, which is what SendHelpRequest's empty data produces on the
					// receiving side.
					Dictionary<string, string> fbMessages = new Dictionary<string, string>();
					for (int i = 0; i < messages.Length; i++)
					{
						Debug.Log("Data string = " + messages[i].ToString("data"));
						string data = messages[i].ToString("data");
						if (!string.IsNullOrEmpty(data))
						{
							fbMessages.Add(messages[i].ToString("id"), data);
						}
						else
						{
							fbMessages.Add(messages[i].ToString("id"), "Test");
						}
					}


					List<BelviniaMessageData> localMessages = new List<BelviniaMessageData>();

					foreach (var pair in fbMessages)
					{
						string fbRequestID = pair.Key;

						json = new WyrmTale.JSON();
						json.serialized = pair.Value;
						BelviniaMessageData message = (BelviniaMessageData)json.ToJSON("Message");

						// An unreadable payload still becomes a visible entry, with sender "FB"
						// and the request id so it can be deleted. It is added without a duplicate
						// check.
						if (message == null || string.IsNullOrEmpty(message.Message))     //sometimes the data is not received correctly
						{
							message = new BelviniaMessageData();
							message.Message = "unknown fb request";
							message.Sender = "FB";
							message.FacebookRequestId = fbRequestID;
							localMessages.Add(message);
						}
						else
						{
							// The request id is set before the duplicate check, so a copy filed in
							// DuplicatedMessagesDictionary keeps its own id for deletion.
							message.FacebookRequestId = fbRequestID;
							if (!IsMessageDuplicated(localMessages, message))
							{
								localMessages.Add(message);
							}
						}
					}						

					Debug.Log("Total facebook app requests = " + localMessages.Count);

					// Replaces the whole list rather than merging into it.
					Singleton<GameDataManager>.Instance.LocalMessages = localMessages;
				}
			}

			if (callback != null)
				callback();
		});
	}

	/// <summary>
	/// Messages match on sender id, message type, reward type and reward amount. Only Request
	/// matches are filed and reported as duplicates. For example, three SEND_ENERGY requests from
	/// one sender keep the first in the list and file the other two under it. Matches of other
	/// types fall through, return false and stay in the list.
	/// </summary>
	public bool IsMessageDuplicated(List<BelviniaMessageData> messages, BelviniaMessageData message)
	{
		for (int i = 0; i < messages.Count; i++)
		{
			BelviniaMessageData m = messages[i];
			if (m.SenderID == message.SenderID && m.BelviniaMessageDataType == message.BelviniaMessageDataType && m.RewardType == message.RewardType && m.RewardAmount == message.RewardAmount)
			{
				//message is duplicated!!
				if (message.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.Request)  //We only swap Request, the rest are the same for every user)
				{
					if (DuplicatedMessagesDictionary.ContainsKey(m))
					{
						List<BelviniaMessageData> dupMessages = DuplicatedMessagesDictionary[m];
						dupMessages.Add(message);
					}
					else
					{
						List<BelviniaMessageData> dupMessages = new List<BelviniaMessageData>();							
						dupMessages.Add(message);
						DuplicatedMessagesDictionary[m] = dupMessages;
					}
					return true;
				}
			}
		}
		return false;
	}

	public void SendOvertakeNotification(string friendID, int stageId, string msg, string title, Action callback, Action errorCallback)
	{		        
		// stageId travels in RewardAmount, with no reward type.
		BelviniaMessageData energyData = new BelviniaMessageData();
		energyData.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.OvertakeNotification;
		energyData.Message = "OVERTAKE";
		energyData.SenderID = Singleton<FacebookManager>.Instance.GetUserId();
        energyData.Sender = Singleton<BelviniaManager>.Instance.CurrentProfile.name;
		energyData.RewardType = RewardType.None;
		energyData.RewardAmount = stageId;
		
		// Serialised by converting the message to WyrmTale.JSON; GetAppRequests reads the result
		// back through its "Message" field.
		string energyDataJson = ((WyrmTale.JSON)energyData).serialized;

		FB.AppRequest(
			msg,
			Facebook.OGActionType.Send,
			"YOUR_OVERTAKE_OBJECT_ID",
			new string[]{friendID},
			energyDataJson,
			title,
			delegate(FBResult result)
		{
			if (!string.IsNullOrEmpty(result.Error))
			{
				Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
					{
						// The retry repeats the call with the same arguments.
						SendOvertakeNotification(friendID, stageId, msg, title, callback, errorCallback);
					}, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
				return;
			}
			else
			{
				if (callback != null)
					callback();

				Debug.Log("Test send request callback " + result);
				Debug.Log("Test send request callback text = " + result.Text);
			}
		}
		);
	}

	public void SendEnergyRequest(Action callback = null, Action errorCallback = null)
	{
		List<object> friendIds = new List<object>();

		BelviniaMessageData energyData = new BelviniaMessageData();
		// Sent as a Request, which is the only type IsMessageDuplicated groups on the receiver's
		// side. The amount comes from the economy data at send time.
		energyData.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.Request;
		energyData.Message = "SEND_ENERGY";
		energyData.SenderID = Singleton<FacebookManager>.Instance.GetUserId();
		energyData.Sender = Singleton<BelviniaManager>.Instance.CurrentProfile.name;
		energyData.RewardType = RewardType.Energy;
		energyData.RewardAmount = Singleton<GameDataManager>.Instance.EconomyData.FBFriendEnergyReward;

		string energyDataJson = ((WyrmTale.JSON)energyData).serialized;

        // The "app_users" filter limits the friend selector to people who already use the app.
        friendIds.Add("app_users");

        FB.AppRequest(
            Localization.Get("SEND_ME_ENERGY"),
            Facebook.OGActionType.AskFor,
            "YOUR_ENERGY_OBJECT_ID",
            friendIds,
            null,
            null,
            energyDataJson,
            Localization.Get("ENERGY_REQUEST"),
            delegate(FBResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
                    {
                        SendEnergyRequest(callback, errorCallback);
                    }, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
                    return;
                }
                else
                {
                    if (callback != null)
                        callback();

                    Debug.Log("Test send request callback " + result);
                    Debug.Log("Test send request callback text = " + result.Text);
                }
            }
        );
	}

	public void SendHelpRequest(Action callback = null, Action errorCallback = null)
	{
		List<object> friendIds = new List<object>();

		// Sent with empty data, so receivers see it through the "Test" payload path in
		// GetAppRequests.
		string data = string.Empty;

        friendIds.Add("app_users");

        FB.AppRequest(
            Localization.Get("FACEBOOK_HELP_ME"),
            Facebook.OGActionType.AskFor,
            "YOUR_HELP_OBJECT_ID",
            friendIds,
            null,
            null,
            data,
            Localization.Get("FACEBOOK_HELP_ME_REQUEST"),
            delegate(FBResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
                    {
                        SendHelpRequest(callback, errorCallback);
                    }, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
                    return;
                }
                else
                {
                    if (callback != null)
                        callback();

                    Debug.Log("Test send request callback " + result);
                    Debug.Log("Test send request callback text = " + result.Text);
                }
            }
        );
	}
	
	/// <summary>
	/// Answers a received message by sending the same reward type and amount back to its sender.
	/// With limitOncerPerDay set, a friend rewarded in the last full day gets a warning popup
	/// instead, and that popup is handed the success callback, not the error callback.
	/// </summary>
	public void SendReward(BelviniaMessageData senderMessageData, Action callback, Action errorCallback, bool rewardWithThanks = false, bool limitOncerPerDay = false)
	{
		if (limitOncerPerDay && !CanSendReward(senderMessageData.SenderID, senderMessageData.RewardType))
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("24H_RESTRICTION_TIME_TITLE"), Localization.Get("24H_RESTRICTION_TIME_DESCRIPTION"), null,
				callback,
				MenuPopup_Notification.ImageToDisplayType.None);
			return;
		}

		BelviniaMessageData energyData = new BelviniaMessageData();

		if (rewardWithThanks == true)
			energyData.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.RewardWithThanks;
		else
			energyData.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.Reward;

		energyData.Message = Localization.Get("REWARD_SENT");
		energyData.SenderID = Singleton<FacebookManager>.Instance.GetUserId();
		energyData.Sender = Singleton<BelviniaManager>.Instance.CurrentProfile.name;
		energyData.RewardType = senderMessageData.RewardType;
		energyData.RewardAmount = senderMessageData.RewardAmount;

		string energyDataJson = ((WyrmTale.JSON)energyData).serialized;
		Debug.Log("energy app request sent = " + energyDataJson);

        AnalyticsEvent analyicsEvt = null;

        string reponseTitle = string.Empty;
        string responseMsg = string.Empty;
        string responseId = string.Empty; 
        // Only Energy and SoftCurrency set the texts, object id and analytics event. Any other
        // reward type is sent with empty strings and no event.
        switch (senderMessageData.RewardType)
        {
            case RewardType.Energy: 
                responseMsg = Localization.Get("ENERGY SENT");
                reponseTitle = Localization.Get("ENERGY SENT");
                responseId = "YOUR_ENERGY_OBJECT_ID";
                analyicsEvt = AnalyticsEvent.Create("FB_energy_request_send");
                break;
            case RewardType.SoftCurrency: 
                responseMsg = Localization.Get("REWARD_SENT");
                reponseTitle = Localization.Get("REWARD_SENT");
                responseId = "YOUR_REWARD_OBJECT_ID";                
                analyicsEvt = AnalyticsEvent.Create("FB_share_reward_request_send"); 
                break;
        }

		string[] uid = new string[] { senderMessageData.SenderID };

		FB.AppRequest(
			reponseTitle,
			Facebook.OGActionType.Send,
			responseId,
			uid,
			energyDataJson,
			responseMsg,
			delegate(FBResult result)
		{
			if (!string.IsNullOrEmpty(result.Error))
			{
				Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
					{
						SendReward(senderMessageData, callback, errorCallback);
					}, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
				return;
			}
			else
			{
				// The send time is saved whether or not the daily limit was requested, so a later
				// limited send to the same friend still checks against this send.
				SaveRewardSent(senderMessageData.SenderID, senderMessageData.RewardType);

				if (callback != null)
					callback();

				Debug.Log("Test send request callback " + result);
				Debug.Log("Test send request callback text = " + result.Text);

                // First() throws when no friend profile has this Facebook id. The empty catch
                // swallows that, and any analytics error, so the event is simply not sent.
                try
                {
                    if (analyicsEvt != null)
                    {
                        Belvinia.CyclingStarsProfile otherFriend = Singleton<BelviniaManager>.Instance.FriendProfileList.Where(x => x.properties.FacebookId == senderMessageData.SenderID).First();
                        if (otherFriend != null)
                        {
                            analyicsEvt.SetParam("friend_belvinia_id", otherFriend.id);
                        }
                        analyicsEvt.Send();
                    }
                }
                catch  { }
				
			}
		});
	}	

	/// <summary>
	/// Key is userId_friendId plus a suffix; other reward types get no suffix. Returns false for an
	/// empty friend id or unsynced server time. Returns true when nothing was ever saved, or when
	/// at least one whole day (timer.Days &gt;= 1) has passed.
	/// </summary>
	public bool CanSendReward(string friendID, RewardType rewardType)
	{
		if (!string.IsNullOrEmpty(friendID) && ServerTime.IsUpdated)
		{
			string SaveStringKey = GetUserId() + "_" + friendID;

			switch (rewardType)
			{
				case RewardType.Energy: SaveStringKey += "_energySent"; break;
				case RewardType.SoftCurrency: SaveStringKey += "_softCurrencySent"; break;
			}
			
			string saveData = SaveLoadManager.Instance.GetString(SaveStringKey, string.Empty);
			
			DateTime energySentTime = DateTime.MaxValue;

			if (!string.IsNullOrEmpty(saveData))
			{
				energySentTime = DateTime.ParseExact(saveData, "O", CultureInfo.InvariantCulture);

				if (energySentTime != DateTime.MaxValue)
				{
					TimeSpan timer = ServerTime.Now - energySentTime;

					if (timer.Days >= 1)
					{
						return true;
					}
				}
			}
			else
			{
				return true;
			}
			return false;
		}

		return false;
	}

	/// <summary>
	/// Uses the same key layout as CanSendReward. The "O" format round-trips through ParseExact
	/// there. Nothing is saved when server time is not synced.
	/// </summary>
	public void SaveRewardSent(string friendID, RewardType rewardType)
	{		
		if (!string.IsNullOrEmpty(friendID) && ServerTime.IsUpdated)
		{
			string SaveStringKey = GetUserId() + "_" + friendID;

			switch (rewardType)
			{
				case RewardType.Energy: SaveStringKey += "_energySent"; break;
				case RewardType.SoftCurrency: SaveStringKey += "_softCurrencySent"; break;
			}

			string dateData = ServerTime.Now.ToString("O");
			SaveLoadManager.Instance.SetString(SaveStringKey, dateData);
		}
	}
	
	/// <summary>
	/// The "app_non_users" filter offers only friends who don't use the app yet. A successful
	/// result lists invited ids under "to".
	/// </summary>
	public void InviteFriends(FacebookManager.FriendsInvited friendsCallback, Action errorCallback, Action noInviteCallback, string analyticsParam = "unknown")
	{
		List<object> filters = new List<object>();
		filters.Add("app_non_users");

		FB.AppRequest(
			message: Localization.Get("FB_APP_INVITE"),
			filters: filters,
			callback: delegate(FBResult result)
		{
			if (!string.IsNullOrEmpty(result.Error))
			{
				Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
					{
						InviteFriends(friendsCallback, errorCallback, noInviteCallback, analyticsParam);
					}, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
			}
			else if (!string.IsNullOrEmpty(result.Text))
			{
				Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;

				Debug.Log("result was not null!! " + result.Text);

				object invitedObj = null;

				//If the request got cancelled, then can ignore further processing
				if (dict == null || !dict.TryGetValue("to", out invitedObj))
				{
					if (noInviteCallback != null)
					{
						noInviteCallback.Invoke();
					}
					return;
				}

				List<object> invitedFriends = (List<object>)invitedObj;

				if (invitedFriends != null && invitedFriends.Count > 0)
				{				

					Debug.Log("Invited friends! " + invitedFriends.ToString());
					if (friendsCallback != null)
					{
						friendsCallback.Invoke(invitedFriends);
					}

					// The analytics event and the achievement counter advance once per invite
					// dialog, however many friends were picked.
					AnalyticsEvent analytics = AnalyticsEvent.Create("FB_invite").SetParam("place", analyticsParam);
					analytics.Send();
                    Singleton<AchievementsManager>.Instance.AddValue("InviteFriend", 1);
                    Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_FRIEND_INVITE");
				}
				else
				{
					if (friendsCallback != null)
					{
						friendsCallback.Invoke(new List<object>());
					}					
				}			
			}
			// When there is no error and the text is empty, neither callback runs.
			Debug.Log(result);
		});
	}

	public delegate void FriendsInvited(List<object> friends);	
   
	/// <summary>
	/// Deletes one app request by its id with an HTTP DELETE. Errors go through HandleError with
	/// this same call as the retry.
	/// </summary>
	public void DeleteRequest(string requestId, Action callback, Action errorCallback)
	{
		FB.API("/" + requestId, Facebook.HttpMethod.DELETE, delegate(FBResult result)
		{
			if (!string.IsNullOrEmpty(result.Error))
			{
				Singleton<BelviniaManager>.Instance.HandleError(new Exception(), delegate()
					{
						DeleteRequest(requestId, callback, errorCallback);
					}, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError, 0);
				return;
			}
			else
			{
				if (callback != null)
					callback();
			}
		});
	}	

	/// <summary>
	/// Deletes every filed duplicate of a message first, then the message's own request.
	/// messagesCount is shared by the delegates and counts down as each delete finishes. When it
	/// reaches zero, the original request is deleted.
	/// </summary>
	public void DeleteRequest(BelviniaMessageData message, Action callback, Action errorCallback)
	{
		if (DuplicatedMessagesDictionary.ContainsKey(message))
		{
			List<BelviniaMessageData> duplicated = DuplicatedMessagesDictionary[message];

			if (duplicated != null && duplicated.Count > 0)
			{
				int messagesCount = duplicated.Count;
				bool errorDeleting = false;

				for (int i = 0; i < messagesCount; i++)
				{
					BelviniaMessageData toDelete = duplicated[i];
					
					DeleteRequest(toDelete.FacebookRequestId,
							delegate()
							{
									messagesCount--;
									duplicated.Remove(toDelete);

									// When the last finisher succeeded and all deletes worked, the
									// dictionary entry is removed and callback runs. If any delete
									// failed, a remaining copy is promoted and errorCallback runs.
									if (messagesCount == 0)
									{
										DeleteRequest(message.FacebookRequestId,
										delegate()
										{
											if (errorDeleting && errorCallback != null)
											{
												DeleteAndSwapDuplicatedMessage(message);
												errorCallback();
											}
											else if(!errorDeleting && callback != null)
											{
												DuplicatedMessagesDictionary.Remove(message);
												callback();
											}
										}
										, errorCallback);
									}
							},
							delegate()
							{
								// When the last finisher is a failure, the original request is
								// still deleted and a copy is promoted, but neither callback runs.
								messagesCount--;
								errorDeleting = true;

								//Delete the original request
								if (messagesCount == 0)
								{
									DeleteRequest(message.FacebookRequestId,
									delegate()
									{
										DeleteAndSwapDuplicatedMessage(message);
									}
									, errorCallback);
								}

							});					
				}
			}
			else
			{
				DeleteRequest(message.FacebookRequestId, callback, errorCallback);
			}			
		}
		else
		{
			DeleteRequest(message.FacebookRequestId, callback, errorCallback);
		}
	}

	/// <summary>
	/// Promotes the first remaining duplicate into LocalMessages so the player still sees one copy.
	/// For example, key A with [B, C] becomes key B with [C]: A is removed and B is added to the
	/// list. The same list object moves to the new key.
	/// </summary>
	private void DeleteAndSwapDuplicatedMessage(BelviniaMessageData keyToDelete)
	{
		if (DuplicatedMessagesDictionary.ContainsKey(keyToDelete))
		{
			List<BelviniaMessageData> duplicated = DuplicatedMessagesDictionary[keyToDelete];
			if (duplicated != null && duplicated.Count > 0)
			{
				BelviniaMessageData messageToAdd = duplicated[0];
				duplicated.Remove(messageToAdd);

				if (duplicated.Count > 0)
				{
					DuplicatedMessagesDictionary[messageToAdd] = duplicated;
					DuplicatedMessagesDictionary.Remove(keyToDelete);
					Singleton<GameDataManager>.Instance.LocalMessages.Add(messageToAdd);
				}
				else
				{
					DuplicatedMessagesDictionary.Remove(keyToDelete);
					Singleton<GameDataManager>.Instance.LocalMessages.Add(messageToAdd);
				}
				
			}
			else
			{
				DuplicatedMessagesDictionary.Remove(keyToDelete);
			}
		}
	}
	
	/// <summary>
	/// An empty toId posts to the player's own feed with a fixed link. The SDK's result goes
	/// straight to the caller's callback.
	/// </summary>
	public void PostFeed(string linkName, string caption, string description, string image, FacebookDelegate callback)
	{		
		FB.Feed(
			toId: string.Empty,
			link: "www.facebook.com/games/cylingstars",
			linkName: linkName,
			linkCaption: caption,
			linkDescription: description,
			picture: image,
			mediaSource: string.Empty,
			actionName: string.Empty,
			actionLink: string.Empty,
			reference: string.Empty,
			properties: null,
			callback: callback
		);
	}
}
