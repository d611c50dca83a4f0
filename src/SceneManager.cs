/*
 * Loads scenes either directly from the build or from asset bundles, as MustLoadBundles chooses,
 * and runs a preload pass with a progress popup. Calls that need a bundle record the scene name in
 * sceneToLoad or sceneToLoadAdditive and ask AssetBundleLoader for it. The loader's events then
 * finish the work, so Init must run first to subscribe them. OnBundleInMemory starts the actual
 * level load, OnBundleInCache counts preloaded bundles toward completion, OnBundleError shows
 * retry popups, and OnBundleDownloadProgress feeds the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneManager : Singleton<SceneManager> {
	public delegate void LoadingProgressCallback(float progress);

	private string sceneToLoad;
	/// <summary>
	/// Single slot for the pending additive scene. A new additive call overwrites it. It is set
	/// back to null when the level has loaded, which ends the wait loops in the additive
	/// coroutines.
	/// </summary>
	private string sceneToLoadAdditive;
	private LoadingProgressCallback loadingAdditiveProggressCallback;

	/// <summary>
	/// Bundle names awaited by PreloadScenes. Init inserts the three GUI bundles in front, giving
	/// eight entries that OnBundleInCache must all see.
	/// </summary>
	private List<string> scenesToPreload = new List<string>(){"GeographicalView_TourDeFrance2014_Stage1_Additive", "CardBattleFLSTR4_Additive", "CardBattlePSR3_Additive", "CardBattleASC5_Additive", "CriticalMomentSprint_Additive"};
	private bool preloadingScenes;
	/// <summary>
	/// Number of names from scenesToPreload reported as cached during the current preload; it is
	/// also the whole-bundle part of the progress figure.
	/// </summary>
	private int preloadedCount;
	private System.Action preloadingCallback;
	private System.Action errorPreloadingCallback;
	private MenuPopup_Downloading downloadPopUp;
	private bool showLoadingProgress;
	private bool loadingAsync;

	// to preload in menus
	private static int MAX_STAGES_TO_PRELOAD 			= 2;


	public void Init()
	{
		AssetBundleLoader.Instance.OnBundleInMemoryEvent += OnBundleInMemory;
		AssetBundleLoader.Instance.OnBundleInCacheEvent += OnBundleInCache;
		AssetBundleLoader.Instance.OnBundleFailed += OnBundleError;
		AssetBundleLoader.Instance.OnBundleDownloadProgress += OnBundleDownloadProgress;

		// Low-memory devices get the sd variant of the GUI bundles and others get hd; the same
		// suffix is used in the preload names below.
		string bundleVersion = (DeviceUtil.HasLowSystemMemory()) ? "sd" : "hd";

		AssetBundleLoader.Instance.bundleVariants.Add("guigeneric", bundleVersion);
		AssetBundleLoader.Instance.bundleVariants.Add("guihud", bundleVersion);
		AssetBundleLoader.Instance.bundleVariants.Add("guicollectioncard", bundleVersion);

		// Each name is inserted at index 0 in reverse order, so the list begins with guigeneric,
		// then guihud, then guicollectioncard.
		scenesToPreload.Insert(0, "guicollectioncard." + bundleVersion);
		scenesToPreload.Insert(0, "guihud." + bundleVersion);
		scenesToPreload.Insert(0, "guigeneric." + bundleVersion);
	}

	private bool MustLoadBundles()
	{
		// A build with at most 40 levels counts as one whose scenes come from bundles; with more
		// levels, scenes load directly.
		return Application.levelCount <= 40? true : false;
	}


	public void PausePreloading(bool paused)
	{
		AssetBundleLoader.Instance.PauseDownloadInBackground(paused);
	}

	/// <summary>
	/// Without bundles the callback runs at once and no popup is shown. Otherwise completion is
	/// signalled from OnBundleInCache once every name in scenesToPreload has reported in, or from
	/// OnBundleError when no error callback was given.
	/// </summary>
	public void PreloadScenes(System.Action callback, System.Action errorCallback = null)
	{
		if(MustLoadBundles())
		{
			preloadingScenes 			= true;
			preloadedCount 				= 0;

			preloadingCallback 			= callback;
			errorPreloadingCallback 	= errorCallback;

			// The progress popup is pushed first, so downloadPopUp refers to it before the bundles
			// are queued and progress events arrive.
			MenuScreen_Login.Instance.HideLoadingPanel();
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Downloading);
			downloadPopUp = (MenuPopup_Downloading)MenusPopupsManager.Instance.CurrentMenuPopup();
			downloadPopUp.SetProgress(0);

			AssetBundleLoader.Instance.AddBundlesToPreload(scenesToPreload);
		}
		else
		{
			callback();
		}
	}

	// To use in Main menu
	public void PreLoadNextStageScenes()
	{
		if(!MustLoadBundles())
			return;

		List<string> scenesToPreLoad 		= new List<string>();

		// current race
		int currentRaceiD 					= Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId; // current race. If not avaible go down to the others
		RaceData currentRace 				= Singleton<GameDataManager>.Instance.Races[currentRaceiD];
		
		// we want to preload 2 stages : the next of the player and the next of this one
		int currentStageId 					= Singleton<GameDataManager>.Instance.PlayerData.GetLastStageId(currentRace);

		int stagesPreloaded 				= 0;
		while(stagesPreloaded < MAX_STAGES_TO_PRELOAD)
		{
			// Passing the end of a race moves to stage 0 of the next race. Example: in a race with
			// 5 stages and last stage id 4, stage 4 is preloaded, then id 5 rolls over to the next
			// race's stage 0; on the last race the loop stops early.
			if(currentStageId >= currentRace.Stages.Count)
			{
				if(currentRaceiD >= Singleton<GameDataManager>.Instance.Races.Count - 1)
				{
					break; // No more stage
				}
				currentRaceiD++;
				currentStageId = 0;
			}
			currentRace  		=  Singleton<GameDataManager>.Instance.Races[currentRaceiD];
			
			string stageConfiguration = currentRace.Stages[currentStageId].StageStaticData.StageConfiguration;

			AddStageConfigurationToPreloadList(stageConfiguration, ref scenesToPreLoad);

			stagesPreloaded++;
			currentStageId++;
		}

		// The current multiplayer stage, when there is one, is added on top of the
		// MAX_STAGES_TO_PRELOAD solo stages.
		if(Singleton<GameDataManager>.Instance.GetCurrentMultiplayerStage() != null)
		{
			string multiStageConfiguration = Singleton<GameDataManager>.Instance.GetCurrentMultiplayerStage().StageStaticData.StageConfiguration;

			AddStageConfigurationToPreloadList(multiStageConfiguration, ref scenesToPreLoad);
		}

		scenesToPreLoad.Add("CriticalMomentSprint_Additive");

		AssetBundleLoader.Instance.AddBundlesToPreload(scenesToPreLoad);
	}

	private void AddStageConfigurationToPreloadList(string stageConfiguration,  ref List<string> preloadList)
	{
		// The stage configuration names a TextAsset under Resources/Data/Stages whose JSON lists
		// the geographical view scene and the card battle scenes.
		TextAsset raceContent = (TextAsset)Resources.Load("Data/Stages/" + stageConfiguration, typeof(TextAsset));
		
		WyrmTale.JSON raceJSON 				= new WyrmTale.JSON();
		raceJSON.serialized 				= raceContent.text;
		
		// The geographical view scene is added without a duplicate check, while the card battle
		// scenes below are added only if not already listed.
		preloadList.Add(raceJSON.ToString("geographicalViewSceneName"));
		
		// CardBattle Scenes
		WyrmTale.JSON[] cardBattles 		= raceJSON.ToArray<WyrmTale.JSON> ("cardBattleConfigurations");
		for (int j = 0; j < cardBattles.Length; j++)
		{
			string cardBattleSceneName 		= cardBattles[j].ToString("sceneName");
			if(!preloadList.Contains(cardBattleSceneName))
			{
				preloadList.Add(cardBattleSceneName);
			}
		}
	}

	public void LoadScene(string sceneName, bool inAssetBundle = true)
	{
		if(!MustLoadBundles() || !inAssetBundle)
		{
			// Scenes outside bundles load synchronously here; otherwise OnBundleInMemory loads the
			// level once the bundle named by sceneToLoad is in memory.
			Application.LoadLevel(sceneName);
		}
		else
		{
			sceneToLoad = sceneName;
			StartCoroutine(LoadScene_Coroutine(sceneName));
		}
	}

	public IEnumerator LoadSceneAdditiveASync(string sceneName, LoadingProgressCallback progressCallback = null, bool inAssetBundle = true, bool showProgress = false)
	{
		// With loadingAsync true, OnBundleInMemory loads the level through LoadLevelAdditiveAsync,
		// so progress keeps reaching the callback.
		loadingAdditiveProggressCallback 	= progressCallback;
		loadingAsync 						= true;
		showLoadingProgress 				= showProgress;
		if(showLoadingProgress)
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Downloading);
			downloadPopUp = (MenuPopup_Downloading)MenusPopupsManager.Instance.CurrentMenuPopup();
			downloadPopUp.SetProgress(0);
		}
		sceneToLoadAdditive 				= sceneName;
		if(!MustLoadBundles() || !inAssetBundle)
		{
			yield return StartCoroutine(LoadLevelAdditiveASync_Coroutine());
		}
		else
		{
			if(loadingAdditiveProggressCallback != null)
			{
				loadingAdditiveProggressCallback(0.0f);
			}
			yield return StartCoroutine(LoadScene_Coroutine(sceneName));

			// Forcing the bundle only starts the load; the scene is in only when the coroutine
			// started by OnBundleInMemory clears sceneToLoadAdditive.
			while(sceneToLoadAdditive != null)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		// The popup is popped only if this call pushed it, and the flag is then reset so later
		// download progress is not shown.
		if(showLoadingProgress)
		{
			MenusPopupsManager.Instance.PopPopupWithType(PopupType.Downloading);
			downloadPopUp = null;
			showLoadingProgress = false;
		}
	}

	public IEnumerator LoadSceneAdditive(string sceneName, bool inAssetBundle = true)
	{
		// With loadingAsync false, OnBundleInMemory loads the level with the blocking
		// LoadLevelAdditive call.
		loadingAsync 						= false;
		sceneToLoadAdditive 				= sceneName;
		if(!MustLoadBundles() || !inAssetBundle)
		{
			yield return StartCoroutine(LoadLevelAdditiveASync_Coroutine());
		}
		else
		{
			yield return StartCoroutine(LoadScene_Coroutine(sceneName));
			while(sceneToLoadAdditive != null)
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	private IEnumerator LoadScene_Coroutine(string sceneName)
	{
		// Polls the loader every 0.05 seconds until it reports ready, then forces the bundle; the
		// load completes later through OnBundleInMemory.
		while(!AssetBundleLoader.Instance.IsReady())
		{
			yield return new WaitForSeconds(0.05f);
		}
		AssetBundleLoader.Instance.ForceLoadBundle(sceneName);
	}

	public void UnloadScene(string sceneName)
	{
		AssetBundleLoader.Instance.UnloadBundle(sceneName);
	}

	private IEnumerator AddScenesToPreload_Coroutine(List<string> scenesName)
	{
		if(MustLoadBundles())
		{
			while(!AssetBundleLoader.Instance.IsReady()){
				yield return new WaitForSeconds(0.05f);
			}
			AssetBundleLoader.Instance.AddBundlesToPreload(scenesName);
		}
	}

	private IEnumerator LoadLevelAdditiveASync_Coroutine()
	{
		// Forwards AsyncOperation.progress to the callback once per frame until the operation is
		// done, then clears the shared fields to release the waiting coroutines.
		AsyncOperation ao = Application.LoadLevelAdditiveAsync(sceneToLoadAdditive);
		while(!ao.isDone){
			if(loadingAdditiveProggressCallback != null)
			{
				loadingAdditiveProggressCallback(ao.progress);
			}
			yield return null;
		}
		sceneToLoadAdditive 				= null;
		loadingAdditiveProggressCallback 	= null;
	}

	private void OnBundleInMemory(string bundleName)
	{
		// The stored name is lowered before it is compared with the reported bundle name.
		// sceneToLoad is cleared after the load, so later events for the same bundle do nothing.
		if(sceneToLoad != null && bundleName == sceneToLoad.ToLower())
		{
			Application.LoadLevel(sceneToLoad);
			sceneToLoad = null;
		}
		if(sceneToLoadAdditive != null && bundleName == sceneToLoadAdditive.ToLower())
		{
			if(loadingAsync)
			{
				StartCoroutine(LoadLevelAdditiveASync_Coroutine());
			}
			else
			{
				Application.LoadLevelAdditive(sceneToLoadAdditive);
				sceneToLoadAdditive 			= null;
				loadingAdditiveProggressCallback= null;
			}

		}
	}

	private void OnBundleInCache(string bundleName)
	{
		Debug.Log("OnBundleInCache " + bundleName );
		if(preloadingScenes)
		{
			// A bundle counts only if it matches a preload entry after that entry is lowered; the
			// pass completes when the count equals the list size.
			if(scenesToPreload.Exists(x => x.ToLower() == bundleName))
			{
				preloadedCount++;
			}
			if(preloadedCount == scenesToPreload.Count)
			{
				preloadingScenes = false;
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Downloading);
				downloadPopUp = null;
				if(preloadingCallback != null)
				{
					preloadingCallback();
				}
			}
		}
	}

	/// <summary>
	/// During preloading both popup buttons close the download popup and call the error callback;
	/// without an error callback the preloading ends as if done. Outside it, a failed additive scene
	/// bundle is requested again from either button.
	/// </summary>
	private void OnBundleError(string bundleName)
	{
		if(preloadingScenes)
		{
			MenuScreen_Login.Instance.HideLoadingPanel();
			if(errorPreloadingCallback != null)
			{
				MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
				MenuPopup_Notification popUp = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
				popUp.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, 
				                           Localization.Get("SYNC_ERROR"), Localization.Get("SYNC_ERROR_DESC"), 
				                           delegate(){
					MenusPopupsManager.Instance.PopPopupWithType(PopupType.Downloading);
					downloadPopUp = null;
					errorPreloadingCallback(); // try again
				},delegate(){
					MenusPopupsManager.Instance.PopPopupWithType(PopupType.Downloading);
					downloadPopUp = null;
					errorPreloadingCallback();
				});
			}
			else
			{
				preloadingScenes = false;
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Downloading);
				downloadPopUp = null;
				if(preloadingCallback != null)
				{
					preloadingCallback();
				}
			}
		}
		else if(sceneToLoadAdditive != null && bundleName == sceneToLoadAdditive.ToLower())
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			MenuPopup_Notification popUp = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			popUp.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, 
			                           Localization.Get("SYNC_ERROR"), Localization.Get("SYNC_ERROR_DESC"), 
			                           delegate(){
				// The retry reads sceneToLoadAdditive when the button is pressed, so it requests
				// whatever additive scene is pending at that moment.
				StartCoroutine(LoadScene_Coroutine(sceneToLoadAdditive));
			},delegate(){
				StartCoroutine(LoadScene_Coroutine(sceneToLoadAdditive));
			});
		}
	}

	private void OnBundleDownloadProgress(string bundleName, float progress)
	{
		if(downloadPopUp != null)
		{
			if(preloadingScenes)
			{
				// The overall percentage counts finished bundles plus the current bundle's
				// fraction, divided by the list size. Example: with 8 entries, 3 cached and the
				// current at 0.5, (3.5 * 100) / 8 = 43.75, truncated to 43.
				int globalProgress = (int)(((preloadedCount + progress) * 100) / scenesToPreload.Count);
				downloadPopUp.SetProgress(globalProgress);
			}
			else if(showLoadingProgress)
			{
				// Outside preloading the bar shows only the current bundle; for example, 0.25
				// becomes 25.
				int globalProgress = (int)(progress * 100);
				downloadPopUp.SetProgress(globalProgress);
			}
		}
	}
}
