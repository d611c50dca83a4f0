/*
 * Error screen for a failed split-load on Android: it hides the top bar, shows the bundle version,
 * picks a localized message from AndroidSplitLoadManager.ObbErrorType, and quits the application
 * on back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuScreen_ErrorOBB : MenuScreen {

	public Text ErrorText;
	public Text OkText;
	public Text VersionText;
	private static MenuScreen_ErrorOBB instance;
	public static MenuScreen_ErrorOBB Instance { get { return instance; } private set { instance = value; } }

	/// <summary>
	/// Instance keeps the first enabled screen; only that same screen clears it when disabled.
	/// </summary>
	public void OnEnable() {
		if(Instance == null) Instance = this;
	}

	public void OnDisable() {
		if(Instance == this) Instance = null;
	}

	public void Start()
	{
		MenuTopBar.HideTopBar(true);

		var bundleVersion = new TrackedBundleVersion();
		TrackedBundleVersionInfo current = bundleVersion.current;
		VersionText.text = current.version;

		// Error types other than these two leave ErrorText unchanged.
		switch (AndroidSplitLoadManager.ObbErrorType )
		{
			case AndroidSplitLoadManager.ErrorType.NoWifi:
				ErrorText.text = Localization.Get("USE_WIFI_CONNECTION");
				break;
			case AndroidSplitLoadManager.ErrorType.StorageUnavailable:
				ErrorText.text = Localization.Get("EXTERNAL_STORAGE_NOT_AVAILABLE");
				break;
		}

		OkText.text = Localization.Get("OK");
	}

	public override void BackButtonClicked() {
		Debug.Log("Leaving application");
		Application.Quit();
	}

	protected override IEnumerator InternalAnimationToDisplay() {
		// Hides the top bar again each time the screen is displayed; both transitions finish after
		// one frame.
		MenuTopBar.HideTopBar(true);
		yield return null;
	}

	protected override IEnumerator InternalAnimationFromDisplay() {
		yield return null;
	}
}
