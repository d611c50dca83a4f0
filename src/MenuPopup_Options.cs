/*
 * Options popup that toggles music and sound, shows the profile ID, confirms leaving a race and
 * opens web pages. The toggles store their flag through SaveLoadManager and set the matching
 * AudioManager volume to 1 or 0. The cross images are visible while the related audio is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPopup_Options : MenuPopup {
	public Image musicCross;
	public Image soundCross;
	
	public Text IDText;

	/// <summary>
	/// Reads the saved flag, on by default; the setter stores it and applies full or zero SFX
	/// volume.
	/// </summary>
	bool soundEnable {
		get { return SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.SoundEnabled, true); }
		set { 
			SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.SoundEnabled, value); 
			AudioManager.Instance.VolumeSFX = value ? 1f : 0f;
		}
	}

	/// <summary>
	/// Music defaults to off when nothing is saved.
	/// </summary>
	bool musicEnable {
		get { return SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.MusicEnabled, false); }
		set { 
			SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.MusicEnabled, value); 
			AudioManager.Instance.VolumeMusic = value ? 1f : 0f;
		}
	}
	
	public void Start() {
		if(musicCross != null) {
			musicCross.enabled = !musicEnable;
		}
		
		if(soundCross != null) {
			soundCross.enabled = !soundEnable;
		}
		
		if(IDText != null) {
			IDText.text = "ID : " + BelviniaManager.Instance.CurrentProfile.ID;
		}
	}

	public void OnMusicButtonHit() {
		musicEnable = !musicEnable;
		
		if(musicCross != null) {
			musicCross.enabled = !musicEnable;
		}

		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
	}
	
	public void OnSoundButtonHit() {
		soundEnable = !soundEnable;
		
		if(soundCross != null) {
			soundCross.enabled = !soundEnable;
		}

		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
	}

	public void OnQuitRaceButtonHit() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		// The push must come first so that CurrentMenuPopup returns the new notification for the
		// cast.
		MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
		MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
		popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("QUIT_RACE"), Localization.Get("LOSE_SPENT_ENERGY"),
			delegate () {
				MenusPopupsManager.Instance.ClearPopupStack();
				TrialController.Instance.DestroyCardBattleController();
				Time.timeScale = 1;
				GameDataManager.Instance.TournamentPlayed = null;
				MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
			},
			null,
			MenuPopup_Notification.ImageToDisplayType.None, true, Localization.Get("LEAVE"), Localization.Get("CANCEL"), false);
	}

	public void CreditButtonClicked()
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_CREDITS"));
	}

	public void TermOfUseButtonClicked()
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_TERMS_OF_USE"));
	}

	public override void ClosePopup() {
		base.ClosePopup();
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);

		// Unpauses only when a TrialController instance exists.
		if(TrialController.Instance != null) {
			TrialController.Instance.UnPauseGame();
		}
	}

	void Update() {
		ComputeBackButton();	
	}
}
