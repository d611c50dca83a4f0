/*
 * Sets up the game's managers when the first scene starts and watches app pause and resume to
 * track how long the player was away. Start caps the frame rate and publishes the component
 * through the static Instance. It then instantiates each optional manager prefab that is set,
 * marks most of them to survive scene loads and calls Init on the matching singleton, finishing
 * with the download and scene managers. Pausing saves the current local time, and resuming
 * compares against that time to end the server session after a long absence. RegisterAndroidPush
 * is called separately and wires push-notification callbacks before registering.
 */
using System;
using System.Collections.Generic;
using Belvinia;
using UnityEngine;
using System.Globalization;

public class BootManager : MonoBehaviour
{
	[HideInInspector]
	public static bool NewsDisplayed = false;
	
	public ServerInstanceTypes ServerType = ServerInstanceTypes.production;
	bool firstLaunch = true;

	public GameObject BelviniaManagerPrefab;
	public GameObject AdsManagerManagerPrefab;
	public GameObject AchievementsManagerPrefab;
	public GameObject PerformanceManagerPrefab;
	public GameObject WebViewManagerPrefab;
	public bool ForceServerType;
    public static BootManager Instance = null;

    private void Start()
    {
        Application.targetFrameRate = 60;

        // Set in Start and cleared in OnDestroy, so Instance is null before this component starts
        // and after it is destroyed.
        Instance = this;

        if (BelviniaManagerPrefab != null)
        {
            GameObject prefab = Instantiate(BelviniaManagerPrefab) as GameObject;

            // Facebook is initialised only when the Belvinia manager prefab is set, so its Init
            // runs after that prefab is instantiated.
            Singleton<FacebookManager>.Instance.Init();

        }

        // GameDataManager is initialised whatever prefabs are set, and before the ads, achievement
        // and performance managers that follow.
        Singleton<GameDataManager>.Instance.Init();

        if (AdsManagerManagerPrefab != null)
        {
            GameObject adsPrefab = Instantiate(AdsManagerManagerPrefab) as GameObject;
            DontDestroyOnLoad(adsPrefab);
            Singleton<AdsManager>.Instance.Init();
        }

        if (AchievementsManagerPrefab != null)
        {
            GameObject achievementPrefab = Instantiate(AchievementsManagerPrefab) as GameObject;
            DontDestroyOnLoad(achievementPrefab);
            Singleton<AchievementsManager>.Instance.Init();
        }

        if (PerformanceManagerPrefab != null)
        {
            GameObject perfPrefab = Instantiate(PerformanceManagerPrefab) as GameObject;
            DontDestroyOnLoad(perfPrefab);
            Singleton<PerformanceManager>.Instance.Init();
        }

        if (WebViewManagerPrefab != null)
        {
            GameObject prefab = Instantiate(WebViewManagerPrefab) as GameObject;
            DontDestroyOnLoad(prefab);
        }

        // The download and scene managers are initialised last, after every optional manager above
        // has been created.
        Singleton<DownloadManager>.Instance.Init();
        Singleton<SceneManager>.Instance.Init();
    }

    public void RegisterAndroidPush()
    {
        GCM.Initialize();

        // All callbacks are set before Register, so the registration callback is already in place
        // when Register is called.
        GCM.SetErrorCallback((string errorId) =>
        {
            Debug.Log("Error!!! " + errorId);
        });
        GCM.SetMessageCallback((Dictionary<string, object> table) =>
        {
            Debug.Log("Message!!! " + table.ToString());
        });
        GCM.SetRegisteredCallback((string registrationId) =>
        {
            Debug.Log("Registered!!! " + registrationId);
            // The subscription reads the id back from GCM.GetRegistrationId rather than using the
            // callback argument, and both outcomes only log.
            Singleton<BelviniaManager>.Instance.Subscribe(GCM.GetRegistrationId(), delegate
            {
                Debug.Log("Push subscribtion successful");
            }, delegate
            {
                Debug.Log("Push subscribtion not successful");
            });
        });
        GCM.SetUnregisteredCallback((string registrationId) =>
        {
            Debug.Log("Unregistered!!! " + registrationId);
        });
        GCM.SetDeleteMessagesCallback((int total) =>
        {
            Debug.Log("DeleteMessages!!! " + total);
        });

        string[] gcmPlayerIdArray = { "YOUR_GCM_SENDER_ID" };
        GCM.Register(gcmPlayerIdArray);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("pauseStatus = " + pauseStatus);
        if (!pauseStatus) //Resume
        {
            //skip first time resume is called, because "resume" is actually app open
            if (firstLaunch)
            {
                firstLaunch = false;
                return;
            }

            Debug.Log("app resumed");
            // On every resume after the first, the server time is invalidated and GetTime is
            // requested with no callbacks, whether or not the player is logged in.
            ServerTime.Invalidate();
            Singleton<BelviniaManager>.Instance.GetTime(null, null, false);
            if (Singleton<BelviniaManager>.Instance.IsLoggedIn)
            {
                // An empty string means no pause time was ever saved, so the session check is
                // skipped.
                string stringResult = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AppPauseTime, string.Empty);
                if (!string.IsNullOrEmpty(stringResult))
                {
                    // The O round-trip format written on pause parses back exactly; a pause at
                    // 10:00 and a resume at 10:20 gives 20 minutes, which is at least 15, so the
                    // session ends, while a 14-minute absence keeps it open.
                    DateTime pauseTime = DateTime.ParseExact(stringResult, "O", CultureInfo.InvariantCulture);
                    TimeSpan deltaTime = (DateTime.Now - pauseTime);
                    if (deltaTime.TotalMinutes >= 15)
                    {
                        Singleton<BelviniaManager>.Instance.EndSession();
                    }
                }
            }

        }
        else //Pause
        {
            Debug.Log("app paused");
            // Saved in the O round-trip format so the resume branch can read it back with
            // ParseExact.
            string pauseTime = DateTime.Now.ToString("O");
            SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AppPauseTime, pauseTime);

            // Each pause sends an analytics event with the player's last unlocked level, energy,
            // coins, gems and card collection, before the server time is invalidated.
            AnalyticsEvent.Create("end_of_session_economy")
                .SetParam("last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID)
                .SetParam("energy", Singleton<GameDataManager>.Instance.PlayerData.GetEnergyCount().ToString())
                .SetParam("coins", Singleton<GameDataManager>.Instance.PlayerData.GetCoinsCount().ToString())
                .SetParam("gems", Singleton<GameDataManager>.Instance.PlayerData.GetGemsCount().ToString())
                .SetParam("cards_collection", Singleton<GameDataManager>.Instance.PlayerData.CardCollectionToServerString())
                .Send();

            ServerTime.Invalidate();
        }
    }
}
