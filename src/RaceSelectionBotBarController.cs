/*
 * Switches the race selection bottom bar between a locked button group and a select button by
 * playing their tweens forward or reversed, animating only when the mode changes. Start fills the
 * instant-unlock label with the IAP price, or with an offered text and a pointing hand when
 * MaxRaceId is 1. Enable replays the last mode after Disable.
 */
using UnityEngine;
using UnityEngine.UI;


public class RaceSelectionBotBarController: MonoBehaviour {
	public GameObject inviteButton;
	public GameObject payButton;

	public GameObject selectButton;
	public GameObject lockedButtons;

	public TweenForUi LockedButtonTween;
	public TweenForUi SelectButtonTween;

	public Text IapUnlockButtonText;

	

	public GameObject PointingHand;

	/// <summary>
	/// Last mode animated; a repeat of it is skipped.
	/// </summary>
	bool alreadylocked = false;
	bool firstTime = true;

	void Start()
	{
		if(Singleton<IAPManager>.Instance.GetRaceUnlockIAP() != null && Singleton<IAPManager>.Instance.IAPPackageDictionary.ContainsKey(Singleton<IAPManager>.Instance.GetRaceUnlockIAP()) && IapUnlockButtonText!=null ){
			IapUnlockButtonText.text = string.Format(Localization.Get("INSTANT_UNLOCK"),(Singleton<IAPManager>.Instance.IAPPackageDictionary[Singleton<IAPManager>.Instance.GetRaceUnlockIAP()]).price);
		}

		// Checked after the price, so this text overrides it.
		if(Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId == 1 && IapUnlockButtonText!=null ){
			IapUnlockButtonText.text = string.Format(Localization.Get("INSTANT_UNLOCK"),Localization.Get("OFFERED"));
			PointingHand.SetActive(true);
		}
	}

	void Update ()
	{
	}

	public void ChangeBarToMode(bool locked)
	{
		lockedButtons.SetActive(true);
		selectButton.SetActive(true);

		if(firstTime)
		{
			firstTime=false;
			alreadylocked = locked;
			if(locked)
			{
				LockedButtonTween.Animate();
				SelectButtonTween.AnimateReversed();
			}
			else
			{
				LockedButtonTween.AnimateReversed();
				SelectButtonTween.Animate();
			}
	    }
		else
		{
			if(alreadylocked!=locked)
			{
				if(locked)
				{
					LockedButtonTween.Animate();
					SelectButtonTween.AnimateReversed();
				}
				else
				{
					LockedButtonTween.AnimateReversed();
					SelectButtonTween.Animate();
				}
				alreadylocked = locked;
			}

		}
	}

	public void Disable()
	{
		SelectButtonTween.AnimateReversed();
		LockedButtonTween.AnimateReversed();

	}

	public void Enable()
	{

		var tmp = alreadylocked;

		// Inverting the stored mode forces a replay: stored true becomes false, so
		// ChangeBarToMode(true) sees a change and animates the locked group.
		alreadylocked = !alreadylocked;

		ChangeBarToMode(tmp);
		
	}


}
