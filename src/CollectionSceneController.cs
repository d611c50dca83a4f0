/*
 * Runs the card collection menu screen: a snapping card list, a compact catalog list, a zoomed
 * single-card detail view, deck slot swapping, selling, and the evolution and training flows that
 * use up other cards. Every visible change goes through SetMenuState, which records the previous
 * state, points CrtViewPopulator at the normal or catalog populator and builds or destroys the
 * detail placeholder. SortingOptionChanged fills the current populator from either the whole
 * collection or cardsToSacrificeList, depending on the state, so callers set the state before they
 * re-sort. Sell, evolve and train change the local PlayerData first, then chain remote removal and
 * collection refresh callbacks, and each failure callback pops the loading popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class CollectionSceneController : MenuScreen
{
    /// <summary>
    /// Clamped into the range 0 to CardCollection.Count - 1 each time the screen is displayed.
    /// </summary>
    private int currentlySelectedIndex = 0;
    public Transform CenterAnchor;
    public GameObject CardDetailPrefab;
    public GameObject CatalogBar;
    public Text CatalogLabel;
    public TeamViewCardInfoBox InfoBox;
    /// <summary>
    /// Rebuilt on each entry into COLLECTION_ZOOMED_VIEW and destroyed with DestroyImmediate on
    /// entry into the normal, evolution-normal, training-normal and training-zoomed-out states. The
    /// overlay code copies its scale and position so that result panels sit over the detail card.
    /// </summary>
    internal GameObject detailCardPlaceHolder;
    /// <summary>
    /// Assigned only in the Team tutorial branch of InternalAnimationToDisplay and null until then;
    /// SetMenuState reactivates it once the tutorial has moved past Team.
    /// </summary>
    private GameObject normalScrollViewBackground;
    private GameObject catalogScrollViewBackground;
    /// <summary>
    /// Makes InitIfNecessary run its body once, so the snap and drag handlers are not subscribed
    /// twice.
    /// </summary>
    private bool initialized = false;
    internal bool isDragging = false;
    /// <summary>
    /// Size given to the zoomed detail placeholder's RectTransform.
    /// </summary>
    private Vector2 detailSizeDelta = new Vector2(556f, 877f);
    public GameObject LevelUpFX;
    /// <summary>
    /// Set in OnEnable only when empty and cleared in OnDisable only by the owner, so a second
    /// enabled controller never replaces the first.
    /// </summary>
    private static CollectionSceneController _Instance = null;
    public static CollectionSceneController Instance
    {
        get { return _Instance; }
        private set { _Instance = value; }
    }

    public Text TitleLabel;
    public Text SPRLabel;
    public Text CLILabel;
    public Text WHELabel;
    public Text ADVLabel;
    /// <summary>
    /// The list that clicks, sorting and snapping act on. InitIfNecessary and SetMenuState set it
    /// only to ViewPopulatorNormal or ViewPopulatorCatalog, and SortingOptionChanged repopulates
    /// whichever one it currently points at.
    /// </summary>
    public CollectionViewPopulator CrtViewPopulator;
    public CollectionViewPopulator ViewPopulatorNormal;
    public CollectionViewPopulator ViewPopulatorCatalog;
    public DeckView DeckView;
    public EvolutionView EvolutionView;
    public TrainingView TrainingView;
    public Button EvolutionButton;
    public Button TrainingButton;
    public Text SellValueText;
    public Text EvolutionCost;
    public Text TrainingCost;
    public RectTransform cardChangeDarker;
    public GameObject CollectionButtonsContainer;
    public Button EvolveButton;
    public Button TrainButton;
    public Button SellButton;
    public TrainingResultOverlay TrainingResultOverLay;
    public Image CatalogViewIcon;
    public Sprite CatalogViewIconPlus;
    public Sprite CatalogViewIconMinus;
    /// <summary>
    /// The card the list has settled on or that was last clicked. It decides the button states and
    /// is the subject of change-card, sell, evolve and train.
    /// </summary>
    private CardData currentCard;
    private DetailCollectionCard detailCard;
    /// <summary>
    /// Candidate cards for the running evolution or training, from GetEvolutionCardList or
    /// GetTrainingCardList; SortingOptionChanged sorts it in the four evolution and training
    /// states.
    /// </summary>
    private List<CardData> cardsToSacrificeList;
    /// <summary>
    /// The evolved card while an evolution runs. While it is non-null, entering
    /// COLLECTION_ZOOMED_VIEW shows it instead of the earlier currentCard. Both evolution end paths
    /// set it back to null.
    /// </summary>
    private CardData newCard;
    /// <summary>
    /// Zoomed placeholder positions per screen ratio, applied before the placeholder is parented
    /// under CenterAnchor.
    /// </summary>
    private Vector2 detailPosition_3_4 = new Vector2(0f, 175f);
    private Vector2 detailPosition_9_16 = new Vector2(0f, 220f);
    private Vector2 detailPosition_Other = new Vector2(0f, 190f);
    /// <summary>
    /// Horizontal scale of the populator and vertical scale of its content panel for each screen
    /// ratio. The catalog populator is rescaled only for 3:4.
    /// </summary>
    private float scale_3_4 = 1f;
    private float scale_2_3 = 1.2f;
    private float scale_10_16 = 1.5f;
    private float scale_9_16 = 1.8f;
    private float scale_catalog_3_4 = 0.95f;
    /// <summary>
    /// Non-null while the level-up animation runs; BackButtonClicked does nothing during that time.
    /// </summary>
    private Coroutine levelUpCoroutine = null;
    /// <summary>
    /// Level-up particle instance. It is destroyed on any effective state change or two seconds
    /// after the level-up animation ends.
    /// </summary>
    private GameObject levelUpFxInst = null;

    public void OnEnable()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void OnDisable()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Resets the new-card counter, scales both populators for the screen ratio, hides the catalog
    /// and evolution UI, and fills the short stat column headers.
    /// </summary>
    public void Start()
    {
        // Opening the collection counts all new cards as seen.
        Singleton<GameDataManager>.Instance.newCardCount = 0;

        // Vector3 is a struct, so these are copies. Changes only take effect once they are written
        // back to localScale further down.
        Vector3 scale = ViewPopulatorNormal.transform.localScale;
        Vector3 scaleContentPanel = ViewPopulatorNormal.ContentPanel.transform.localScale;
        Vector3 scaleCatalog = ViewPopulatorCatalog.transform.localScale;
        Vector3 scaleContentPanelCatalog = ViewPopulatorCatalog.ContentPanel.transform.localScale;
        // The ratio checks run in order and the first match wins. On a ratio that matches none of
        // them, the normal populator keeps its authored scale, because the copies are written back
        // unchanged.
        if (UIUtil.IsScreenRatio_9_16())
        {
            scale.x = scale_9_16;
            scaleContentPanel.y = scale_9_16;
        }
        else if (UIUtil.IsScreenRatio_10_16())
        {
            scale.x = scale_10_16;
            scaleContentPanel.y = scale_10_16;
        }
        else if (UIUtil.IsScreenRatio_2_3())
        {
            scale.x = scale_2_3;
            scaleContentPanel.y = scale_2_3;
        }
        else if (UIUtil.IsScreenRatio_3_4())
        {
            scale.x = scale_3_4;
            scaleContentPanel.y = scale_3_4;

            scaleCatalog.x = scale_catalog_3_4;
            scaleContentPanelCatalog.y = scale_catalog_3_4;

            // The catalog copies are written back only inside the 3:4 branch; other ratios leave
            // the catalog's authored scale alone.
            ViewPopulatorCatalog.transform.localScale = scaleCatalog;
            ViewPopulatorCatalog.ContentPanel.transform.localScale = scaleContentPanelCatalog;
        }

        ViewPopulatorNormal.transform.localScale = scale;
        ViewPopulatorNormal.ContentPanel.transform.localScale = scaleContentPanel;

        // The catalog list stays hidden until a zoomed-out state turns it on.
        ViewPopulatorCatalog.gameObject.SetActive(false);
        EvolutionView.transform.parent.gameObject.SetActive(false);
        EvolveButton.gameObject.SetActive(false);

        // Takes the first three letters of each localized role name in upper case, so a "Climber"
        // text gives "CLI". A localized text shorter than three characters makes Substring throw
        // ArgumentOutOfRangeException.
        SPRLabel.text = Localization.Get("SPRINTER").Substring(0, 3).ToUpper();
        CLILabel.text = Localization.Get("CLIMBER").Substring(0, 3).ToUpper();
        WHELabel.text = Localization.Get("WHEELER").Substring(0, 3).ToUpper();
        ADVLabel.text = Localization.Get("ADVENTURER").Substring(0, 3).ToUpper();

        Singleton<AudioManager>.Instance.PlayMusic(AudioManager.MusicKey.Menu_Default, true);
    }


    /// <summary>
    /// Sets the title, waits one frame, initializes once, binds the deck, handles the Team tutorial
    /// case, then shows the normal view.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        if (TitleLabel != null)
        {
            // The title shows only when the data manager, player data and a non-empty player name
            // all exist; otherwise the label is hidden.
            if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null && !string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.PlayerData.playerName))
            {
                TitleLabel.gameObject.SetActive(true);
                TitleLabel.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), Singleton<GameDataManager>.Instance.PlayerData.playerName.ToUpper());
            }
            else
            {
                TitleLabel.gameObject.SetActive(false);
            }
        }

        // Initialization and deck binding run on the next frame, after the title has been set.
        yield return null;

        InitIfNecessary();

        // Rebound on every display, so deck changes made elsewhere show up here.
        DeckView.Deck = Singleton<GameDataManager>.Instance.PlayerData.Deck;

        currentlySelectedIndex = Mathf.Clamp(currentlySelectedIndex, 0, Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count - 1);

        // In the Team tutorial, the catalog is briefly enabled while its scroll background is
        // found and hidden, then disabled again. Both scroll backgrounds stay off until
        // SetMenuState runs after the tutorial has moved past Team.
        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
        {
            ViewPopulatorCatalog.gameObject.SetActive(true);
            catalogScrollViewBackground = ViewPopulatorCatalog.transform.FindChild("Background with image for scroll event").gameObject;
            catalogScrollViewBackground.SetActive(false);
            ViewPopulatorCatalog.gameObject.SetActive(false);
            normalScrollViewBackground = ViewPopulatorNormal.transform.FindChild("Background with image for scroll event").gameObject;
            normalScrollViewBackground.SetActive(false);


            // Snaps to the first listed card that is not in the deck. If every card is in the
            // deck, nothing snaps.
            for (int i = 0; i < CrtViewPopulator.dataList.Count; i++)
            {
                CardData card = CrtViewPopulator.GetDataObjectAtIndex<CardData>(i);
                if (card.indexInDeck == CardData.NOT_IN_DECK_INDEX)
                {
                    CrtViewPopulator.StartSnappingToIndex(i);
                    break;
                }
            }
        }

        // _menuStateType starts as COLLECTION_ZOOMED_OUT_VIEW, so the first display passes
        // SetMenuState's same-state check. On later displays it returns early when the state is
        // already normal.
        SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
        yield return null;
    }

    /// <summary>
    /// Sets up both populators, subscribes to the normal list's events and sorts both lists for the
    /// first time.
    /// </summary>
    protected void InitIfNecessary()
    {
        if (!initialized)
        {
            initialized = true;

            ViewPopulatorNormal.InitIfNecessary();
            ViewPopulatorCatalog.InitIfNecessary();

            // Only the normal populator feeds OnSnapDone and OnDragStart; settling on a card in
            // the catalog list does not update the info box.
            ViewPopulatorNormal.onSnapDone += this.OnSnapDone;
            ViewPopulatorNormal.onDragStart += this.OnDragStart;

            // Clears Selected on every owned card so no sacrifice highlight is left from an
            // earlier selection.
            for (int i = 0; i < Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count; i++)
            {
                Singleton<GameDataManager>.Instance.PlayerData.CardCollection[i].Selected = false;
            }

            // Each populator is sorted in turn by pointing CrtViewPopulator at it. On the first
            // run _menuStateType is still COLLECTION_ZOOMED_OUT_VIEW, so both receive the full
            // CardCollection. The normal populator goes last so that it stays current.
            CrtViewPopulator = ViewPopulatorCatalog;
            SortingOptionChanged(CrtSortingValue, IsSortingUp, true);
            CrtViewPopulator = ViewPopulatorNormal;
            SortingOptionChanged(CrtSortingValue, IsSortingUp, true);

            // The Team tutorial skips this because InternalAnimationToDisplay snaps to the first
            // card outside the deck instead.
            if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression != (int)PlayerData.TutorialState.Team)
            {
                CrtViewPopulator.StartSnappingToIndex(0);
            }

            ViewPopulatorCatalog.gameObject.SetActive(false);


            // Builds the catalog counter, for example 42 owned cards with a CardLimit of 100 give
            // "… : 42 / 100" after the localized word.
            int number = ViewPopulatorNormal.dataList.Count;
            int limit = Singleton<GameDataManager>.Instance.EconomyData.CardLimit;
            CatalogLabel.text = string.Format(Localization.Get("CATALOGUE") + " : {0} / {1}", number, limit);
        }
    }

    /// <summary>
    /// Nothing animates when the screen is left; the coroutine only yields one frame.
    /// </summary>
    protected override IEnumerator InternalAnimationFromDisplay()
    {

        yield return null;
    }

    public CardData CurrentCard
    {
        get { return currentCard; }
    }

    /// <summary>
    /// Called by the normal populator when a snap ends. currentCard follows the snapped index, but
    /// the info box and buttons update only once the list is neither dragging nor snapping.
    /// </summary>
    protected void OnSnapDone(int index)
    {
        currentCard = CrtViewPopulator.GetDataObjectAtIndex<CardData>(index);

        // Updating the card info box
        if (CrtViewPopulator.IsDragging() == false && CrtViewPopulator.IsSnapping() == false && currentCard != null)
        {
            InfoBox.SetCard(currentCard);
            InfoBox.gameObject.SetActive(true);

            // Selling is enabled only for a card with a negative deck index. The sell value is
            // XpToCoin times the card's granted XP, so a rate of 2 and 150 XP show 300.
            EvolutionButton.interactable = currentCard.CanBeEvolved();
            TrainingButton.interactable = currentCard.CanBeTrained();
            SellButton.interactable = (currentCard.indexInDeck < 0);
            SellValueText.text = (Singleton<GameDataManager>.Instance.EconomyData.XpToCoin * currentCard.GetXPGranted()).ToString();
        }
    }

    /// <summary>
    /// Hides the info box while the list is dragged; OnSnapDone shows it again once the list
    /// settles.
    /// </summary>
    private void OnDragStart()
    {
        InfoBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles a tap on a list card. The first switch covers a tap on currentCard and the second a
    /// tap on any other card; each case acts according to the current menu state.
    /// </summary>
    public void CollectionCardClicked(CollectionCard card)
    {
        //if CLICKED ON CURRENT DETAILED CARD (but not on a button)
        if (card.CardData == currentCard)
        {
            // A tap on the current card toggles between the normal and zoomed views. In
            // change-card mode it is ignored, because that mode waits for a deck slot tap.
            switch (menuStateType)
            {
                case MenuStateType.COLLECTION_NORMAL_VIEW:
                    SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
                    break;

                case MenuStateType.COLLECTION_CHANGE_CARD_VIEW:
                    break;

                case MenuStateType.COLLECTION_ZOOMED_VIEW:
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                    break;

                case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                    // Called after the switch to normal, so it acts on the normal populator that
                    // SetMenuState has just made current.
                    CrtViewPopulator.ShowTargetDataObject(card.CardData, false);
                    break;

                case MenuStateType.EVOLUTION_NORMAL_VIEW:

                    // An evolution uses one sacrifice, so a tap toggles this card's highlight.
                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    // Any different earlier sacrifice loses its Selected flag, and the list is
                    // refreshed so its highlight disappears.
                    if (EvolutionView.CardDataToSacrifice != null && EvolutionView.CardDataToSacrifice != card.CardData)
                    {
                        EvolutionView.CardDataToSacrifice.Selected = false;
                        CrtViewPopulator.Refresh();
                    }

                    // EvolutionView decides whether the card is accepted; the Evolve button
                    // follows that answer. The selection effect plays only in the normal evolution
                    // view and only when PerformanceManager allows particles.
                    if (EvolutionView.SetCardToSacrifice(card.CardData) == true)
                    {
                        EvolveButton.interactable = true;
                        if(Singleton<PerformanceManager>.Instance.CanPlayParticleFX())
                            StartCoroutine(EvolutionView.EvoAnim.PlayCardSelectedFx());
                    }
                    else
                    {
                        EvolveButton.interactable = false;
                    }

                    break;

                case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:

                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    if (EvolutionView.CardDataToSacrifice != null && EvolutionView.CardDataToSacrifice != card.CardData)
                    {
                        EvolutionView.CardDataToSacrifice.Selected = false;
                        CrtViewPopulator.Refresh();
                    }

                    if (EvolutionView.SetCardToSacrifice(card.CardData) == true)
                    {
                        EvolveButton.interactable = true;
                    }
                    else
                    {
                        EvolveButton.interactable = false;
                    }

                    break;

                // Training takes several sacrifices, so other selected cards are left alone and
                // TrainingView works out whether the set can be trained.
                case MenuStateType.TRAINING_NORMAL_VIEW:

                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    if (TrainingView.SetCardToSacrifice(card.CardData) == true)
                    {
                        TrainButton.interactable = true;
                    }
                    else
                    {
                        TrainButton.interactable = false;
                    }

                    break;

                case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                    // In the Team tutorial, only the first pick is allowed. With an empty
                    // sacrifice list the tutorial advances and the pick goes through; once a card
                    // is chosen, break ignores further taps.
                    if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
                    {
                        if (TrainingView.CardDataToSacrifice.Count == 0)
                        {
                            HelpManager.Instance.TutoClicked();
                        }
                        else
                        {
                            break;
                        }
                    }
                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    if (TrainingView.SetCardToSacrifice(card.CardData) == true)
                    {
                        TrainButton.interactable = true;
                    }
                    else
                    {
                        TrainButton.interactable = false;
                    }

                    break;
            }
        }
        //else if CLICKED ON ANOTHER CARD
        else
        {
            switch (menuStateType)
            {
                // currentCard is set at once, and OnSnapDone sets it again when the snap lands.
                case MenuStateType.COLLECTION_NORMAL_VIEW:
                    currentCard = card.CardData;
                    CrtViewPopulator.StartSnappingToDataObject(card.CardData);
                    break;

                // In change-card and zoomed views, a tap on a card other than the current one does
                // nothing. EVOLUTION_NORMAL_VIEW has no case in this switch either.
                case MenuStateType.COLLECTION_CHANGE_CARD_VIEW:
                    break;

                case MenuStateType.COLLECTION_ZOOMED_VIEW:
                    break;

                case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                    // currentCard is set before the state change so that SetMenuState's normal
                    // branch snaps the list to the tapped card.
                    currentCard = card.CardData;
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                    CrtViewPopulator.ShowTargetDataObject(card.CardData, true);
                    break;

                case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:

                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    // Same single-sacrifice rule as for the current card: an earlier different
                    // choice is cleared before the new one is offered to EvolutionView.
                    if (EvolutionView.CardDataToSacrifice != null && EvolutionView.CardDataToSacrifice != card.CardData)
                    {
                        EvolutionView.CardDataToSacrifice.Selected = false;
                        CrtViewPopulator.Refresh();
                    }

                    if (EvolutionView.SetCardToSacrifice(card.CardData) == true)
                    {
                        EvolveButton.interactable = true;
                    }
                    else
                    {
                        EvolveButton.interactable = false;
                    }

                    break;

                case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                    // Same Team tutorial rule as above: only the first sacrifice can be picked.
                    if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
                    {
                        if (TrainingView.CardDataToSacrifice.Count == 0)
                        {
                            HelpManager.Instance.TutoClicked();
                        }
                        else
                        {
                            break;
                        }
                    }
                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    if (TrainingView.SetCardToSacrifice(card.CardData) == true)
                    {
                        TrainButton.interactable = true;
                    }
                    else
                    {
                        TrainButton.interactable = false;
                    }

                    break;

                case MenuStateType.TRAINING_NORMAL_VIEW:

                    card.CardData.Selected = !card.CardData.Selected;
                    card.SetSelected(card.CardData.Selected);

                    if (TrainingView.SetCardToSacrifice(card.CardData) == true)
                    {
                        TrainButton.interactable = true;
                    }
                    else
                    {
                        TrainButton.interactable = false;
                    }
                    break;

            }
        }
    }

    /// <summary>
    /// Does nothing during the Team tutorial. In evolution and training states it opens the card
    /// detail popup. In the collection list states it zooms on the pressed card without making it
    /// current.
    /// </summary>
    public void CollectionCardLongPressed(CardData cardData)
    {
        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
        {
            return;
        }
        switch (menuStateType)
        {
            case MenuStateType.EVOLUTION_NORMAL_VIEW:
            case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:
            case MenuStateType.TRAINING_NORMAL_VIEW:
            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.CardDetail);
                // The cast relies on the popup pushed just before being on top of the stack.
                MenuPopup_CardDetail currentPopup = (MenuPopup_CardDetail)MenusPopupsManager.Instance.CurrentMenuPopup();
                currentPopup.SetPopupCardDetailed(cardData);
                break;

            case MenuStateType.COLLECTION_NORMAL_VIEW:
            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                // currentCard is swapped only while SetMenuState builds the zoomed card, then
                // restored. The detail view and the buttons computed in the zoomed branch show the
                // pressed card, while sell, evolve and train still act on the earlier currentCard.
                CardData tempCurrentCard = currentCard;
                currentCard = cardData;
                SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
                currentCard = tempCurrentCard;
                break;


        }
    }

    /// <summary>
    /// Handles a tap on a deck slot according to the menu state.
    /// </summary>
    public void DeckCardClicked(CardData cardData, int indexInDeck)
    {
        switch (menuStateType)
        {
            case MenuStateType.COLLECTION_NORMAL_VIEW:
                // Snaps the list to the tapped deck card unless it is already current.
                if (cardData != currentCard)
                {
                    CrtViewPopulator.StartSnappingToDataObject(cardData);
                }
                break;

            case MenuStateType.COLLECTION_CHANGE_CARD_VIEW:
                // In change-card mode, currentCard is written into the tapped slot locally, then
                // the collection is pushed remotely. Success rebinds the deck view and refreshes
                // the in-deck icons. Failure returns to normal without undoing the local slot
                // change.
                if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
                {
                    HelpManager.Instance.TutoClicked();
                }
                Singleton<GameDataManager>.Instance.SetCardAtIndexInDeck(currentCard, indexInDeck);
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate ()
                {
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    this.DeckView.Deck = Singleton<GameDataManager>.Instance.PlayerData.Deck;
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                    CrtViewPopulator.UpdateSelectedIconDisplay();
                }, delegate ()
                {
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                });
                break;

            case MenuStateType.COLLECTION_ZOOMED_VIEW:
                break;

            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                // The re-sort moves the list to index 0, then ShowTargetDataObject moves it to the
                // tapped deck card.
                currentCard = cardData;
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(CrtSortingValue, IsSortingUp, true);
                CrtViewPopulator.ShowTargetDataObject(cardData, false);

                break;

            // In training states, a deck tap acts like the back button.
            case MenuStateType.TRAINING_NORMAL_VIEW:
            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                BackButtonClicked();
                break;
        }
    }

    /// <summary>
    /// Enters change-card mode, in which the next deck slot tap places currentCard there.
    /// </summary>
    public void ChangeCardButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
        {
            HelpManager.Instance.TutoClicked();
        }
        // Leaving the zoomed view first matters: the change-card state only turns on the darker
        // overlay and keeps whatever the previous state set up, so the list and deck must already
        // be visible.
        if (IsInZoomedView())
        {
            SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
        }

        SetMenuState(MenuStateType.COLLECTION_CHANGE_CARD_VIEW);

    }

    public void CancelChangeCardButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
    }

    /// <summary>
    /// Sells currentCard for coins after confirmation. A card that is in the deck only gets its
    /// Sell button disabled.
    /// </summary>
    public void SellCardButtonClicked()
    {
        if (currentCard.indexInDeck > CardData.NOT_IN_DECK_INDEX)
        {
            SellButton.interactable = false;
        }
        else
        {
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification currentPopup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();

            // The cancel argument is null and the confirm button text is the localized "CONFIRM".
            string cancelConfirmationLabel = Localization.Get("CONFIRM");
            currentPopup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning,
                Localization.Get("SELL_CONFIRMATION"),
                string.Format(Localization.Get("SELL_CONFIRMATION_DESCRIPTION"), currentCard.GetXPGranted() * Singleton<GameDataManager>.Instance.EconomyData.XpToCoin),
                delegate ()
                {
                    // The delegate reads the currentCard field when confirm is pressed, not when
                    // the popup is built. The order is: add gold, remove locally, remove remotely,
                    // refresh the collection. Each step's failure pops the loading popup; later
                    // steps do not run.
                    List<CardData> cardToRemove = new List<CardData>();
                    cardToRemove.Add(currentCard);
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                    // Gold equals XpToCoin times granted XP cast to uint, for example 3 × 40 =
                    // 120.
                    Singleton<BelviniaManager>.Instance.AddGoldToInventory( (uint)(Singleton<GameDataManager>.Instance.EconomyData.XpToCoin * currentCard.GetXPGranted()), delegate ()
                    {
                        Singleton<GameDataManager>.Instance.PlayerData.RemoveCardFromCollection(currentCard);
                        Singleton<BelviniaManager>.Instance.RemoveCards(cardToRemove, delegate
                        {
                            Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate ()
                            {
                                // Both branches re-sort the list and snap to index 0. From the
                                // zoomed view, the state first returns to normal so the sort reads
                                // the full collection.
                                if (menuStateType == MenuStateType.COLLECTION_ZOOMED_VIEW)
                                {
                                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                                    SortingOptionChanged(CrtSortingValue, IsSortingUp, true);
                                    CrtViewPopulator.StartSnappingToIndex(0);
                                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                                }
                                else
                                {
                                    SortingOptionChanged(CrtSortingValue, IsSortingUp, true);
                                    CrtViewPopulator.StartSnappingToIndex(0);
                                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                                }
                            }, delegate ()
                            {
                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            });
                        }, delegate
                        {
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        });
                    }, delegate
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    });
                }, null, MenuPopup_Notification.ImageToDisplayType.None, true, cancelConfirmationLabel);
        }
    }

    /// <summary>
    /// Starts the evolution picker for currentCard. The state is switched before sorting because
    /// SortingOptionChanged takes cardsToSacrificeList only in evolution and training states.
    /// </summary>
    public void EvolutionButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        TitleLabel.text = Localization.Get("EVOLUTION_TITLE_TEXT");
        cardsToSacrificeList = currentCard.GetEvolutionCardList();
        EvolutionView.SetCardToEvolve(currentCard);
        EvolveButton.interactable = false;
        SetMenuState(MenuStateType.EVOLUTION_NORMAL_VIEW);
        // The current sort is saved so the end and failure paths of an evolution can restore it.
        previousSortingValue = crtSortingValue;
        previousSortingUp = isSortingUp;
        // Candidates are sorted by rarity descending and the list is shown from its first card.
        SortingOptionChanged(SortingValue.Rarity, false, true);
        CrtViewPopulator.ShowTargetIndex(0, true);

    }

    /// <summary>
    /// Spends the evolution cost. Success starts the evolution sequence; failure does nothing
    /// further.
    /// </summary>
    public void EvolveButtonClicked()
    {
        currentCard = EvolutionView.CardDataToEvolve;
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        Singleton<GameDataManager>.Instance.PlayerData.SpendCoins(EvolutionView.CostToEvolve, DoStartEvolutionSequence, delegate
        {
            return;
        });
    }

    private void DoStartEvolutionSequence()
    {
        // Input stays off until one of the evolution paths calls EnableInputAfterEvolution.
        DisableInputForEvolution();
        StartCoroutine(DoStartEvolution_Coroutine());
    }

    private void DoEndEvolutionSequence()
    {
        StartCoroutine(DoEndEvolution_Coroutine());
    }

    /// <summary>
    /// Builds the evolved card, swaps it into the local collection and deck, plays the start
    /// animation, then removes the sacrifice remotely and refreshes the collection. Success leads
    /// to DoEndEvolutionSequence.
    /// </summary>
    private IEnumerator DoStartEvolution_Coroutine()
    {
        newCard = CardData.GetEvolvedCard(EvolutionView.CardDataToEvolve, EvolutionView.CardDataToSacrifice);
        // The remote removal list holds the sacrificed card's serial number as a string.
        string[] cardToSacrificeId = { EvolutionView.CardDataToSacrifice.StaticData.serialNumber.ToString() };
        // A null result logs an error, cleans up the animation assets, turns input back on and
        // stops. Without that, input would stay disabled from DoStartEvolutionSequence.
        if (newCard != null)
        {
            // Both source cards leave the collection and the evolved card joins it before any
            // remote call.
            Singleton<GameDataManager>.Instance.PlayerData.RemoveCardFromCollection(EvolutionView.CardDataToEvolve);
            Singleton<GameDataManager>.Instance.PlayerData.RemoveCardFromCollection(EvolutionView.CardDataToSacrifice);
            Singleton<GameDataManager>.Instance.PlayerData.AddCardToCollection(newCard);

            // An evolved card that carries a deck index takes that slot in both the deck data and
            // the deck view.
            if (newCard.indexInDeck > CardData.NOT_IN_DECK_INDEX)
            {
                Singleton<GameDataManager>.Instance.SetCardAtIndexInDeck(newCard, newCard.indexInDeck);
                DeckView.DeckCardList[newCard.indexInDeck].CardData = newCard;
            }

            //play start evo animation
            Coroutine evoStartAnimCoroutine = StartCoroutine(EvolutionView.EvoAnim.StartEvoAnim_Coroutine());
            // Yielding the Coroutine waits until the start animation has finished before the
            // remote calls begin.
            yield return evoStartAnimCoroutine;
        }
        else
        {
            Debug.LogError("Card evolution error");
            EvolutionView.EvoAnim.CleanupAssets();
            EnableInputAfterEvolution();
            yield break;
        }

        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
        Singleton<BelviniaManager>.Instance.RemoveCards(cardToSacrificeId, delegate
        {
            // When the refresh fails, the screen is restored to normal with the saved sort and
            // input is turned back on without showing the result.
            Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(DoEndEvolutionSequence, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(previousSortingValue, previousSortingUp, true);
                EvolutionView.EvoAnim.CleanupAssets();
                EnableInputAfterEvolution();
            });
        }, delegate
        {
            // When the remote removal fails, normal view and the saved sort are restored. Offline,
            // the evolved card is still shown zoomed with a result overlay. newCard is cleared at
            // the end.
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
            SortingOptionChanged(previousSortingValue, previousSortingUp, true);
            EnableInputAfterEvolution();


            if (Singleton<GameDataManager>.Instance.IsOffline)
            {
                CrtViewPopulator.ShowTargetDataObject(newCard, false);
                SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
                // Each overlay figure is the evolved card's level-zero stat minus the source
                // card's, so 62 against 50 sprint shows 12.
                TrainingResultOverLay.SetTrainingResultOverlay(newCard.GetStatAtLevelZero(CardData.StatType.SPRINTER) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.SPRINTER),
                                                                newCard.GetStatAtLevelZero(CardData.StatType.CLIMBER) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.CLIMBER),
                                                                newCard.GetStatAtLevelZero(CardData.StatType.ROULEUR) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.ROULEUR),
                                                                newCard.GetStatAtLevelZero(CardData.StatType.BAROUDEUR) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.BAROUDEUR)
                                                                );

                // The overlay copies the placeholder's scale and position, and becoming the last
                // sibling draws it above the other UI children.
                TrainingResultOverLay.transform.localScale = detailCardPlaceHolder.transform.localScale;
                TrainingResultOverLay.transform.localPosition = detailCardPlaceHolder.transform.localPosition;
                TrainingResultOverLay.transform.SetAsLastSibling();
                TrainingResultOverLay.gameObject.SetActive(true);

            }
            newCard = null;
        });

        //play post evo animation
        StartCoroutine(EvolutionView.EvoAnim.PostEvoAnim_Coroutine());
    }

    /// <summary>
    /// Finishes a successful evolution: returns to the list with the saved sort, zooms on the
    /// evolved card, plays the end animation, shows the stat gains, then plays the rarity and star
    /// effects.
    /// </summary>
    private IEnumerator DoEndEvolution_Coroutine()
    {
        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
        // Normal is entered before re-sorting so the sort reads the full collection rather than
        // the evolution candidates.
        SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
        SortingOptionChanged(previousSortingValue, previousSortingUp, true);

        CrtViewPopulator.ShowTargetDataObject(newCard, false);
        // newCard is still set, so the zoomed branch makes it currentCard and builds the detail
        // card from it.
        SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
        // The detail card and buttons stay hidden during the end animation and come back once it
        // has finished.
        detailCardPlaceHolder.SetActive(false);
        CollectionButtonsContainer.SetActive(false);
        Coroutine evoEndAnimCoroutine = StartCoroutine(EvolutionView.EvoAnim.EndEvoAnim_Coroutine());
        yield return evoEndAnimCoroutine;
        detailCardPlaceHolder.SetActive(true);
        CollectionButtonsContainer.SetActive(true);
        // Shows level-zero stat differences between the evolved card and its source, as the
        // offline path does.
        TrainingResultOverLay.SetTrainingResultOverlay(newCard.GetStatAtLevelZero(CardData.StatType.SPRINTER) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.SPRINTER),
            newCard.GetStatAtLevelZero(CardData.StatType.CLIMBER) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.CLIMBER),
            newCard.GetStatAtLevelZero(CardData.StatType.ROULEUR) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.ROULEUR),
            newCard.GetStatAtLevelZero(CardData.StatType.BAROUDEUR) - EvolutionView.CardDataToEvolve.GetStatAtLevelZero(CardData.StatType.BAROUDEUR)
            );
        TrainingResultOverLay.transform.localScale = detailCardPlaceHolder.transform.localScale;
        TrainingResultOverLay.transform.localPosition = detailCardPlaceHolder.transform.localPosition;
        TrainingResultOverLay.transform.SetAsLastSibling();
        TrainingResultOverLay.gameObject.SetActive(true);
        //new card is shown, we display the post evolution animation

        StartCoroutine(EvolutionView.EvoAnim.CardEvolved_Coroutine(detailCardPlaceHolder.transform, newCard.CardRarity));
        //card animations

        DetailCollectionCard detailedCard = detailCardPlaceHolder.GetComponentInChildren<DetailCollectionCard>();
        // The star animation is awaited before newCard is cleared and input is turned back on.
        Coroutine cardStarAnimCoroutine = StartCoroutine(detailedCard.PlayEvoStarAnim_Coroutine());
        yield return cardStarAnimCoroutine;


        newCard = null;

        EnableInputAfterEvolution();

    }

    /// <summary>
    /// Hides the top bar and turns off raycasts and interactivity on the screen's canvas group, so
    /// no control under it reacts during the sequence.
    /// </summary>
    private void DisableInputForEvolution()
    {
        MenuTopBar.HideTopBar(true);

        MenusScreensManager.Instance.ScreenCanvasGroup.blocksRaycasts = false;
        MenusScreensManager.Instance.ScreenCanvasGroup.interactable = false;
    }

    private void EnableInputAfterEvolution()
    {
        MenuTopBar.ShowTopBar(true);

        MenusScreensManager.Instance.ScreenCanvasGroup.blocksRaycasts = true;
        MenusScreensManager.Instance.ScreenCanvasGroup.interactable = true;
    }

    /// <summary>
    /// Starts training for currentCard. It goes straight to the catalog-style training state and
    /// sorts candidates by rarity ascending, while evolution uses descending.
    /// </summary>
    public void TrainingButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Team)
        {
            // In the Team tutorial, the catalog is enabled just long enough to hide its scroll
            // background, then the tutorial advances.
            ViewPopulatorCatalog.gameObject.SetActive(true);
            ViewPopulatorCatalog.transform.FindChild("Background with image for scroll event").gameObject.SetActive(false);
            ViewPopulatorCatalog.gameObject.SetActive(false);
            HelpManager.Instance.TutoClicked();
        }
        TitleLabel.text = Localization.Get("TRAINING_TITLE_TEXT");
        cardsToSacrificeList = currentCard.GetTrainingCardList();
        TrainingView.SetCardToEvolve(currentCard);
        TrainButton.interactable = false;
        SetMenuState(MenuStateType.TRAINING_ZOOMED_OUT_VIEW);
        // The sort is saved so that back, success and failure can restore it.
        previousSortingValue = crtSortingValue;
        previousSortingUp = isSortingUp;
        SortingOptionChanged(SortingValue.Rarity, true, true);
        CrtViewPopulator.ShowTargetIndex(0, true);
    }

    /// <summary>
    /// Applies training: sums the sacrifices' XP, removes them locally, adds the XP to the target,
    /// then removes them remotely and refreshes. Success plays the level-up animation.
    /// </summary>
    public void TrainButtonClicked()
    {
        // For example, sacrifices worth 100 and 250 XP give an xpGain of 350.
        int xpGain = 0;
        for (int i = 0; i < TrainingView.CardDataToSacrifice.Count; i++)
        {
            xpGain += CardData.GetXPGranted(TrainingView.CardDataToSacrifice[i]);
            Singleton<GameDataManager>.Instance.PlayerData.RemoveCardFromCollection(TrainingView.CardDataToSacrifice[i]);
        }

        // Stats, level and XP are read before AddExperience so the offline overlay and the
        // animation can measure the gains.
        int oldSprint = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.SPRINTER);
        int oldClimb = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.CLIMBER);
        int oldRide = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.ROULEUR);
        int oldStunt = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.BAROUDEUR);
        int oldLvl = TrainingView.CardDataToEvolve.trainingLevel;
        int oldXP = TrainingView.CardDataToEvolve.experience;
        // The overlay receives the target card before its experience is raised.
        TrainingResultOverLay.SetAnimCardData(TrainingView.CardDataToEvolve);

        TrainingResultOverLay.SetXpGain(xpGain);

        TrainingView.CardDataToEvolve.AddExperience(xpGain);

        // A target in the deck also updates its deck view slot.
        if (TrainingView.CardDataToEvolve.indexInDeck > CardData.NOT_IN_DECK_INDEX)
        {
            DeckView.DeckCardList[TrainingView.CardDataToEvolve.indexInDeck].CardData = TrainingView.CardDataToEvolve;
        }

        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
        Singleton<BelviniaManager>.Instance.RemoveCards(TrainingView.CardDataToSacrifice, delegate
        {
            Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate ()
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(previousSortingValue, previousSortingUp, true);

                // currentCard is set to the trained card before the zoomed state, so the detail
                // card is built from it.
                CrtViewPopulator.ShowTargetDataObject(TrainingView.CardDataToEvolve, false);
                currentCard = TrainingView.CardDataToEvolve;
                SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
                // The detail card is given a new CardData built from the trained card with the old
                // level and XP put back. PlayLevelUpAnimation_Coroutine then steps it up level by
                // level.
                CardData tmpCurrentCard = new CardData(currentCard);
                tmpCurrentCard.trainingLevel = oldLvl;
                tmpCurrentCard.experience = oldXP;
                detailCard.CardData = tmpCurrentCard;
                levelUpCoroutine = StartCoroutine(PlayLevelUpAnimation_Coroutine(oldXP, oldLvl));
                CardRarity rarity = TrainingView.CardDataToEvolve.CardRarity;

                // Reaching the rarity's maximum training level adds one to that rarity's counter
                // and checks its achievement; each of the seven rarities has its own counter and
                // id.
                if (TrainingView.CardDataToEvolve.trainingLevel >= CardData.GetMaxTrainingLevelForRarity(rarity))
                {
                    switch (rarity)
                    {
                        case CardRarity.Common:
                            Singleton<AchievementsManager>.Instance.AddValue("CardCommonMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_1");
                            break;

                        case CardRarity.Uncommon:
                            Singleton<AchievementsManager>.Instance.AddValue("CardUncommonMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_2");
                            break;

                        case CardRarity.Rare:
                            Singleton<AchievementsManager>.Instance.AddValue("CardRareMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_3");
                            break;

                        case CardRarity.Super_Rare:
                            Singleton<AchievementsManager>.Instance.AddValue("CardSuperRareMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_4");
                            break;

                        case CardRarity.Ultra_Rare:
                            Singleton<AchievementsManager>.Instance.AddValue("CardUltraRareMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_5");
                            break;

                        case CardRarity.Epic:
                            Singleton<AchievementsManager>.Instance.AddValue("CardEpicMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_6");
                            break;

                        case CardRarity.Legendary:
                            Singleton<AchievementsManager>.Instance.AddValue("CardLegendaryMax", 1);
                            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_CARD_LEVEL_7");
                            break;
                    }
                }
            }, delegate ()
            {
                // A failed refresh returns to the list with the saved sort and plays no animation.
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(previousSortingValue, previousSortingUp, true);

            });
        }, delegate
        {
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
            SortingOptionChanged(previousSortingValue, previousSortingUp, true);

            // Offline, the trained card is shown zoomed with the true stat gains and levels
            // gained, so going from level 3 to 5 shows 2.
            if (Singleton<GameDataManager>.Instance.IsOffline)
            {
                CrtViewPopulator.ShowTargetDataObject(TrainingView.CardDataToEvolve, false);
                SetMenuState(MenuStateType.COLLECTION_ZOOMED_VIEW);
                TrainingResultOverLay.SetTrainingResultOverlay(TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.SPRINTER) - oldSprint,
                    TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.CLIMBER) - oldClimb,
                    TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.ROULEUR) - oldRide,
                    TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.BAROUDEUR) - oldStunt,
                    TrainingView.CardDataToEvolve.trainingLevel - oldLvl);

                TrainingResultOverLay.transform.localScale = detailCardPlaceHolder.transform.localScale;
                TrainingResultOverLay.transform.localPosition = detailCardPlaceHolder.transform.localPosition;
                TrainingResultOverLay.transform.SetAsLastSibling();
                TrainingResultOverLay.gameObject.SetActive(true);

            }
        });

    }

    /// <summary>
    /// Animates the XP gauge across every level gained, then shows the total gains. nbLevels + 1
    /// passes run. With old level 2 and 30 XP and a final level of 4 with 20 XP, pass 0 fills level
    /// 2 from 30/need to full, pass 1 fills level 3 from empty to full, and pass 2 fills level 4
    /// from empty to 20/need.
    /// </summary>
    private IEnumerator PlayLevelUpAnimation_Coroutine(int oldXP, int oldLvl)
    {
        //disable input
        DisableInputForEvolution();

        // These starting values come from the detail card's data, which holds the pre-training
        // level and XP.
        int initSprint = detailCard.CardData.GetTrueStat(CardData.StatType.SPRINTER);
        int initClimb = detailCard.CardData.GetTrueStat(CardData.StatType.CLIMBER);
        int initRide = detailCard.CardData.GetTrueStat(CardData.StatType.ROULEUR);
        int initStunt = detailCard.CardData.GetTrueStat(CardData.StatType.BAROUDEUR);
        int initLvl = detailCard.CardData.trainingLevel;
        // currentCard holds the trained values, so the difference is the number of levels gained.
        // Zero levels still runs one pass, from oldXP/need to experience/need.
        int nbLevels = currentCard.trainingLevel - oldLvl;

        DetailViewCardInfoBox infoBox = detailCardPlaceHolder.GetComponentInChildren<DetailCollectionCard>().InfoBox;
        
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < nbLevels + 1; i++)
        {
            float elapsedTime = 0f;
            float fillDuration = 0.75f;
            // Works out to oldLvl + i, the level this pass fills.
            int currentLevel = currentCard.trainingLevel - nbLevels + i;
            int xpForLevel = CardData.GetXPNeededForNextLevel(currentLevel);
            float newFillValue = 1f;
            float oldFillValue = 0f;

            if (i == 0)
            {
                oldFillValue = (float)oldXP / (float)xpForLevel;
            }

            bool isLastLevel = (i == nbLevels);

            // The last pass fills toward the real remaining XP over one second with a circular
            // ease; earlier passes fill to full in 0.75 s with a sinusoidal ease.
            if (isLastLevel)
            {
                fillDuration = 1f;
                newFillValue = (float)currentCard.experience / (float)xpForLevel;

                // After at least one level-up, the last level's gauge starts empty rather than at
                // oldXP.
                if (nbLevels > 0)
                {
                    oldFillValue = 0f;
                }
            }

            infoBox.SetXpGaugeValue(oldFillValue, true);
            yield return new WaitForSeconds(0.1f);

            // When the target fill is zero, such as landing on a level with 0 XP, there is no
            // tween, only a 0.25 s pause.
            if (newFillValue > 0f)
            {
                while (elapsedTime < fillDuration)
                {
                    // Clamping to fillDuration makes the last frame reach a ratio of exactly 1, so
                    // the gauge ends on newFillValue.
                    elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, fillDuration);
                    float ratio = elapsedTime / fillDuration;

                    float newLerpValue = 0f;
                    if (isLastLevel)
                    {
                        newLerpValue = Easing.Circular.easeOut(ratio);
                    }
                    else
                    {
                        newLerpValue = Easing.Sinusoidal.easeOut(ratio);
                    }

                    float fillValue = Mathf.Lerp(oldFillValue, newFillValue, newLerpValue);
                    infoBox.SetXpGaugeValue(fillValue, true);

                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(0.25f);
            }


            if (nbLevels > 0)
            {
                if (!isLastLevel)
                {
                    //play anim here
                    int prevSprint = detailCard.CardData.GetTrueStat(CardData.StatType.SPRINTER);
                    int prevClimb = detailCard.CardData.GetTrueStat(CardData.StatType.CLIMBER);
                    int prevRide = detailCard.CardData.GetTrueStat(CardData.StatType.ROULEUR);
                    int prevStunt = detailCard.CardData.GetTrueStat(CardData.StatType.BAROUDEUR);

                    // Adds exactly the XP still missing for this level, for example 100 - 30 = 70.
                    // The stat gains are measured from before and after that call.
                    detailCard.CardData.AddExperience(xpForLevel - detailCard.CardData.experience);
                    int sprintGain = detailCard.CardData.GetTrueStat(CardData.StatType.SPRINTER) - prevSprint;
                    int climbGain = detailCard.CardData.GetTrueStat(CardData.StatType.CLIMBER) - prevClimb;
                    int rideGain = detailCard.CardData.GetTrueStat(CardData.StatType.ROULEUR) - prevRide;
                    int stuntGain = detailCard.CardData.GetTrueStat(CardData.StatType.BAROUDEUR) - prevStunt;

                    // Each intermediate step shows its own gains with a level gain of 1, then
                    // waits for the overlay's level-up animation before hiding it.
                    DisplayTrainingOverlay(sprintGain, climbGain, rideGain, stuntGain, 1);

                    detailCard.UpdateStatsValue();
                    infoBox.UpdateLevelLabel();


                    yield return StartCoroutine(TrainingResultOverLay.PlayLevelUpAnim_Coroutine());
                    TrainingResultOverLay.gameObject.SetActive(false);
                }
            }
        }


        // Total gains compare the trained card with the copy's pre-training values, so a card
        // going from level 2 to 4 shows a level gain of 2.
        int finalSprintGain = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.SPRINTER) - initSprint;
        int finalClimbGain = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.CLIMBER) - initClimb;
        int finalRideGain = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.ROULEUR) - initRide;
        int finalStuntGain = TrainingView.CardDataToEvolve.GetTrueStat(CardData.StatType.BAROUDEUR) - initStunt;
        int finalLevelGain = TrainingView.CardDataToEvolve.trainingLevel - initLvl;

        DisplayTrainingOverlay(finalSprintGain, finalClimbGain, finalRideGain, finalStuntGain, finalLevelGain);

        // The level-up particles spawn only when a level was gained and PerformanceManager allows
        // particles.
        if (nbLevels > 0)
        {
            if (Singleton<PerformanceManager>.Instance.CanPlayParticleFX())
                levelUpFxInst = Instantiate(LevelUpFX) as GameObject;
        }
        // The detail card goes back to the real trained card after the animation.
        detailCard.CardData = currentCard;

        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2 && HelpManager.Instance.IsInPause)
        {
            HelpManager.Instance.ResumeHelp();
        }
        // Input comes back before the two-second effect wait, but levelUpCoroutine stays set until
        // the end, so back stays blocked until the effect is destroyed.
        EnableInputAfterEvolution();

        if (levelUpFxInst != null)
        {
            yield return new WaitForSeconds(2f);
            Destroy(levelUpFxInst);
        }

        levelUpCoroutine = null;
    }

    /// <summary>
    /// Lays the result overlay over the detail placeholder with the given gains. It does nothing
    /// when either object is missing.
    /// </summary>
    private void DisplayTrainingOverlay(int sprintGain, int climbGain, int rideGain, int stuntGain, int levelGain)
    {
        if (TrainingResultOverLay == null || detailCardPlaceHolder == null)
        {
            return;
        }

        TrainingResultOverLay.SetTrainingResultOverlay(sprintGain, climbGain, rideGain, stuntGain, levelGain);
        TrainingResultOverLay.transform.localScale = detailCardPlaceHolder.transform.localScale;
        TrainingResultOverLay.transform.localPosition = detailCardPlaceHolder.transform.localPosition;
        TrainingResultOverLay.transform.SetAsLastSibling();
        TrainingResultOverLay.gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles back according to the state. It does nothing while a popup blocks back, while
    /// TrainingView's confirmation blocks it, or while the level-up animation runs.
    /// </summary>
    public override void BackButtonClicked()
    {
        if (!MenusPopupsManager.Instance.CanComputeMenuBackButton() || TrainingView.IsConfirmationPopUpBlocking() || levelUpCoroutine != null)
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        switch (_menuStateType)
        {
            case MenuStateType.COLLECTION_NORMAL_VIEW:
                // The GamePlay_2 tutorial is advanced before leaving for the hub.
                if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
                {
                    HelpManager.Instance.TutoClicked();
                }
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
                break;

            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                break;

            case MenuStateType.COLLECTION_ZOOMED_VIEW:
                if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
                {
                    HelpManager.Instance.TutoClicked();
                }
                // No state change happens while the training animation plays.
                if (TrainingView.TrainingAnimation.IsPlaying)
                {
                    break;
                }
                // A zoomed view reached from a training state returns to that state; any other
                // origin returns to the normal list.
                if (_previousState == MenuStateType.TRAINING_NORMAL_VIEW)
                {
                    SetMenuState(MenuStateType.TRAINING_NORMAL_VIEW);
                }
                else if (_previousState == MenuStateType.TRAINING_ZOOMED_OUT_VIEW)
                {
                    SetMenuState(MenuStateType.TRAINING_ZOOMED_OUT_VIEW);
                }
                else
                {
                    SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                }
                break;

            case MenuStateType.EVOLUTION_NORMAL_VIEW:

                // Clears the chosen sacrifice's highlight, returns to the full collection with the
                // current sort settings, and shows the card that was being evolved.
                if (EvolutionView.CardDataToSacrifice != null)
                {
                    EvolutionView.CardDataToSacrifice.Selected = false;
                }

                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(CrtSortingValue, IsSortingUp, true);

                CrtViewPopulator.ShowTargetDataObject(EvolutionView.CardDataToEvolve, false);
                break;

            case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:

                if (EvolutionView.CardDataToSacrifice != null)
                {
                    EvolutionView.CardDataToSacrifice.Selected = false;
                }

                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(CrtSortingValue, IsSortingUp, true);

                CrtViewPopulator.ShowTargetDataObject(EvolutionView.CardDataToEvolve, false);
                break;

            case MenuStateType.TRAINING_NORMAL_VIEW:

                // Clears every picked sacrifice's highlight, restores the sort saved when training
                // began, and shows the training target.
                for (int i = 0; i < TrainingView.CardDataToSacrifice.Count; i++)
                {
                    TrainingView.CardDataToSacrifice[i].Selected = false;
                }

                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(previousSortingValue, previousSortingUp, true);

                CrtViewPopulator.ShowTargetDataObject(TrainingView.CardDataToEvolve, false);
                break;

            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:

                for (int i = 0; i < TrainingView.CardDataToSacrifice.Count; i++)
                {
                    TrainingView.CardDataToSacrifice[i].Selected = false;
                }

                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                SortingOptionChanged(previousSortingValue, previousSortingUp, true);

                CrtViewPopulator.ShowTargetDataObject(TrainingView.CardDataToEvolve, false);
                break;

            case MenuStateType.COLLECTION_CHANGE_CARD_VIEW:
                CancelChangeCardButtonClicked();
                break;
        }
    }

    /// <summary>
    /// The screen's UI modes. COLLECTION_ZOOMED_VIEW shows one large card, the zoomed-out states
    /// use the catalog populator, and COLLECTION_CHANGE_CARD_VIEW keeps the previous layout and
    /// darkens it.
    /// </summary>
    public enum MenuStateType
    {
        COLLECTION_NORMAL_VIEW,
        COLLECTION_CHANGE_CARD_VIEW,
        COLLECTION_ZOOMED_VIEW,
        COLLECTION_ZOOMED_OUT_VIEW,
        EVOLUTION_NORMAL_VIEW,
        EVOLUTION_ZOOMED_OUT_VIEW,
        TRAINING_NORMAL_VIEW,
        TRAINING_ZOOMED_OUT_VIEW,
    }

    /// <summary>
    /// Starts on a state other than normal so the first SetMenuState(COLLECTION_NORMAL_VIEW) gets
    /// past the same-state check.
    /// </summary>
    private MenuStateType _menuStateType = MenuStateType.COLLECTION_ZOOMED_OUT_VIEW;

    public MenuStateType menuStateType
    {
        get { return _menuStateType; }
    }

    public bool IsInZoomedView()
    {
        return (_menuStateType == MenuStateType.COLLECTION_ZOOMED_VIEW);
    }

    public void SetNormalView()
    {
        SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
    }

    /// <summary>
    /// Updated on every real state change; back from the zoomed view uses it to return to a
    /// training state.
    /// </summary>
    private MenuStateType _previousState;

    /// <summary>
    /// Switches the UI to a new mode: it saves the previous state, refreshes the action buttons
    /// from currentCard, then shows, hides and rebuilds the parts that mode needs.
    /// </summary>
    public void SetMenuState(MenuStateType newMenuState)
    {
        // check for catalog scrollview background activation

        if ((normalScrollViewBackground != null && normalScrollViewBackground.activeSelf == false)
            || (catalogScrollViewBackground != null && catalogScrollViewBackground.activeSelf == false))
        {
            // Runs before the same-state check, so even a repeated call restores both scroll
            // backgrounds once the tutorial is past Team.
            if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression != (int)PlayerData.TutorialState.Team)
            {
                normalScrollViewBackground.SetActive(true);
                catalogScrollViewBackground.SetActive(true);
            }
        }

        // A repeated state does nothing further; for example, normal to normal neither snaps nor
        // destroys the placeholder.
        if (_menuStateType == newMenuState)
        {
            return;
        }

        // Any real state change removes the level-up effect.
        if (levelUpFxInst != null)
        {
            Destroy(levelUpFxInst);
        }


        _previousState = _menuStateType;
        _menuStateType = newMenuState;

        // The result overlay belongs to the zoomed view and is hidden when that view is left.
        if (_previousState == MenuStateType.COLLECTION_ZOOMED_VIEW)
        {
            TrainingResultOverLay.gameObject.SetActive(false);
        }

        if (currentCard != null)
        {
            EvolutionButton.interactable = currentCard.CanBeEvolved();
            TrainingButton.interactable = currentCard.CanBeTrained();
            SellButton.interactable = (currentCard.indexInDeck < 0);
            SellValueText.text = (Singleton<GameDataManager>.Instance.EconomyData.XpToCoin * currentCard.GetXPGranted()).ToString();
        }

        // Only the change-card state sets this; every other state turns the darker overlay off at
        // the end.
        bool changeCardDarker = false;

        switch (newMenuState)
        {
            // The normal list shows the full layout with deck, title and buttons. The placeholder
            // is destroyed, the list snaps to currentCard, and any list item without a DragHandler
            // gets one.
            case MenuStateType.COLLECTION_NORMAL_VIEW:
                ViewPopulatorCatalog.gameObject.SetActive(false);
                CrtViewPopulator = ViewPopulatorNormal;
                TitleLabel.transform.parent.gameObject.SetActive(true);
                TitleLabel.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), (Singleton<GameDataManager>.Instance.PlayerData.playerName.ToUpper()));
                DeckView.transform.parent.gameObject.SetActive(true);
                EvolutionView.transform.parent.gameObject.SetActive(false);
                TrainingView.transform.parent.gameObject.SetActive(false);
                EvolveButton.gameObject.SetActive(false);
                TrainButton.gameObject.SetActive(false);
                CollectionButtonsContainer.SetActive(true);
                CrtViewPopulator.gameObject.SetActive(true);
                CatalogBar.SetActive(true);
                InfoBox.gameObject.SetActive(true);
                GameObject.DestroyImmediate(detailCardPlaceHolder);
                if (currentCard != null)
                {
                    CrtViewPopulator.StartSnappingToDataObject(currentCard);
                }
                CatalogViewIcon.sprite = CatalogViewIconMinus;


                // SortingOptionChanged repeats this after repopulating in the normal state, so
                // newly created items also get a DragHandler.
                for (int i = 0; i < CrtViewPopulator.ContentPanel.transform.childCount; i++)
                {
                    GameObject rep = CrtViewPopulator.ContentPanel.transform.GetChild(i).gameObject;
                    DragHandler dragHandler = rep.GetComponent<DragHandler>();
                    if (dragHandler == null)
                    {
                        rep.AddComponent<DragHandler>();
                    }
                }
                break;

            // Only flags the darker overlay; everything else stays as the previous state left it.
            case MenuStateType.COLLECTION_CHANGE_CARD_VIEW:

                changeCardDarker = true;
                break;

            case MenuStateType.COLLECTION_ZOOMED_VIEW:

                Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.DrawCard, false);

                // During an evolution the evolved card becomes current before the detail card is
                // built.
                if (newCard != null)
                {
                    currentCard = newCard;
                }

                if (currentCard != null)
                {
                    EvolutionButton.interactable = currentCard.CanBeEvolved();
                    TrainingButton.interactable = currentCard.CanBeTrained();
                    SellButton.interactable = (currentCard.indexInDeck < 0);
                    SellValueText.text = (Singleton<GameDataManager>.Instance.EconomyData.XpToCoin * currentCard.GetXPGranted()).ToString();
                }

                EvolutionView.transform.parent.gameObject.SetActive(false);
                TrainingView.transform.parent.gameObject.SetActive(false);
                EvolveButton.gameObject.SetActive(false);
                TrainButton.gameObject.SetActive(false);
                TitleLabel.transform.parent.gameObject.SetActive(false);
                DeckView.transform.parent.gameObject.SetActive(false);
                CrtViewPopulator.gameObject.SetActive(false);
                CatalogBar.SetActive(false);
                InfoBox.gameObject.SetActive(false);

                // A new RectTransform placeholder holds the detail card. Its scale is read later
                // to align result overlays.
                detailCardPlaceHolder = new GameObject();
                detailCardPlaceHolder.name = "DetailPlaceholder";
                RectTransform detailCardPlaceHolderRT = detailCardPlaceHolder.AddComponent<RectTransform>();

                detailCardPlaceHolderRT.pivot = Vector2.one * 0.5f;
                if (UIUtil.IsScreenRatio_3_4())
                {
                    // position is set before the placeholder has a parent, so world and local
                    // match. SetParent with worldPositionStays false then keeps it as a local
                    // offset from CenterAnchor.
                    detailCardPlaceHolderRT.position = detailPosition_3_4;
                    detailCardPlaceHolderRT.localScale = new Vector3(0.9f, 0.9f, 1f);
                }
                else if (UIUtil.IsScreenRatio_9_16())
                {
                    detailCardPlaceHolderRT.position = detailPosition_9_16;
                    detailCardPlaceHolderRT.localScale = new Vector3(1.3f, 1.3f, 1f);
                }
                else
                {
                    detailCardPlaceHolderRT.position = detailPosition_Other;
                    detailCardPlaceHolderRT.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                }
                detailCardPlaceHolderRT.sizeDelta = detailSizeDelta;
                detailCardPlaceHolderRT.transform.SetParent(CenterAnchor, false);
                // After parenting it is the last child; subtracting one moves it in front of that
                // child, so with five existing children index 5 becomes 4.
                detailCardPlaceHolderRT.SetSiblingIndex(detailCardPlaceHolderRT.transform.GetSiblingIndex() - 1);

                GameObject go = Instantiate(CardDetailPrefab) as GameObject;
                go.transform.SetParent(detailCardPlaceHolderRT, false);

                detailCard = go.GetComponent<DetailCollectionCard>();
                detailCard.CardData = currentCard;
                CatalogViewIcon.sprite = CatalogViewIconMinus;
                break;

            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                // The catalog is filled with the current list's data so that content and order
                // carry over, then becomes current and snaps to currentCard.
                ViewPopulatorNormal.gameObject.SetActive(false);
                ViewPopulatorCatalog.gameObject.SetActive(true);
                ViewPopulatorCatalog.PopulateWithList(CrtViewPopulator.dataList);
                CrtViewPopulator = ViewPopulatorCatalog;
                if (currentCard != null)
                {
                    CrtViewPopulator.StartSnappingToDataObject(currentCard);
                }
                InfoBox.gameObject.SetActive(false);
                CollectionButtonsContainer.SetActive(false);
                CatalogViewIcon.sprite = CatalogViewIconPlus;
                break;

            case MenuStateType.EVOLUTION_NORMAL_VIEW:
                ViewPopulatorCatalog.gameObject.SetActive(false);
                // The normal populator is refilled from the current list, which may be the
                // catalog's, so switching views keeps the evolution candidates.
                ViewPopulatorNormal.PopulateWithList(CrtViewPopulator.dataList);
                CrtViewPopulator = ViewPopulatorNormal;
                TitleLabel.transform.parent.gameObject.SetActive(true);
                DeckView.transform.parent.gameObject.SetActive(false);
                EvolutionView.transform.parent.gameObject.SetActive(true);
                EvolveButton.gameObject.SetActive(true);
                CollectionButtonsContainer.SetActive(false);
                CrtViewPopulator.gameObject.SetActive(true);
                CatalogBar.SetActive(true);
                InfoBox.gameObject.SetActive(true);
                GameObject.DestroyImmediate(detailCardPlaceHolder);
                CatalogViewIcon.sprite = CatalogViewIconMinus;
                break;

            case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:
                ViewPopulatorNormal.gameObject.SetActive(false);
                ViewPopulatorCatalog.gameObject.SetActive(true);
                // Keeps the candidate list when going to the compact view; the evolution panels
                // stay as they were.
                ViewPopulatorCatalog.PopulateWithList(CrtViewPopulator.dataList);
                CrtViewPopulator = ViewPopulatorCatalog;
                InfoBox.gameObject.SetActive(false);
                CatalogViewIcon.sprite = CatalogViewIconPlus;
                break;

            case MenuStateType.TRAINING_NORMAL_VIEW:
                ViewPopulatorCatalog.gameObject.SetActive(false);
                // Same list carry-over as the evolution normal state, with the training panel and
                // Train button shown.
                ViewPopulatorNormal.PopulateWithList(CrtViewPopulator.dataList);
                CrtViewPopulator = ViewPopulatorNormal;
                TitleLabel.transform.parent.gameObject.SetActive(true);
                DeckView.transform.parent.gameObject.SetActive(false);
                TrainingView.transform.parent.gameObject.SetActive(true);
                TrainButton.gameObject.SetActive(true);
                CollectionButtonsContainer.SetActive(false);
                CrtViewPopulator.gameObject.SetActive(true);
                CatalogBar.SetActive(true);
                InfoBox.gameObject.SetActive(true);
                GameObject.DestroyImmediate(detailCardPlaceHolder);
                CatalogViewIcon.sprite = CatalogViewIconMinus;
                break;

            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                ViewPopulatorNormal.gameObject.SetActive(false);
                ViewPopulatorCatalog.gameObject.SetActive(true);
                // Used straight from TrainingButtonClicked, so the catalog receives the list that
                // was current before sorting. The sort that follows replaces it with the
                // candidates.
                ViewPopulatorCatalog.PopulateWithList(CrtViewPopulator.dataList);
                CrtViewPopulator = ViewPopulatorCatalog;
                CatalogBar.SetActive(true);
                TitleLabel.transform.parent.gameObject.SetActive(true);
                DeckView.transform.parent.gameObject.SetActive(false);
                TrainingView.transform.parent.gameObject.SetActive(true);
                TrainButton.gameObject.SetActive(true);
                CollectionButtonsContainer.SetActive(false);
                InfoBox.gameObject.SetActive(false);
                GameObject.DestroyImmediate(detailCardPlaceHolder);
                CatalogViewIcon.sprite = CatalogViewIconPlus;
                break;
        }

        // The darker overlay is toggled only when its active state differs from the wanted one.
        if (cardChangeDarker.gameObject.activeSelf != changeCardDarker)
        {
            cardChangeDarker.gameObject.SetActive(changeCardDarker);
        }
    }

    /// <summary>
    /// Toggles between the list and compact versions of the collection, evolution and training
    /// modes. The zoomed and change-card states do nothing.
    /// </summary>
    public void OnPressChangeViewButton()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        switch (_menuStateType)
        {
            case MenuStateType.COLLECTION_NORMAL_VIEW:
                SetMenuState(MenuStateType.COLLECTION_ZOOMED_OUT_VIEW);
                break;
            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                SetMenuState(MenuStateType.COLLECTION_NORMAL_VIEW);
                break;
            case MenuStateType.EVOLUTION_NORMAL_VIEW:
                SetMenuState(MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW);
                break;
            case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:
                SetMenuState(MenuStateType.EVOLUTION_NORMAL_VIEW);
                break;
            case MenuStateType.TRAINING_NORMAL_VIEW:
                SetMenuState(MenuStateType.TRAINING_ZOOMED_OUT_VIEW);
                break;
            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                SetMenuState(MenuStateType.TRAINING_NORMAL_VIEW);
                break;
        }
    }

    /// <summary>
    /// Sort keys offered by the sort popup; Wheeler sorts on the ROULEUR stat and Adventurer on
    /// BAROUDEUR.
    /// </summary>
    public enum SortingValue
    {
        Rarity,
        XP,
        TotalStats,
        Climber,
        Sprinter,
        Wheeler,
        Adventurer
    }

    private SortingValue crtSortingValue = SortingValue.Rarity;
    private bool isSortingUp = false;
    /// <summary>
    /// Saved when evolution or training starts and restored by their end, failure and back paths.
    /// </summary>
    private SortingValue previousSortingValue;
    private bool previousSortingUp;

    public SortingValue CrtSortingValue
    {
        get { return crtSortingValue; }
    }

    public bool IsSortingUp
    {
        get { return isSortingUp; }
    }

    /// <summary>
    /// Sorts the state's source list by the chosen key and loads it into the current populator. An
    /// unchanged key and direction are skipped unless forceSorting is true.
    /// </summary>
    public void SortingOptionChanged(SortingValue sortVal, bool sortUp, bool forceSorting = false)
    {
        if (crtSortingValue == sortVal && isSortingUp == sortUp && !forceSorting)
        {
            return;
        }

        crtSortingValue = sortVal;
        isSortingUp = sortUp;

        List<CardData> CardCollection = null;
        // The collection states sort the whole CardCollection, and evolution and training sort
        // cardsToSacrificeList. COLLECTION_ZOOMED_VIEW and COLLECTION_CHANGE_CARD_VIEW have no
        // source, so callers leave those states before sorting.
        switch (_menuStateType)
        {
            case MenuStateType.COLLECTION_NORMAL_VIEW:
                CardCollection = Singleton<GameDataManager>.Instance.PlayerData.CardCollection;
                break;

            case MenuStateType.COLLECTION_ZOOMED_OUT_VIEW:
                CardCollection = Singleton<GameDataManager>.Instance.PlayerData.CardCollection;
                break;

            case MenuStateType.EVOLUTION_NORMAL_VIEW:
                CardCollection = cardsToSacrificeList;
                break;

            case MenuStateType.EVOLUTION_ZOOMED_OUT_VIEW:
                CardCollection = cardsToSacrificeList;
                break;

            case MenuStateType.TRAINING_NORMAL_VIEW:
                CardCollection = cardsToSacrificeList;
                break;

            case MenuStateType.TRAINING_ZOOMED_OUT_VIEW:
                CardCollection = cardsToSacrificeList;
                break;
        }


        // Enumerable.OrderBy is a stable sort, so the last OrderBy in each chain is the main key
        // and the earlier ones break ties in reverse order; the name tie-break stays ascending in
        // both directions.
        switch (sortVal)
        {
            case SortingValue.Rarity:
                if (sortUp)
                {
                    // Rarity, then total stats, then name. Two Common cards with totals 120 and 90
                    // and one Rare come out as Common 90, Common 120, Rare.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).ToList()));
                }
                break;

            case SortingValue.XP:
                if (sortUp)
                {
                    // Experience is the main key, followed by rarity, total stats and name.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).OrderBy(x => x.experience).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.experience).ToList()));
                }
                break;

            case SortingValue.TotalStats:
                if (sortUp)
                {
                    // Total stats is the main key, then rarity, then name; total stats is not used
                    // as a tie-break here.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.CardRarity).OrderBy(x => x.GetTotalStatsValue()).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.GetTotalStatsValue()).ToList()));
                }
                break;

            case SortingValue.Sprinter:
                if (sortUp)
                {
                    // The trained SPRINTER value is the main key, then rarity, total stats and
                    // name.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).OrderBy(x => x.GetTrueStat(CardData.StatType.SPRINTER)).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.GetTrueStat(CardData.StatType.SPRINTER)).ToList()));
                }
                break;

            case SortingValue.Climber:
                if (sortUp)
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).OrderBy(x => x.GetTrueStat(CardData.StatType.CLIMBER)).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.GetTrueStat(CardData.StatType.CLIMBER)).ToList()));
                }
                break;

            case SortingValue.Wheeler:
                if (sortUp)
                {
                    // Wheeler sorts on the ROULEUR stat.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).OrderBy(x => x.GetTrueStat(CardData.StatType.ROULEUR)).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.GetTrueStat(CardData.StatType.ROULEUR)).ToList()));
                }
                break;

            case SortingValue.Adventurer:
                if (sortUp)
                {
                    // Adventurer sorts on the BAROUDEUR stat.
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderBy(x => x.GetTotalStatsValue()).OrderBy(x => x.CardRarity).OrderBy(x => x.GetTrueStat(CardData.StatType.BAROUDEUR)).ToList()));
                }
                else
                {
                    CrtViewPopulator.PopulateWithList(new ArrayList(CardCollection.OrderBy(x => x.CardName).OrderByDescending(x => x.GetTotalStatsValue()).OrderByDescending(x => x.CardRarity).OrderByDescending(x => x.GetTrueStat(CardData.StatType.BAROUDEUR)).ToList()));
                }
                break;
        }

        // Showing the first element of the newly sorted card collection
        CrtViewPopulator.ShowTargetIndex(0, false);
        // The info box is hidden because the list has moved; OnSnapDone shows it again once a card
        // settles.
        InfoBox.gameObject.SetActive(false);

        // Counts the sorted list, so in evolution or training it shows the number of candidates
        // against CardLimit.
        int number = CrtViewPopulator.dataList.Count;
        int limit = Singleton<GameDataManager>.Instance.EconomyData.CardLimit;
        CatalogLabel.text = string.Format(Localization.Get("CATALOGUE") + " : {0} / {1}", number, limit);

        // Only the normal view's items get drag handlers.
        if (_menuStateType == MenuStateType.COLLECTION_NORMAL_VIEW)
        {
            for (int i = 0; i < CrtViewPopulator.ContentPanel.transform.childCount; i++)
            {
                GameObject rep = CrtViewPopulator.ContentPanel.transform.GetChild(i).gameObject;
                DragHandler dragHandler = rep.GetComponent<DragHandler>();
                if (dragHandler == null)
                {
                    rep.AddComponent<DragHandler>();
                }
            }
        }
    }

    /// <summary>
    /// Opens the sort popup, which calls SortingOptionChanged with the chosen key and direction.
    /// </summary>
    public void OnPressOpenSortingPopup()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.SortCards);
    }
}
