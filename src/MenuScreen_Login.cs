using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// First screen of the game. Opening it logs in with the stored anonymous account, or creates
/// one, and BelviniaManager synchronises the data while the loading bar follows it. After that the
/// data files and the player's profile, inventory and friends are loaded, the scenes preloaded,
/// and the hub opened. When the server needs a name, the name panel asks for it and confirming
/// runs LoginAction.
/// </summary>
public class MenuScreen_Login : MenuScreen {

	public GameObject LoadingPanel;
	public Image LoadingBar;
	public GameObject LoginNamePanel;
	/// <summary>
	/// Text of the name input field.
	/// </summary>
	public Text LoginNameText;

	/// <summary>
	/// What confirming the name panel resumes; set together with ShowLoginNamePanel.
	/// </summary>
	[HideInInspector]
	public Action LoginAction;

	private static MenuScreen_Login instance;
	public static MenuScreen_Login Instance { get { return instance; } private set { instance = value; } }

	public void OnEnable() {
		if(Instance == null) Instance = this;
	}

	public void OnDisable() {
		if(Instance == this) Instance = null;
	}

	protected override IEnumerator InternalAnimationToDisplay() {
		MenuTopBar.HideTopBar(true);
		if(LoginNamePanel != null) LoginNamePanel.SetActive(false);
		if(LoadingPanel != null) LoadingPanel.SetActive(true);
		yield return null;
		Login();
	}

	/// <summary>
	/// CreateAnonymousAccount reuses the stored account when there is one, so every opening ends
	/// in LoginAnonymously, whose success comes after SynchronizeData.
	/// </summary>
	private void Login() {
		Singleton<BelviniaManager>.Instance.CreateAnonymousAccount(() => {
			Singleton<BelviniaManager>.Instance.LoginAnonymously(LoggedIn, LoginError);
		}, LoginError);
	}

	private void LoggedIn() {
		Debug.Log("Logged in and synched data");
		Singleton<GameDataManager>.Instance.LoadAndSyncAllData();
		// The asset bundle versions, CRCs and dependencies were just synchronised with the files.
		AssetBundleLoader.Instance.LoadAndSyncFiles();
		// A new player has no cards yet: his first deck is given on the server, then saved in his profile.
		if(Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count == 0) {
			Singleton<GameDataManager>.Instance.InitPlayerCardCollection(() => Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(PreloadScenes, LoginError), LoginError);
			return;
		}
		PreloadScenes();
	}

	/// <summary>
	/// Both buttons of the preloading error popup call the error callback, which tries again.
	/// </summary>
	private void PreloadScenes() {
		Singleton<SceneManager>.Instance.PreloadScenes(() => StartCoroutine(OpenHub_Coroutine()), PreloadScenes);
	}

	/// <summary>
	/// The screen manager ignores a request made during a transition, so this waits for the end of
	/// any screen or popup transition.
	/// </summary>
	private IEnumerator OpenHub_Coroutine() {
		while(MenusScreensManager.Instance.IsInTransition()) {
			yield return null;
		}
		MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
	}

	private void LoginError() {
		Debug.LogError("Login error");
	}

	public void SetLoadingBarPercent(float percent) {
		Debug.Log("Loading " + Mathf.RoundToInt(percent * 100f) + "%");
		if(LoadingBar != null) LoadingBar.fillAmount = percent;
	}

	public void HideLoadingPanel() {
		if(LoadingPanel != null) LoadingPanel.SetActive(false);
	}

	public void ShowLoginNamePanel() {
		if(LoginNamePanel != null) LoginNamePanel.SetActive(true);
	}

	/// <summary>
	/// Called by the name panel's confirm button. The action is cleared before it runs, as it may
	/// show the panel again with a new one.
	/// </summary>
	public void LoginNameConfirmed() {
		Singleton<GameDataManager>.Instance.LoginName = LoginNameText.text;
		if(LoginNamePanel != null) LoginNamePanel.SetActive(false);
		Action action = LoginAction;
		LoginAction = null;
		if(action != null) action();
	}

	public override void BackButtonClicked() {
		Debug.Log("Leaving application");
		Application.Quit();
	}
}
