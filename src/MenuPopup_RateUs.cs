/*
 * Rate prompt that picks its text for the post-tutorial or normal case and stores whether the
 * player chose to rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPopup_RateUs : MenuPopup {
	public Text Description;
	
	public void SetPopup(bool afterTutorial = false) {
		if(afterTutorial) {
			Description.text = Localization.Get("GIVE_US_5_STARS_TUTO");
		} else {
			Description.text = Localization.Get("GIVE_US_5_STARS");
		}
	}

	public void RateUsButtonClicked() {
		// Marked true before the store page opens; Remind Me stores false.
		SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.HasRatedUs, true);
		ClosePopup();
		Application.OpenURL("market://details?id=com.example.racinggame");
	}

	public void RemindMeClicked() {
		SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.HasRatedUs, false);
		ClosePopup();
	}
}
