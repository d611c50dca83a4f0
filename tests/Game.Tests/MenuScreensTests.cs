using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuScreensTests : IDisposable
{
	private GameServer server;
	private MenusScreensManager screens;
	private MenuPopup_Notification notification;

	public MenuScreensTests()
	{
		EngineLoop.LogToConsole = false;
		EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
	}

	public void Dispose()
	{
		if (server != null)
		{
			server.Stop();
		}
	}

	private static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go.AddComponent<T>();
	}

	/// <summary>
	/// What the "Main" scene holds for the menus: the screens and popups managers, the
	/// Notification popup, the help manager and the top bar.
	/// </summary>
	private void BuildMenus(MenuScreenType screenAtStart)
	{
		RectTransform canvas = Add<RectTransform>("Canvas", null);
		screens = Add<MenusScreensManager>("Screens", canvas);
		screens.screensLayer = Add<RectTransform>("Screens layer", canvas);
		screens.ScreenCanvasGroup = Add<CanvasGroup>("Screens canvas", canvas);
		screens.MenuTransition = Add<GenericMenuTransition>("Transition", canvas);
		screens.MenuTransition.ImageToFade = screens.MenuTransition.gameObject.AddComponent<Image>();
		screens.screenNameToOpenAtStart = screenAtStart;

		MenusPopupsManager popups = Add<MenusPopupsManager>("Popups", canvas);
		popups.popupsStackLayer = Add<RectTransform>("Popups layer", canvas);
		popups.darkerOverlay = Add<Image>("Overlay", popups.popupsStackLayer);
		popups.ScreensCanvasGroup = screens.ScreenCanvasGroup;
		MenuPopupLoader loader = Add<MenuPopupLoader>("Notification loader", popups.transform);
		loader.popupName = PopupType.Notification;
		notification = Add<MenuPopup_Notification>("Notification", loader.transform);
		notification.popupName = PopupType.Notification;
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
		notification.gameObject.SetActive(false);
		loader.Popup = notification;
		popups.menuPopupLoaders = new List<MenuPopupLoader> { loader };

		new GameObject("Help").AddComponent<HelpManager>();
		new GameObject("Top bar").AddComponent<MenuTopBar>();
	}

	private MenuScreenLoader AddScreenLoader(MenuScreenType screenName, string additiveSceneName)
	{
		MenuScreenLoader loader = Add<MenuScreenLoader>(screenName + " loader", screens.transform);
		loader.screenName = screenName;
		loader.loadingMode = MenuScreenLoader.LoadingMode.LOAD_SCENE_ADDITIVE;
		loader.additiveSceneName = additiveSceneName;
		screens.menuScreenLoaders.Add(loader);
		EngineLoop.RegisterScene(additiveSceneName, () => new GameObject(additiveSceneName).AddComponent<MenuScreen>().screenName = screenName);
		return loader;
	}

	private bool Opened(MenuScreenType screenName)
	{
		return EngineLoop.RunUntil(() => screens != null && screens.ActualScreen == screenName && !screens.IsInTransition(), 500);
	}

	[Fact]
	public void LoginScreenLogsInThenOpensTheHubByName()
	{
		server = GameServer.Start(Path.Combine(AppContext.BaseDirectory, "Resources", "Data"));
		MenuScreen_Login login = null;
		EngineLoop.RegisterScene("Main", () =>
		{
			GameObject belviniaPrefab = EngineLoop.Prefab("BelviniaManager");
			belviniaPrefab.AddComponent<Belvinia.Controller>().TestServerUrl = server.BaseUrl;
			belviniaPrefab.AddComponent<BelviniaManager>();
			GameObject boot = new GameObject("Boot");
			boot.AddComponent<AssetBundleLoader>();
			BootManager bootManager = boot.AddComponent<BootManager>();
			bootManager.BelviniaManagerPrefab = belviniaPrefab;
			bootManager.ServerType = Belvinia.ServerInstanceTypes.test;
			bootManager.ForceServerType = true;

			BuildMenus(MenuScreenType.Login);
			MenuScreenLoader loginLoader = Add<MenuScreenLoader>("Login loader", screens.transform);
			loginLoader.screenName = MenuScreenType.Login;
			screens.menuScreenLoaders.Add(loginLoader);
			login = Add<MenuScreen_Login>("Login", loginLoader.transform);
			login.screenName = MenuScreenType.Login;
			login.LoadingBar = Add<Image>("Loading bar", login.transform);
			login.LoginNameText = Add<Text>("Name", login.transform);
			login.LoginNamePanel = login.LoginNameText.gameObject;
			login.gameObject.SetActive(false);
			typeof(MenuScreenLoader).GetField("screen", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loginLoader, login);
			AddScreenLoader(MenuScreenType.HubMain, "HubMain_Additive");
		});
		Application.LoadLevel("Main");

		// A new account has no profile yet: the name panel asks for the player's name.
		Assert.True(EngineLoop.RunUntil(() => login != null && login.LoginNamePanel.activeSelf, 3000));
		login.LoginNameText.text = "Rider";
		login.LoginNameConfirmed();

		Assert.True(Opened(MenuScreenType.HubMain));
		Assert.True(Singleton<BelviniaManager>.Instance.IsLoggedIn);
		Assert.Equal(1f, login.LoadingBar.fillAmount);
		Assert.Equal("Rider", Singleton<GameDataManager>.Instance.PlayerData.playerName);
		Assert.NotNull(Singleton<GameDataManager>.Instance.Races);
		Assert.Equal(MenuScreenType.Login, screens.PreviousScreen);
		Assert.False(login.gameObject.activeSelf);
		Assert.Same(login.transform.parent, screens.menuScreenLoaders[0].transform);
	}

	[Fact]
	public void NotificationsStackAndEachButtonClosesOne()
	{
		EngineLoop.RegisterScene("Main", () => BuildMenus(MenuScreenType.None));
		Application.LoadLevel("Main");
		EngineLoop.Frame();
		List<string> retried = new List<string>();
		foreach (string title in new[] { "First", "Second" })
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			((MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup()).SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, title, "", () => retried.Add(title), null);
			EngineLoop.RunFrames(2);
		}
		Assert.Equal(2, notification.PopupCount);
		Assert.Equal("Second", notification.Title.text);
		Assert.False(screens.ScreenCanvasGroup.blocksRaycasts);

		notification.YesButtonClick();
		EngineLoop.RunFrames(2);
		Assert.Equal(new[] { "Second" }, retried);
		Assert.Same(notification, MenusPopupsManager.Instance.CurrentMenuPopup());
		Assert.Equal("First", notification.Title.text);

		notification.YesButtonClick();
		EngineLoop.RunFrames(2);
		Assert.Equal(new[] { "Second", "First" }, retried);
		Assert.Null(MenusPopupsManager.Instance.CurrentMenuPopup());
		Assert.False(notification.gameObject.activeSelf);
		Assert.True(screens.ScreenCanvasGroup.blocksRaycasts);
	}

	[Fact]
	public void ScreenHelpRunsStepByStepOnceAndIsThenDone()
	{
		int tutoScenesLoaded = 0;
		List<GameObject> steps = null;
		EngineLoop.RegisterScene("Main", () =>
		{
			BuildMenus(MenuScreenType.Shop);
			AddScreenLoader(MenuScreenType.Shop, "Shop_Additive");
			AddScreenLoader(MenuScreenType.HubMain, "HubMain_Additive");
		});
		EngineLoop.RegisterScene("ShopTuto_Additive", () =>
		{
			tutoScenesLoaded++;
			MenuHelp help = new GameObject("Shop help").AddComponent<MenuHelp>();
			steps = new List<GameObject> { new GameObject("Step 1"), new GameObject("Step 2") };
			help.ToDisplay = steps;
		});
		Application.LoadLevel("Main");

		Assert.True(Opened(MenuScreenType.Shop));
		Assert.True(HelpManager.Instance.IsDisplayingHelp());
		Assert.True(steps[0].activeSelf);
		Assert.False(steps[1].activeSelf);

		HelpManager.Instance.TutoClicked();
		Assert.False(steps[0].activeSelf);
		Assert.True(steps[1].activeSelf);
		HelpManager.Instance.Pausehelp();
		Assert.True(HelpManager.Instance.IsInPause);
		Assert.False(steps[1].activeSelf);
		HelpManager.Instance.ResumeHelp();
		HelpManager.Instance.TutoClicked();
		Assert.False(HelpManager.Instance.IsDisplayingHelp());
		Assert.True(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.ShopTutoDone));

		screens.OpenScreenWithName(MenuScreenType.HubMain);
		Assert.True(Opened(MenuScreenType.HubMain));
		screens.OpenScreenWithName(MenuScreenType.Shop);
		Assert.True(Opened(MenuScreenType.Shop));
		Assert.Equal(1, tutoScenesLoaded);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<MenuHelp>());
	}
}
