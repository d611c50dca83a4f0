/*
 * Gacha menu screen that shows one of three gacha panels (normal, super, hyper) and keeps per-type
 * count badges in step with player data. On display it records where Back should lead, resets the
 * panels, subscribes to count changes, hides top-bar gacha notifications and selects the rarest
 * gacha type the player owns; on hide it unsubscribes and restores those notifications if any
 * gacha remains. A static instance set in OnEnable lets help code subscribe to the card-validation
 * and stack-click events. Back during a draw validates the card instead of leaving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MenuScreen_Gacha : MenuScreen {
	/// <summary>
	/// Raised at the start of CardDrawedValidation; MenuHelp_Gacha resumes the tutorial from it.
	/// </summary>
	public delegate void OnCardDrawedValidation();
	public event OnCardDrawedValidation onCardDrawedValidation;

	/// <summary>
	/// Static, so the selected type and the return screen persist across visits and instances.
	/// </summary>
	public static GachaType gachaType = GachaType.NORMAL_GACHA;
	public static MenuScreenType nextScreen = MenuScreenType.HubMain;

	public MenuTopBar menuTopBar;

	protected override IEnumerator InternalAnimationToDisplay()
	{
		// When arriving from a solo or multiplayer result screen, nextScreen keeps its earlier
		// value instead of taking the back-button target.
		if(MenusScreensManager.Instance.PreviousScreen != MenuScreenType.SoloResult  && MenusScreensManager.Instance.PreviousScreen != MenuScreenType.MultiplayerResult)
		{
			nextScreen = MenusScreensManager.Instance.PreviousScreenForBackButton;
		}

		// Each assigned panel is hidden and reinitialised before a type is chosen.
		if(gachaNormal != null)
		{
			gachaNormal.Hide();
			gachaNormal.Init();
		}
		if(gachaSuper != null)
		{
			gachaSuper.Hide();
			gachaSuper.Init();
		}
		if(gachaHyper != null)
		{
			gachaHyper.Hide();
			gachaHyper.Init();
		}

		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
		{
			// Refreshes the badges now, then keeps them updated through the event until
			// InternalAnimationFromDisplay unsubscribes.
			OnGachaCountChange();
			Singleton<GameDataManager>.Instance.PlayerData.onGachaCountChange += OnGachaCountChange;

			// On enleve les notifs sur la top bar quand on ouvre le mode gacha
			// On pourrait garder les notifs jusqu'à la fermeture du mode gacha, mais ça ne correspond pas au design actuel
			if(menuTopBar == null)
			{
				menuTopBar = FindObjectOfType<MenuTopBar>();
			}
			if(menuTopBar != null)
			{
				menuTopBar.HideGachaNotifications();
			}

			// Picks the rarest type the player owns, hyper before super before normal; for
			// example, owning normal and super gachas selects SUPER_GACHA. Invoking the button's
			// onClick runs its Inspector handlers as if it were clicked.
			if(Singleton<GameDataManager>.Instance.PlayerData.HasGachaOfType(GachaType.HYPER_GACHA))
			{
				gachaType = GachaType.HYPER_GACHA;
				HyperButton.onClick.Invoke();
			}
			else if(Singleton<GameDataManager>.Instance.PlayerData.HasGachaOfType(GachaType.SUPER_GACHA))
			{
				gachaType = GachaType.SUPER_GACHA;
				SuperButton.onClick.Invoke();
			}
			else
			{
				gachaType = GachaType.NORMAL_GACHA;
				NormalButton.onClick.Invoke();
			}
		}
		// Runs even without player data, showing whichever type gachaType last held.
		ShowGachaTypeInstantly(gachaType);
		yield return null;
	}

	protected override IEnumerator InternalAnimationFromDisplay()
	{
		yield return null;
		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
		{
			Singleton<GameDataManager>.Instance.PlayerData.onGachaCountChange -= OnGachaCountChange;

			// On recupere les notifs sur la top bar quand on ferme le mode gacha
			if(Singleton<GameDataManager>.Instance.PlayerData.HasSomeGacha())
			{
				if (menuTopBar == null)
				{
					menuTopBar = FindObjectOfType<MenuTopBar>();
				}
				if(menuTopBar != null)
				{
					menuTopBar.ShowGachaNotifications();
				}
			}
		}
	}

	/// <summary>
	/// Holds the first enabled gacha screen: OnEnable sets it only when it is empty, and OnDisable
	/// clears it only if it is this one.
	/// </summary>
	public static MenuScreen_Gacha instance
	{
		get
		{
			return _instance;
		}
		private set
		{
			_instance = value;
		}
	}
	static MenuScreen_Gacha _instance;

	/// <summary>
	/// When active, Back validates the drawn card instead of leaving the screen.
	/// </summary>
	public RectTransform totalOverlay;

	public void OnEnable() {
		if (instance == null)
		{
			instance = this;
		}
	}

	public void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	///////////////////////Tweens
	[Header("Gacha Counts")]
	public TweenForUi gachaNormalNotificationTween;
	public Text gachaNormalNotificationCountLabel;

	public TweenForUi gachaSuperNotificationTween;
	public Text gachaSuperNotificationCountLabel;

	public TweenForUi gachaHyperNotificationTween;
	public Text gachaHyperNotificationCountLabel;

	public TweenForUi newCardCountNotificationTween;
	public Text newCardGachaNotificationCountLabel;

	[Header("Gacha")]
	public GachaPanel gachaNormal;
	public GachaPanel gachaSuper;
	public GachaPanel gachaHyper;

	public TweenForUi switchToNormal;
	public TweenForUi switchToSuper;
	public TweenForUi switchToHyper;

	[Header("Gacha Button")]
	public Button NormalButton;

	public Button SuperButton;

	public Button HyperButton;

	public Text RarityLabel;

	public ParticleSystem gachaParticleSystem;


	/// <summary>
	/// Set false after the first OpenGacha_* call, so only that first call on this instance is
	/// silent.
	/// </summary>
	bool isFirstArrival = true;
	void PlayOpenGachaSound()
	{
		if (!isFirstArrival) {
			Singleton<AudioManager>.Instance.PlaySound (AudioManager.SoundKey.Default, false);
		}
		isFirstArrival = false;
	}

	public void OpenGacha_NORMAL() {
		PlayOpenGachaSound ();
		ChangeGachaToType(GachaType.NORMAL_GACHA);
	}

	public void OpenGacha_SUPER() {
		PlayOpenGachaSound ();
		ChangeGachaToType(GachaType.SUPER_GACHA);
	}

	public void OpenGacha_HYPER() {
		PlayOpenGachaSound ();
		ChangeGachaToType(GachaType.HYPER_GACHA);
	}

	/// <summary>
	/// Notifies listeners first, then shows GameDataManager.newCardCount on the new-card badge,
	/// animating it in when the count is positive and out when it is zero.
	/// </summary>
	public void CardDrawedValidation()
	{
		if(onCardDrawedValidation !=null)
			onCardDrawedValidation();

		int newCardCount = Singleton<GameDataManager>.Instance.newCardCount;
		newCardGachaNotificationCountLabel.text = newCardCount.ToString();
		if(newCardCount > 0)
		{
			// The activeSelf checks keep an already visible or hidden badge from replaying its
			// tween.
			if(!newCardCountNotificationTween.gameObject.activeSelf)
			{
				newCardCountNotificationTween.Animate();
			}
		}
		else
		{
			if(newCardCountNotificationTween.gameObject.activeSelf)
			{
				newCardCountNotificationTween.AnimateReversed();
			}
		}
	}

	/// <summary>
	/// For each gacha type, writes the count into its label with format "#0" and animates the badge
	/// in above zero and out at zero; for example, a count going from 0 to 2 shows "2" and plays
	/// Animate once. A missing label or tween is skipped for that type only.
	/// </summary>
	protected void OnGachaCountChange()
	{
		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
		{
			int normalGachaCount = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCount(GachaType.NORMAL_GACHA);
			if (gachaNormalNotificationCountLabel != null)
			{
				gachaNormalNotificationCountLabel.text = normalGachaCount.ToString ("#0");
			}
			if(gachaNormalNotificationTween != null)
			{
				if(normalGachaCount > 0)
				{
					if(!gachaNormalNotificationTween.gameObject.activeSelf)
					{
						gachaNormalNotificationTween.Animate();
					}
				}
				else
				{
					if(gachaNormalNotificationTween.gameObject.activeSelf)
					{
						gachaNormalNotificationTween.AnimateReversed();
					}
				}
			}

			int superGachaCount = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCount(GachaType.SUPER_GACHA);
			if (gachaSuperNotificationCountLabel != null)
			{
				gachaSuperNotificationCountLabel.text = superGachaCount.ToString ("#0");
			}
			if(gachaSuperNotificationTween != null)
			{
				if(superGachaCount > 0)
				{
					if(!gachaSuperNotificationTween.gameObject.activeSelf)
					{
						gachaSuperNotificationTween.Animate();
					}
				}
				else
				{
					if(gachaSuperNotificationTween.gameObject.activeSelf)
					{
						gachaSuperNotificationTween.AnimateReversed();
					}
				}
			}

			int hyperGachaCount = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCount(GachaType.HYPER_GACHA);
			if (gachaHyperNotificationCountLabel != null)
			{
				gachaHyperNotificationCountLabel.text = hyperGachaCount.ToString ("#0");
			}
			if(gachaHyperNotificationTween != null)
			{
				if(hyperGachaCount > 0)
				{
					if(!gachaHyperNotificationTween.gameObject.activeSelf)
					{
						gachaHyperNotificationTween.Animate();
					}
				}
				else
				{
					if(gachaHyperNotificationTween.gameObject.activeSelf)
					{
						gachaHyperNotificationTween.AnimateReversed();
					}
				}
			}
		}
	}

	/// <summary>
	/// Re-selecting the current type does nothing; otherwise the panels switch immediately, without
	/// the switch tween.
	/// </summary>
	public void ChangeGachaToType(GachaType newGachaType)
	{
		if(newGachaType != gachaType)
		{
			gachaType = newGachaType;
			ShowGachaTypeInstantly(gachaType);
		}
	}

	/// <summary>
	/// Plays the switch tween and shows the matching panel only when both are assigned; the other
	/// panels are left as they are.
	/// </summary>
	protected void ShowGachaTypeWithAnim(GachaType expectedGachaType)
	{
		switch(expectedGachaType)
		{
			case GachaType.NORMAL_GACHA:
			{
				if(switchToNormal != null && gachaNormal != null)
				{
					switchToNormal.Animate();
					gachaNormal.Show();
				}
			}break;

			case GachaType.SUPER_GACHA:
			{
				if(switchToSuper != null && gachaSuper != null)
				{
					switchToSuper.Animate();
					gachaSuper.Show();
				}
			}break;

			case GachaType.HYPER_GACHA:
			{
				if(switchToHyper != null && gachaHyper != null)
				{
					switchToHyper.Animate();
					gachaHyper.Show();
				}
			}break;

			default:
			{
				Debug.LogWarning("Should never be in default state");
				break;
			}
		}
	}

	/// <summary>
	/// Activates only the panel for the requested type and hides the others, touching only panels
	/// whose active state differs; a panel being shown has its switch tween snapped to its end
	/// state. An unknown type leaves all three flags false, so every active panel is hidden.
	/// </summary>
	protected void ShowGachaTypeInstantly(GachaType expectedGachaType)
	{
		bool isNormalActive = false;
		bool isSuperActive = false;
		bool isHyperActive = false;

		switch(expectedGachaType)
		{
			case GachaType.NORMAL_GACHA:
			{
				isNormalActive = true;
			}break;

			case GachaType.SUPER_GACHA:
			{
				isSuperActive = true;
			}break;

			case GachaType.HYPER_GACHA:
			{
				isHyperActive = true;
			}break;

			default:
			{
				Debug.LogWarning("Should never be in default state");
				break;
			}
		}

		if(gachaNormal != null && gachaNormal.gameObject.activeSelf != isNormalActive)
		{
			if(isNormalActive)
			{
				gachaNormal.Show();
				switchToNormal.SetAtEnd();
			}
			else
			{
				gachaNormal.Hide();
			}
		}

		if(gachaSuper != null && gachaSuper.gameObject.activeSelf != isSuperActive)
		{
			if(isSuperActive)
			{
				gachaSuper.Show();
				switchToSuper.SetAtEnd();
			}
			else
			{
				gachaSuper.Hide();
			}
		}

		if(gachaHyper != null && gachaHyper.gameObject.activeSelf != isHyperActive)
		{
			if(isHyperActive)
			{
				gachaHyper.Show();
				switchToHyper.SetAtEnd();
			}
			else
			{
				gachaHyper.Hide();
			}
		}
	}

	[Header("Gacha FX")]
	public List<GameObject> LGachaFX = new List<GameObject>();

	//function that return the fx 
	public GameObject GetGachaFx(CardRarity rarity)
	{
		GameObject obj = null;

		// Common and Uncommon share index 0, and Super_Rare and Ultra_Rare share index 2; any
		// other rarity returns null.
		switch(rarity)
		{
		case CardRarity.Common:
		case CardRarity.Uncommon:
			obj = LGachaFX[0];
			break;
		case CardRarity.Rare:
			obj = LGachaFX[1];
			break;
		case CardRarity.Super_Rare:
		case CardRarity.Ultra_Rare:
			obj = LGachaFX[2];
			break;
		case CardRarity.Epic:
			obj = LGachaFX[3];
			break;
		case CardRarity.Legendary:
			obj = LGachaFX[4];
			break;
		}

		return obj;

	}

	public override void BackButtonClicked()
	{
		// Does nothing while a loading popup is on top.
		if(MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_Loading != null)
			return;

		// During a draw (the normal panel's darkening overlay or totalOverlay active), Back
		// validates the card; otherwise it leaves for nextScreen when back handling is allowed and
		// no ad is showing.
		if ((gachaNormal.darkerOverlayWhileDrawing != null && gachaNormal.darkerOverlayWhileDrawing.isActiveAndEnabled) || totalOverlay.gameObject.activeSelf) {
			CardDrawedValidation();
		}else if (MenusPopupsManager.Instance.CanComputeMenuBackButton() && !Advertisement.isShowing)
		{
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

			MenusScreensManager.Instance.OpenScreenWithName(nextScreen, false);
		}
	}

    /// <summary>
    /// Public wrapper that runs the same back logic as Escape.
    /// </summary>
    public void BackButtonPressed()
    {
		BackButtonClicked();
    }

	/// <summary>
	/// Advances the tutorial if it is at the Team step, then opens the collection screen.
	/// </summary>
	public void TeamButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
		if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
		{
			HelpManager.Instance.TutoClicked();
		}
		// While a tournament is in progress, a warning popup is shown first, and only the callback
		// passed to it clears the tournament and opens the collection.
		if (Singleton<GameDataManager>.Instance.TournamentPlayed != null)
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			// Relies on the pushed notification popup being current right after the push; the cast
			// throws otherwise.
			MenuPopup_Notification menuPopup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			menuPopup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("LEAVING"), Localization.Get("LOSE_SPENT_ENERGY"), delegate
			{
				Singleton<GameDataManager>.Instance.TournamentPlayed = null;
				MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.CollectionMain, false);
			});
		}
		else
		{
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.CollectionMain, false);
		}
	}
}
