/*
 * Drives the card training panel. SetCardToEvolve shows the target card above the panel and resets
 * the cost and sacrifice list; SetCardToSacrifice then adds or removes sacrificed cards, updating
 * the cost, up to four preview cards and a "+N" counter. TrainButtonClicked asks for confirmation
 * when any sacrificed card is Epic or above; TrainingConfirmed spends the coins and, on success,
 * runs the training animation coroutine. trainingInProgress blocks repeated starts, and
 * confirmationPopUpJustClosed keeps the popup counted as blocking for the rest of the frame in
 * which it closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainingView : MonoBehaviour {
	public GameObject DeckCardPrefab;

	public Text AdditionalCardsText;
	public RectTransform CardToEvolvePlaceHolder;
	private CollectionDeckCard collectionCardToEvolve;
	public GameObject ConfirmationPopup;
	private CardData cardDataToEvolve;
	public TrainingAnimation TrainingAnimation;

	/// <summary>
	/// Init uses the same index for each placeholder and its preview card, so this array needs at
	/// least four entries.
	/// </summary>
	public RectTransform[] CardToSacrificePlaceHolders = new RectTransform[4];

	private CollectionDeckCard[] collectionCardsToSacrifice = new CollectionDeckCard[4];
	private List<CardData> cardsDataToSacrifice = new List<CardData>();
	internal int costToTrain;
	private bool initialized;
	/// <summary>
	/// Set when the popup hides and cleared in LateUpdate, so input handled later in that same
	/// frame still treats the popup as blocking.
	/// </summary>
	private bool confirmationPopUpJustClosed;
	private bool trainingInProgress;
	private RectTransform cardToEvolveTransform;
	private Canvas disabledCanvas;

	public CardData CardDataToEvolve {
		get { return cardDataToEvolve; }
	}

	public List<CardData> CardDataToSacrifice {
		get { return cardsDataToSacrifice; }
	}

	public void Start()
	{
	}

	void Update() {
		if(ConfirmationPopup.activeSelf && Input.GetKeyDown(KeyCode.Escape))
			HideConfirmationPopup();
	}

	void LateUpdate() {
		if(confirmationPopUpJustClosed)
			confirmationPopUpJustClosed = false;
	}

	/// <summary>
	/// True while the popup is open and for the rest of the frame in which it closed.
	/// </summary>
	public bool IsConfirmationPopUpBlocking() {
		return ConfirmationPopup.activeSelf || confirmationPopUpJustClosed;
	}

	/// <summary>
	/// Builds the four hidden preview cards once; later calls do nothing. SetCardToSacrifice
	/// indexes these previews, so Init must have run first, which SetCardToEvolve ensures.
	/// </summary>
	public void Init() {
		if(!initialized) {
			initialized = true;
			for(int i = 0; i < collectionCardsToSacrifice.Length; i++) {
				var go = GameObject.Instantiate(DeckCardPrefab) as GameObject;
				var collectionCard = go.GetComponent<CollectionDeckCard>();
				collectionCardsToSacrifice[i] = collectionCard;
				RectTransform collecCardTransform = go.transform as RectTransform;
				// Passing false keeps the prefab's local layout relative to the placeholder.
				collecCardTransform.SetParent(CardToSacrificePlaceHolders[i].transform, false);
				collectionCard.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Starts a new training session: the target card view is created on first use, then the cost,
	/// the sacrifice list and all previews are reset.
	/// </summary>
	public void SetCardToEvolve(CardData cardToEvolve) {
		Init();
		trainingInProgress = false;
		if(collectionCardToEvolve == null) {
			var go = GameObject.Instantiate(DeckCardPrefab) as GameObject;
			var collectionCard = go.GetComponent<CollectionDeckCard>();
			collectionCardToEvolve = collectionCard;
			RectTransform collecCardTransform = go.transform as RectTransform;
			cardToEvolveTransform = collecCardTransform;
			cardToEvolveTransform.SetParent(CardToEvolvePlaceHolder, false);
		}

		// Reparents to the grandparent while keeping the world position, and puts the card last so
		// it draws over the panel.
		cardToEvolveTransform.SetParent(transform.parent.parent, true);
		cardToEvolveTransform.SetAsLastSibling(); // The training view should always display the card to train above the training panel. Other cards can only be displayed at zero rotation.
		cardToEvolveTransform.localScale = Vector3.one * 1.3f; // This way, when it is moved back to the right parent, the scale will still be right.

		collectionCardToEvolve.CardData = cardToEvolve;
		cardDataToEvolve = cardToEvolve;
		costToTrain = 0;
		CollectionSceneController.Instance.TrainingCost.text = costToTrain.ToString();
		cardsDataToSacrifice.Clear();
		AdditionalCardsText.gameObject.SetActive(false);
		for(int i = 0; i < 4; i++) {
			collectionCardsToSacrifice[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Expects the caller to have already toggled Selected: a selected card is added with its cost,
	/// an unselected one is removed. Cost per card is XP granted times TrainingCostPerXP, so 20 XP
	/// at 5 per XP adds or removes 100. Returns whether any card is left to sacrifice.
	/// </summary>
	public bool SetCardToSacrifice(CardData cardToSacrifice) {
		if(cardToSacrifice.Selected) {
			costToTrain += cardToSacrifice.GetXPGranted() * GameDataManager.Instance.EconomyData.TrainingCostPerXP;
			cardsDataToSacrifice.Add(cardToSacrifice);
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.DrawCard);
		} else {
			costToTrain -= cardToSacrifice.GetXPGranted() * GameDataManager.Instance.EconomyData.TrainingCostPerXP;
			cardsDataToSacrifice.Remove(cardToSacrifice);
		}

		int i = 0;
		// The "+N" counter is hidden whenever four or fewer cards are selected.
		if(cardsDataToSacrifice.Count < 5) {
			AdditionalCardsText.gameObject.SetActive(false);
		}
		// With 6 cards, slots 0 to 3 show the first four, i reaches 4, the text becomes "+2" and
		// the loop stops, so the loop below hides nothing. With 2 cards, i ends at 2 and slots 2
		// and 3 are hidden.
		for(; i < cardsDataToSacrifice.Count; i++) {
			if(i < 4) {
				collectionCardsToSacrifice[i].gameObject.SetActive(true);
				collectionCardsToSacrifice[i].CardData = cardsDataToSacrifice[i];
			} else {
				AdditionalCardsText.gameObject.SetActive(true);
				AdditionalCardsText.text = "+" + (cardsDataToSacrifice.Count - 4);
				break;
			}
		}

		for(int j = i; j < 4; j++) {
			collectionCardsToSacrifice[j].gameObject.SetActive(false);
		}

		CollectionSceneController.Instance.TrainingCost.text = costToTrain.ToString();
		return cardsDataToSacrifice.Count > 0;
	}

	/// <summary>
	/// Puts the card back under its placeholder only while the scene controller is active; OnEnable
	/// lifts it above the panel again.
	/// </summary>
	public void OnDisable() {
		if(cardToEvolveTransform != null && CollectionSceneController.Instance != null && CollectionSceneController.Instance.gameObject.activeSelf)
			cardToEvolveTransform.SetParent(CardToEvolvePlaceHolder);
	}

	public void OnEnable() {
		if(cardToEvolveTransform != null) {
			cardToEvolveTransform.SetParent(transform.parent.parent);
			cardToEvolveTransform.SetAsLastSibling(); // The training view should always display the card to train above the training panel. Other cards can only be displayed at zero rotation.
		}
	}

	public void TrainButtonClicked() {

		if(trainingInProgress)
			return;
		// Set before any work so repeated clicks are ignored until training ends, fails or the
		// popup closes.
		trainingInProgress = true;

        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);

        // The current view populator's canvas is switched off while the confirmation shows and
        // switched back on in HideConfirmationPopup.
        if (CardDataToSacrifice.Exists((card) => card.CardRarity >= CardRarity.Epic)) {
			ConfirmationPopup.SetActive(true);
			disabledCanvas = CollectionSceneController.Instance.CrtViewPopulator.gameObject.GetComponent<Canvas>();
			if(disabledCanvas != null) disabledCanvas.enabled = false;
		} else {
			TrainingConfirmed();
		}
	}

    public void TrainingConfirmed()
    {

        //START tutorial
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
        {
            CollectionSceneController.Instance.ViewPopulatorCatalog.gameObject.SetActive(true);
            CollectionSceneController.Instance.ViewPopulatorCatalog.transform.FindChild("Background with image for scroll event").gameObject.SetActive(true);
            CollectionSceneController.Instance.ViewPopulatorCatalog.gameObject.SetActive(false);
            GameDataManager.Instance.PlayerData.TutorialProgression++;

            HelpManager.Instance.TutoClicked();
            HelpManager.Instance.Pausehelp();
        }
        //END tutorial

        GameDataManager.Instance.PlayerData.SpendCoins(costToTrain, () => {
            CollectionSceneController.Instance.StartCoroutine(TrainingAnimation_Coroutine());
		}, () => {
			trainingInProgress = false;
		});
		HideConfirmationPopup();
	}

	IEnumerator TrainingAnimation_Coroutine() {
		// The animation receives the same list object, not a copy.
		TrainingAnimation.cardsToSacrifice = CardDataToSacrifice;

		CollectionSceneController.Instance.SetMenuState(CollectionSceneController.MenuStateType.COLLECTION_NORMAL_VIEW);
		CollectionSceneController.Instance.CrtViewPopulator.ShowTargetDataObject(cardDataToEvolve, true);
		CollectionSceneController.Instance.SetMenuState(CollectionSceneController.MenuStateType.COLLECTION_ZOOMED_VIEW);
		CollectionSceneController.Instance.detailCardPlaceHolder.GetComponentInChildren<DetailViewCardInfoBox>().gameObject.SetActive(false);
		gameObject.SetActive(true);

		// Both UI containers are looked up by name and hidden for the duration of the animation,
		// then shown again after it.
		GameObject bottomAnchorUI = GameObject.Find("UIs Bottom Anchor Collec");
		if (bottomAnchorUI == null)
		{
			Debug.LogError("ui bot anchor not found");
		}
		bottomAnchorUI.SetActive(false);
		GameObject topBarContainer = GameObject.Find("TopBarContainer");
		topBarContainer.SetActive(false);

		DetailCollectionCard detailedCard = CollectionSceneController.Instance.detailCardPlaceHolder.GetComponentInChildren<DetailCollectionCard>();
		detailedCard.SetShakingState(true);
		detailedCard.CanInteract = false;
		// Waits for the whole training animation while the detail card shakes and ignores
		// interaction.
		yield return TrainingAnimation.StartCoroutine(TrainingAnimation.TrainingAnimation_Coroutine());
		Debug.Log("anim done");
		detailedCard.SetShakingState(false);
		detailedCard.CanInteract = true;
		
		// Jumping to the end first makes the reversed tween play back from its final state.
		TrainingAnimation.GetComponent<TweenForUi>().SetAtEnd();
		TrainingAnimation.GetComponent<TweenForUi>().AnimateReversed();
		
		CollectionSceneController.Instance.TrainButtonClicked();

		bottomAnchorUI.SetActive(true);
		topBarContainer.SetActive(true);

		// The training counter grows by the number of sacrificed cards, not by one per training.
		Singleton<AchievementsManager>.Instance.AddValue(AchievementsManager.CounterType.NbTraining, CardDataToSacrifice.Count);
		
		yield return null;
	}

	/// <summary>
	/// Restores the disabled canvas, closes the popup, marks it as just closed for this frame and
	/// allows a new training to start.
	/// </summary>
	public void HideConfirmationPopup() {
		if(disabledCanvas != null) disabledCanvas.enabled = true;
		ConfirmationPopup.SetActive(false);
		confirmationPopUpJustClosed = true;
		trainingInProgress = false;
	}
}
