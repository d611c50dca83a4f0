// What Unity's scenes would hold for the start (engine scenes are not written): the boot scene that the
// build loads first, the "Main" scene's menus for the login and the hub's additive scene with the hub
// screen, built through EngineLoop.RegisterScene with only the objects and inspector fields that the
// game's code looks up.
// Shared by Program (the start) and the tests' GameHarness.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class BootScene
{
	public const string Name = "Boot";
	private const string HubSceneName = "HubMain_Additive";

	/// <summary>The "Main" scene's screens manager, Login screen and Notification popup, once it is built.</summary>
	public static MenusScreensManager Screens { get; private set; }
	public static MenuScreen_Login Login { get; private set; }
	public static MenuPopup_Notification Notification { get; private set; }

	/// <summary>
	/// Registers the boot scene (first in the build), "Main" and the hub's scene, and loads the boot
	/// scene: its managers talk to the game server at serverUrl.
	/// </summary>
	public static void Load(string serverUrl)
	{
		Screens = null;
		Login = null;
		Notification = null;
		EngineLoop.RegisterScene(Name, () => BuildBoot(serverUrl));
		EngineLoop.RegisterScene("Main", () => BuildMain(MenuScreenType.Login));
		Application.LoadLevel(Name);
	}

	/// <summary>
	/// One object with AssetBundleLoader, BootManager and AndroidSplitLoadManager (which loads "Main"),
	/// BootManager's five prefabs (the game's server is the test instance at serverUrl) and the tagged
	/// fade that WebViewManager looks up when it starts and keeps across the load of "Main" (the fade
	/// deactivates itself, so it cannot be looked up again there). FacebookManager sits on the BelviniaManager
	/// prefab, which BootManager initialises right after instantiating it: its Singleton keeps that
	/// object, and so BelviniaManager with its Controller, across the load of "Main".
	/// </summary>
	public static void BuildBoot(string serverUrl)
	{
		GameObject belvinia = EngineLoop.Prefab("BelviniaManager");
		belvinia.AddComponent<Belvinia.Controller>().TestServerUrl = serverUrl;
		belvinia.AddComponent<BelviniaManager>();
		belvinia.AddComponent<FacebookManager>();
		GameObject ads = Prefab<AdsManager>();
		ads.AddComponent<FlurryAndroidAdsProvider>();
		ads.AddComponent<ChartboostAdsProvider>().ChartboostPrefab = EngineLoop.Prefab("Chartboost");
		ads.AddComponent<UnityAdsProvider>();

		GameObject boot = new GameObject("BootManager");
		boot.AddComponent<AssetBundleLoader>();
		BootManager manager = boot.AddComponent<BootManager>();
		manager.ServerType = Belvinia.ServerInstanceTypes.test;
		manager.ForceServerType = true;
		manager.BelviniaManagerPrefab = belvinia;
		manager.AdsManagerManagerPrefab = ads;
		manager.AchievementsManagerPrefab = Prefab<AchievementsManager>();
		manager.PerformanceManagerPrefab = Prefab<PerformanceManager>();
		manager.WebViewManagerPrefab = Prefab<WebViewManager>();
		boot.AddComponent<AndroidSplitLoadManager>();
		UnityEngine.Object.DontDestroyOnLoad(AddTransition(null).gameObject);
	}

	/// <summary>
	/// The "Main" scene: the camera, the screens manager with its tagged layer and transition, the Login
	/// screen and the hub's loader (its scene: BuildHub), the popups manager with the Notification and
	/// Loading popups, the hint bar, the top bar, the help manager and the sound manager (with empty
	/// sound banks).
	/// </summary>
	public static MenusScreensManager BuildMain(MenuScreenType screenAtStart)
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		RectTransform canvas = Add<RectTransform>("Canvas", null);
		MenusScreensManager screens = Add<MenusScreensManager>("Screens", canvas);
		screens.screensLayer = Add<RectTransform>("Screens layer", canvas);
		screens.screensLayer.gameObject.tag = "ScreensLayer";
		screens.ScreenCanvasGroup = screens.screensLayer.gameObject.AddComponent<CanvasGroup>();
		screens.MenuTransition = AddTransition(canvas);
		screens.screenNameToOpenAtStart = screenAtStart;

		MenuScreenLoader loginLoader = Add<MenuScreenLoader>("Login loader", screens.transform);
		loginLoader.screenName = MenuScreenType.Login;
		screens.menuScreenLoaders.Add(loginLoader);
		MenuScreen_Login login = Add<MenuScreen_Login>("Login", loginLoader.transform);
		login.screenName = MenuScreenType.Login;
		login.LoadingPanel = Add<RectTransform>("Loading panel", login.transform).gameObject;
		login.LoadingBar = Add<Image>("Loading bar", login.LoadingPanel.transform);
		login.LoginNameText = Add<Text>("Name", login.transform);
		login.LoginNamePanel = login.LoginNameText.gameObject;
		login.LoginNamePanel.SetActive(false);
		login.gameObject.SetActive(false);
		typeof(MenuScreenLoader).GetField("screen", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loginLoader, login);
		AddScreenLoader(screens, MenuScreenType.HubMain, HubSceneName, BuildHub);

		MenusPopupsManager popups = Add<MenusPopupsManager>("Popups", canvas);
		popups.popupsStackLayer = Add<RectTransform>("Popups layer", canvas);
		popups.darkerOverlay = Add<Image>("Overlay", popups.popupsStackLayer);
		popups.ScreensCanvasGroup = screens.ScreenCanvasGroup;
		MenuPopup_Notification notification = AddPopup<MenuPopup_Notification>(popups, PopupType.Notification);
		notification.Stackable = true;
		Transform n = notification.transform;
		notification.Title = Add<Text>("Title", n);
		notification.Message = Add<Text>("Message", n);
		notification.MessageWithImage = Add<Text>("Message with image", n);
		notification.PopupTypeImage = Add<Image>("Type", n);
		notification.ImageToDisplay = Add<Image>("Image", n);
		notification.CardPlaceHolder = Add<RectTransform>("Card", n);
		notification.YesButton = Add<Text>("Yes", Add<Button>("Yes button", n).transform);
		notification.OkButton = Add<Text>("Ok", Add<Button>("Ok button", n).transform);
		notification.CancelButtonButton = Add<Button>("Cancel button", n);
		notification.CancelButtonButton.targetGraphic = notification.CancelButtonButton.gameObject.AddComponent<Image>();
		notification.CancelButton = Add<Text>("Cancel", notification.CancelButtonButton.transform);
		notification.CancelButton.gameObject.AddComponent<NicerOutline>();
		notification.ExitButton = new GameObject("Exit");
		MenuPopup_Loading loading = AddPopup<MenuPopup_Loading>(popups, PopupType.Loading);
		loading.LoadingText = Add<Text>("Loading text", loading.transform);

		HintBar hintBar = Add<RectTransform>("Hint bar", Add<RectTransform>("Hint bar root", canvas)).gameObject.AddComponent<HintBar>();
		hintBar.tween = hintBar.gameObject.AddComponent<TweenForUi>();
		hintBar.tween.startTransform = Add<RectTransform>("Hint bar hidden", canvas);
		hintBar.tween.endTransform = Add<RectTransform>("Hint bar shown", canvas);
		hintBar.hintText = Add<Text>("Hint", hintBar.transform);
		new GameObject("Top bar").AddComponent<MenuTopBar>();
		new GameObject("Help").AddComponent<HelpManager>();
		// The music banks name each track's clip in Resources/Music (the clips themselves are art, not here).
		AudioManager audio = new GameObject("Audio").AddComponent<AudioManager>();
		audio.Musics = Array.ConvertAll((AudioManager.MusicKey[])Enum.GetValues(typeof(AudioManager.MusicKey)), key => new MusicDictCouple { key = key, clipName = key.ToString() });

		Screens = screens;
		Login = login;
		Notification = notification;
		return screens;
	}

	/// <summary>
	/// The hub's scene: the hub screen with its five quick-start buttons as the scroll view's cells, its
	/// counters and its two compete buttons.
	/// </summary>
	public static void BuildHub()
	{
		RectTransform root = Add<RectTransform>("Hub", null);
		MenuScreen_HubMain hub = root.gameObject.AddComponent<MenuScreen_HubMain>();
		hub.screenName = MenuScreenType.HubMain;
		hub.scrollView = Add<HomeScrollView>("Scroll view", root);
		hub.scrollView.scrollRect = hub.scrollView.gameObject.AddComponent<ScrollRect>();
		hub.scrollView.scrollRect.vertical = false;
		RectTransform content = Add<RectTransform>("Content", hub.scrollView.transform);
		content.gameObject.AddComponent<GridLayoutGroup>();
		hub.scrollView.ContentPanel = content.gameObject;
		foreach (MenuScreen_HubMain.MainButtonIndex button in Enum.GetValues(typeof(MenuScreen_HubMain.MainButtonIndex)))
		{
			RectTransform cell = Add<RectTransform>(button.ToString(), content);
			hub.scrollButtons.Add(cell.gameObject);
			hub.EnergyCosts.Add(Add<Text>("Cost", cell));
			hub.scrollingImages.Add(Add<Image>("Image", cell));
		}
		hub.energyText = Add<Text>("Energy", root);
		hub.coinText = Add<Text>("Coins", root);
		hub.gemText = Add<Text>("Gems", root);
		hub.playerNameText = Add<Text>("Name", root);
		hub.TimeBeforeEnergyText = Add<Text>("Refill", root);
		hub.gachaCountText = Add<Text>("Count", Add<Image>("Gacha badge", root).transform);
		hub.mailCount = Add<Text>("Count", Add<Image>("Mail badge", root).transform);
		hub.newCardCount = Add<Text>("Count", Add<Image>("Cards badge", root).transform);
		hub.CompeteButton = Add<Button>("Compete", root);
		hub.ScrollViewCompeteButton = Add<Button>("Compete cell", root);
	}

	/// <summary>
	/// A loader that opens the screen from its own additive scene; unless build is given, that scene
	/// holds a plain MenuScreen of that name.
	/// </summary>
	public static MenuScreenLoader AddScreenLoader(MenusScreensManager screens, MenuScreenType screenName, string additiveSceneName, Action build = null)
	{
		MenuScreenLoader loader = Add<MenuScreenLoader>(screenName + " loader", screens.transform);
		loader.screenName = screenName;
		loader.loadingMode = MenuScreenLoader.LoadingMode.LOAD_SCENE_ADDITIVE;
		loader.additiveSceneName = additiveSceneName;
		screens.menuScreenLoaders.Add(loader);
		EngineLoop.RegisterScene(additiveSceneName, build ?? (() => Add<MenuScreen>(screenName.ToString(), null).screenName = screenName));
		return loader;
	}

	/// <summary>
	/// Checked after each frame of the login: types the player's name when the game asks for it, and
	/// tells whether the chain has ended (the hub opened, or an error popup shown).
	/// </summary>
	public static bool LoginEnded(string playerName)
	{
		if (Login != null && Login.LoginNamePanel.activeSelf)
		{
			Debug.Log("The game asks for the player's name: " + playerName);
			Login.LoginNameText.text = playerName;
			Login.LoginNameConfirmed();
		}
		return HubOpened || ErrorShown;
	}

	public static bool HubOpened
	{
		get { return Screens != null && Screens.ActualScreen == MenuScreenType.HubMain && !Screens.IsInTransition(); }
	}

	public static bool ErrorShown
	{
		get { return Notification != null && Notification.gameObject.activeInHierarchy; }
	}

	public static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go.AddComponent<T>();
	}

	private static GameObject Prefab<T>() where T : Component
	{
		GameObject prefab = EngineLoop.Prefab(typeof(T).Name);
		prefab.AddComponent<T>();
		return prefab;
	}

	private static GenericMenuTransition AddTransition(Transform parent)
	{
		GenericMenuTransition transition = Add<GenericMenuTransition>("Transition", parent);
		transition.gameObject.tag = "MenuTransition";
		transition.ImageToFade = transition.gameObject.AddComponent<Image>();
		return transition;
	}

	public static T AddPopup<T>(MenusPopupsManager popups, PopupType popupName) where T : MenuPopup
	{
		MenuPopupLoader loader = Add<MenuPopupLoader>(popupName + " loader", popups.transform);
		loader.popupName = popupName;
		T popup = Add<T>(popupName.ToString(), loader.transform);
		popup.popupName = popupName;
		popup.gameObject.SetActive(false);
		loader.Popup = popup;
		popups.menuPopupLoaders.Add(loader);
		return popup;
	}
}
