/*
 * Runs one gacha grid panel: it deals card backs round-robin into a fixed row of stacks and
 * handles drawing one card from a clicked stack. A persisted grid string tracks each card slot,
 * with '1' for a card still to draw and '0' for a drawn one. Show calls Init, which compares
 * player data with the grid and rebuilds stacks and string when they disagree, then deals cards. A
 * click either asks GameDataManager for a card or offers a gem purchase that re-enters the click
 * handler. The result flows through GachaCardDraw_Coroutine to PostGachaCardDraw, while
 * gachaCardStackClicked and gachaCardDrawingCoroutine act as a busy lock between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;
using Belvinia.Entities;

public class GachaPanel : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// Chooses which save keys and player-data counts this panel reads and writes; each switch
    /// below maps NORMAL, SUPER and HYPER to their own key.
    /// </summary>
    public GachaType gachaType;
    /// <summary>
    /// Filled once in InitIfNecessary with the gem cost followed by "x"; left untouched when null.
    /// </summary>
    public Text gachaCostInGemsLabel;
    /// <summary>
    /// Holds the rarity effect created in GachaCardAnim_Coroutine so PostGachaCardDraw can destroy
    /// it.
    /// </summary>
    GameObject fxGao;

    #endregion

    #region Vars
    
    /// <summary>
    /// In-memory flag for this instance, true once cards were dealt into the current stacks; Init
    /// clears it when the player-data counts disagree, so the next Show deals again.
    /// </summary>
    private bool distributionInstantiationDone = false;
    /// <summary>
    /// Persisted per gacha type; when true, Show deals without animation. The getter falls back to
    /// the normal-gacha key for an unknown type, while the setter then writes nothing.
    /// </summary>
    private bool distributionAnimationDone
    {
        get
        {
            SaveLoadManager.SaveDataKey gachaDistributionAnimationDoneKey = SaveLoadManager.SaveDataKey.NormalGacha_DealAnimationDone;
            
            switch (gachaType)
            {
                case GachaType.NORMAL_GACHA:
                    gachaDistributionAnimationDoneKey = SaveLoadManager.SaveDataKey.NormalGacha_DealAnimationDone;
                    break;
                case GachaType.SUPER_GACHA:
                    gachaDistributionAnimationDoneKey = SaveLoadManager.SaveDataKey.SuperGacha_DealAnimationDone;
                    break;
                case GachaType.HYPER_GACHA:
                    gachaDistributionAnimationDoneKey = SaveLoadManager.SaveDataKey.HyperGacha_DealAnimationDone;
                    break;
                default:
                    Debug.LogWarning("Should not be in default case : " + gachaType.ToString());
                    gachaDistributionAnimationDoneKey = SaveLoadManager.SaveDataKey.NormalGacha_DealAnimationDone;
                    break;
            }
            // Defaults to false, so the first deal on a fresh save is animated.
            return SaveLoadManager.Instance.GetBool(gachaDistributionAnimationDoneKey, false);
        }
        set
        {
            switch (gachaType)
            {
                case GachaType.NORMAL_GACHA:
                    SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.NormalGacha_DealAnimationDone, value);
                    break;
                case GachaType.SUPER_GACHA:
                    SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.SuperGacha_DealAnimationDone, value);
                    break;
                case GachaType.HYPER_GACHA:
                    SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.HyperGacha_DealAnimationDone, value);
                    break;
                default:
                    Debug.LogWarning("Should not be in default case : " + gachaType.ToString());
                    break;
            }
        }
    }

    #endregion

    #region Display Methods

    /// <summary>
    /// On a fresh save the flag reads false, so the first Show animates the deal and then persists
    /// true; later Shows in the session skip dealing, and after a restart the deal is instant.
    /// </summary>
    public void Show()
    {
        // Activation comes first because Init checks activeInHierarchy and the deal starts a
        // coroutine, which needs an active GameObject.
        gameObject.SetActive(true);
        Init();
        if (!distributionInstantiationDone)
        {
            distributionInstantiationDone = true;
            // Passes the persisted flag as the instant argument, so a deal already seen once is
            // replayed without animation.
            DisributeCards(distributionAnimationDone);
            distributionAnimationDone = true;
        }

        // Rarity labels are refreshed on every Show, even when no deal happens.
        AdaptAvailableCardsToDataValues();
    }

    /// <summary>
    /// Deactivating the GameObject also stops any coroutine running on this panel, including a deal
    /// or draw in progress.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    #endregion

    #region Init

    /// <summary>
    /// Makes two consistency checks. First, the per-rarity remaining counts are summed and compared
    /// with the total; on a mismatch all stacks are destroyed and the flags are cleared so
    /// InitIfNecessary respawns them. Second, the total is compared with the count of '1's in the
    /// grid string; on a mismatch the string becomes that many '1's and, if active, the display is
    /// rebuilt with an animated deal.
    /// </summary>
    public void Init()
    {
        // Stays 0 when there is no player data, which then mismatches any nonzero total and forces
        // a rebuild.
        int remainingCount = 0;

        PlayerData playerData = GameDataManager.Instance.PlayerData;

        if (null != playerData)
        {
            // Example: Common 10 plus Rare 2 with the other rarities at 0 gives 12. If the total
            // also reports 12, the stacks are kept.
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Common);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Uncommon);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Rare);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Super_Rare);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Ultra_Rare);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Epic);
            remainingCount += playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Legendary);
        }

        // Compares against the per-type total, not the sum, so any disagreement between the two
        // player-data views triggers the teardown.
        if (remainingCount != actualNumberofCards)
        {
            initialized = false;
            // Destroy takes effect at the end of the frame, so the children keep their indices
            // while this loop walks them.
            for (int i = cardsContainerTransform.childCount - 1; i >= 0; i--)
            {
                Destroy(cardsContainerTransform.GetChild(i).gameObject);
            }
            // Cleared so that the Show calling Init deals into the freshly spawned stacks.
            distributionInstantiationDone = false;
        }

        // Spawns stacks only on the first call or after the teardown above cleared initialized.
        InitIfNecessary();

        // Example: the grid string "1101" holds 3 available cards, but the player data reports 12,
        // so a string of twelve '1's replaces it.
        if (Singleton<GameDataManager>.Instance.PlayerData.GetRemainingTotalCountForGachaType(gachaType) != GetNumberOfCardInGachaGridString())
        {
            GachaGridString = GenerateGridString(Singleton<GameDataManager>.Instance.PlayerData.GetRemainingTotalCountForGachaType(gachaType));
            // ResetGachaDisplay then deals with animation. When the panel is active, both flags
            // are set afterwards so the calling Show skips its own deal and later Shows are
            // instant.
            distributionAnimationDone = false;
            ResetGachaDisplay();
            if (gameObject.activeInHierarchy)
            {
                distributionInstantiationDone = true;
                distributionAnimationDone = true;
            }
        }
    }

    /// <summary>
    /// Must run before any deal, since dealing indexes gachaCardStacks by stack number.
    /// </summary>
    protected void InitIfNecessary()
    {
        if (!initialized)
        {
            initialized = true;

            if (null != gachaCostInGemsLabel)
            {
                gachaCostInGemsLabel.text = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCostInGems(gachaType).ToString() + "x";
            }
            if (gachaType == GachaType.NORMAL_GACHA)
            {
                // Only the normal gacha grid is rescaled to fit the canvas height; the other types
                // keep their authored scale.
                float universalScale = GetUniversalScale();
                cardsContainerTransform.localScale = Vector3.one * universalScale;
            }
            SpawnStacks();
        }
    }

    #endregion

    #region Card Spawn

    [Header("Grid content")]
    public GameObject gachaCardStackPrefab;

    public GameObject gachaCardBackPrefab;
    public RectTransform cardsContainerTransform;
    /// <summary>
    /// Number of stack slots. Card i of the grid string always lands in stack i modulo
    /// numberOfStacks.
    /// </summary>
    public int numberOfStacks = 32;
    /// <summary>
    /// Length of the default grid string used when nothing is saved, for example 32 gives
    /// thirty-two '1's.
    /// </summary>
    public int numberOfCards = 32;

    /// <summary>
    /// Read live from player data on each access, so it reflects the total at the moment of use.
    /// </summary>
    private int actualNumberofCards { get { return Singleton<GameDataManager>.Instance.PlayerData.GetRemainingTotalCountForGachaType(gachaType); } }

    /// <summary>
    /// Card stacks spawned in the Gacha grid
    /// </summary>
    protected System.Collections.Generic.List<GachaCardStack> gachaCardStacks;

    /// <summary>
    /// Cache for GachaGridString; while empty, the next read loads it from the save.
    /// </summary>
    private string gachaGridString = string.Empty;
    /// <summary>
    /// Set at click time when exactly one card remains, so PostGachaCardDraw_Coroutine rebuilds a
    /// full grid after that last draw.
    /// </summary>
    private bool resetAfterDraw = false;

    /// <summary>
    /// Replaces gachaCardStacks with numberOfStacks new stacks, each placed inside its own empty
    /// RectTransform container under cardsContainerTransform. Callers destroy the previous children
    /// first, because old containers are not removed here.
    /// </summary>
    private void SpawnStacks()
    {
        gachaCardStacks = new System.Collections.Generic.List<GachaCardStack>(numberOfStacks);
        for (int i = 0; i < numberOfStacks; i++)
        {
            // Containers are named "Card 00", "Card 01" and so on; the RectTransform is added at
            // creation so the UI layout can place them.
            GameObject containerGameObject = new GameObject(string.Format("Card {0}", (i).ToString("00")), new System.Type[] { typeof(RectTransform) });
            RectTransform rectTransformContainer = containerGameObject.GetComponent<RectTransform>();

            if (rectTransformContainer != null)
            {
                // worldPositionStays false keeps local values, so the container adopts the
                // parent's layout space.
                rectTransformContainer.SetParent(cardsContainerTransform, false);

                GameObject gachaCardStackGO = Instantiate(gachaCardStackPrefab);
                gachaCardStackGO.name = string.Format("GachaCardStack {0}", (i).ToString());
                RectTransform rectTransformStack = gachaCardStackGO.GetComponent<RectTransform>();
                
                if (rectTransformStack != null)
                {
                    // Resets position, rotation and scale so each stack sits centred and unscaled
                    // in its container.
                    rectTransformStack.SetParent(rectTransformContainer, false);
                    rectTransformStack.anchoredPosition = Vector3.zero;
                    rectTransformStack.localEulerAngles = Vector3.zero;
                    rectTransformStack.localScale = Vector3.one;
                }

                GachaCardStack gachaCardStack = gachaCardStackGO.GetComponent<GachaCardStack>();
                if (gachaCardStack != null)
                {
                    // The stack index is i, which matches its list position only while every stack
                    // instance carries the component.
                    gachaCardStack.indexInGachaGrid = i;
                    // Clicks from every stack funnel into OnGachaCardStackClicked. The
                    // subscription lives on the stack object and disappears when that object is
                    // destroyed.
                    gachaCardStack.onGachaCardStackClicked += new GachaCardStack.OnGachaCardStackClicked(OnGachaCardStackClicked);
                    
                    gachaCardStacks.Add(gachaCardStack);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the rarity labels before the deal starts, so the counts are correct during the
    /// animation.
    /// </summary>
    private void DisributeCards(bool instant)
    {
        AdaptAvailableCardsToDataValues();
        this.StartCoroutine(DisributeCards_Coroutine(instant));
    }

    /// <summary>
    /// Deals one card back for each '1' in the grid string. In animated mode it blocks the screen
    /// with totalOverlay, hides the top bar and waits WAIT_TIME_BETWEEN_CARDS between cards; for
    /// example, 32 cards take about 0.96 s plus the final 0.3 s CARD_ANIMATION_TIME. In instant
    /// mode it only yields one frame, and both modes end by hiding the overlay and showing the top
    /// bar.
    /// </summary>
    private IEnumerator DisributeCards_Coroutine(bool instant)
    {
        if (!instant)
        {
            if (null != MenuScreen_Gacha.instance.totalOverlay)
            {
                MenuScreen_Gacha.instance.totalOverlay.gameObject.SetActive(true);
            }
            MenuTopBar.HideTopBar(true);
            // The one-frame yield lets the overlay and hidden top bar take effect before the first
            // card appears.
            yield return null;
        }

        int indexOfCard = 0;

        // The outer loop starts a new layer each time all stacks were visited. Example: with 40
        // slots and 32 stacks, slots 0–31 fill stacks 0–31 and slots 32–39 go to stacks 0–7.
        while (indexOfCard < GachaGridString.Length)
        {
            int indexOfStack = 0;
            while (indexOfStack < numberOfStacks && (indexOfCard < GachaGridString.Length))
            {
                // A '0' slot gets no card but still uses up its stack index, so every slot keeps a
                // fixed stack.
                if (AvailableCardForDrawAt(indexOfCard))
                {
                    GameObject card = Instantiate(gachaCardBackPrefab);
                    card.name = string.Format("GachaCard {0}", indexOfCard.ToString());
                    RectTransform cardTransform = card.GetComponent<RectTransform>();

                    if (cardTransform != null)
                    {
                        // The card is parented to cardDistributionParent first;
                        // AddGachaCardAnimated then takes it from there to the stack.
                        cardTransform.SetParent(cardDistributionParent, false);
                        cardTransform.anchoredPosition = Vector3.zero;
                        cardTransform.localEulerAngles = Vector3.zero;
                        cardTransform.localScale = Vector3.one;
                        // UI siblings render in order, so moving each new card to the front of the
                        // list draws it behind the cards dealt earlier.
                        cardTransform.SetAsFirstSibling();
                    }

                    GachaCard gc = card.GetComponent<GachaCard>();
                    if (gc != null)
                    {
                        // Links the card to its grid string position; DisableGachaCardAt uses this
                        // index when the card is drawn.
                        gc.gachaCardIndex = indexOfCard;
                        // An animation time of 0 places the card at once in instant mode.
                        gachaCardStacks[indexOfStack].AddGachaCardAnimated(gc, instant ? 0.0f : CARD_ANIMATION_TIME);
                    }

                    if (!instant)
                    {
                        yield return new WaitForSeconds(WAIT_TIME_BETWEEN_CARDS);
                    }
                }

                indexOfCard += 1;
                indexOfStack += 1;
            }
        }

        if (!instant)
        {
            // Waits one card animation so the last dealt card finishes moving before input is
            // released.
            yield return new WaitForSeconds(CARD_ANIMATION_TIME);
        }
        else
        {
            yield return null;
        }

        // Runs in both modes; in instant mode the overlay and top bar were never changed by this
        // coroutine.
        if (null != MenuScreen_Gacha.instance.totalOverlay)
        {
            MenuScreen_Gacha.instance.totalOverlay.gameObject.SetActive(false);
        }
        MenuTopBar.ShowTopBar(true);
    }

    #endregion

    #region Math Methods

    /// <summary>
    /// Returns how much the card grid can grow to fill the canvas height; it never shrinks below 1.
    /// Example: canvas height 1920 with parent offsets 300 and -200 leaves 1920 - 500 = 1420. A
    /// grid of 4 rows of 200 with spacing 20 needs 860, so the scale is 1420 / 860 ≈ 1.65. A grid
    /// needing 1500 gives 0.95, which stays 1.
    /// </summary>
    private float GetUniversalScale()
    {
        float scale = 1.0f;

        Canvas canvas = gameObject.GetComponentInParent<Canvas>();
        Transform parent = transform;

        // Fallback walk from this transform upwards, checking each level for a Canvas until one is
        // found or the topmost parent is reached.
        while (canvas == null && parent.parent != null)
        {
            canvas = parent.gameObject.GetComponent<Canvas>();
            if (canvas == null)
            {
                parent = parent.parent;
            }
        }

        if (canvas != null)
        {
            RectTransform canvasRectTransform = canvas.gameObject.GetComponent<RectTransform>();
            if (canvasRectTransform != null)
            {
                float totalHeight = canvasRectTransform.rect.height;
                RectTransform parentRectTransform = transform.parent as RectTransform;
                if (parentRectTransform != null)
                {
                    // For a stretched RectTransform, offsetMin.y is the bottom inset and
                    // offsetMax.y is minus the top inset, so the difference is the total vertical
                    // margin.
                    float spaceForCards = parentRectTransform.offsetMin.y - parentRectTransform.offsetMax.y;
                    float availableSpaceForCards = totalHeight - spaceForCards;

                    GridLayoutGroup gridLayoutGroup = cardsContainerTransform.gameObject.GetComponent<GridLayoutGroup>();
                    if (gridLayoutGroup != null)
                    {
                        // Treats constraintCount as the row count: rows times cell height plus the
                        // gaps between rows.
                        float cardsNeedFactor = availableSpaceForCards / (gridLayoutGroup.cellSize.y * gridLayoutGroup.constraintCount + gridLayoutGroup.spacing.y * (gridLayoutGroup.constraintCount - 1));
                        if (cardsNeedFactor > 1.0f)
                        {
                            scale = cardsNeedFactor;
                        }
                    }
                }
            }
        }

        return scale;
    }

    #endregion

    #region Gacha Grid

    /// <summary>
    /// One character per card slot, '1' for available and '0' for drawn. The getter lazily loads
    /// from the save key for this type, falling back to numberOfCards '1's. The setter persists
    /// first and then updates the cache, so each change is saved at once.
    /// </summary>
    public string GachaGridString
    {
        get
        {
            // Once cached, reads never touch the save, which keeps the per-character loops below
            // cheap.
            if (!string.IsNullOrEmpty(gachaGridString))
            {
                return gachaGridString;
            }

            SaveLoadManager.SaveDataKey gachaGridCompositionKey = SaveLoadManager.SaveDataKey.NormalGacha_GridComposition;
            switch (gachaType)
            {
                case GachaType.NORMAL_GACHA:
                    gachaGridCompositionKey = SaveLoadManager.SaveDataKey.NormalGacha_GridComposition;
                    break;
                case GachaType.SUPER_GACHA:
                    gachaGridCompositionKey = SaveLoadManager.SaveDataKey.SuperGacha_GridComposition;
                    break;
                case GachaType.HYPER_GACHA:
                    gachaGridCompositionKey = SaveLoadManager.SaveDataKey.HyperGacha_GridComposition;
                    break;
                default:
                    Debug.LogWarning("Should not be in default case : " + gachaType.ToString());
                    gachaGridCompositionKey = SaveLoadManager.SaveDataKey.NormalGacha_GridComposition;
                    break;
            }
            // Example: with numberOfCards 32 and nothing saved, the result is thirty-two '1's.
            gachaGridString = SaveLoadManager.Instance.GetString(gachaGridCompositionKey, new string('1', numberOfCards));
            return gachaGridString;
        }
        // For an unknown type nothing is persisted, but the cache still takes the new value.
        set {
            switch (gachaType)
            {
                case GachaType.NORMAL_GACHA:
                    SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.NormalGacha_GridComposition, value);
                    break;
                case GachaType.SUPER_GACHA:
                    SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.SuperGacha_GridComposition, value);
                    break;
                case GachaType.HYPER_GACHA:
                    SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.HyperGacha_GridComposition, value);
                    break;
                default:
                    Debug.LogWarning("Should not be in default case : " + gachaType.ToString());
                    break;
            }
            gachaGridString = value;
        }
    }

    /// <summary>
    /// Example: "1101" gives 3. Slots marked '0' are drawn and are not counted.
    /// </summary>
    private int GetNumberOfCardInGachaGridString()
    {
        int numberOfCards = 0;

        for (int i = 0; i < GachaGridString.Length; i++)
        {
            if (GachaGridString[i] == '1')
            {
                numberOfCards++;
            }
        }
        return numberOfCards;
    }

    /// <summary>
    /// Builds a string of the given length with every slot available. A length of 0 yields an empty
    /// string, which makes the next GachaGridString read fall back to the save.
    /// </summary>
    private string GenerateGridString(int numberOfCards)
    {
        StringBuilder newGridString = new StringBuilder();
        for (int i = 0; i < numberOfCards; i++)
        {
            newGridString.Append("1");
        }

        return newGridString.ToString();
    }

    /// <summary>
    /// An index outside the string returns false instead of throwing, so callers may pass any
    /// index.
    /// </summary>
    public bool AvailableCardForDrawAt(int indexInGachaGrid)
    {
        if (0 <= indexInGachaGrid && indexInGachaGrid < GachaGridString.Length)
        {
            return GachaGridString[indexInGachaGrid] == '1';
        }
        return false;
    }

    /// <summary>
    /// Example: "1111" with index 2 becomes "1101". Writing through the property persists the
    /// change immediately. Disabling an already drawn slot only logs a warning.
    /// </summary>
    public void DisableGachaCardAt(int indexInGachaGrid)
    {
        if (AvailableCardForDrawAt(indexInGachaGrid))
        {
            char[] gridString = GachaGridString.ToCharArray();
            gridString[indexInGachaGrid] = '0';
            this.GachaGridString = new string(gridString);
        }
        else
        {
            Debug.LogWarning("Can't disable the card at index " + indexInGachaGrid.ToString() + " because it is not avaialable.");
        }
    }

    #endregion

    #region Gacha Grid Reset

    /// <summary>
    /// Only plays the default sound; the grid is left unchanged.
    /// </summary>
    public void PlayResetButtonSound()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
    }

    /// <summary>
    /// Opens a warning popup whose confirm action is ResetGachaGrid; the cancel action is null.
    /// Nothing happens while the panel is inactive.
    /// </summary>
    public void ResetGachaGridButtonClicked()
    {
        if (gameObject.activeInHierarchy)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();

            menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("RESET_GRID"), Localization.Get("RESET_GRID_DESC"), ResetGachaGrid, null, MenuPopup_Notification.ImageToDisplayType.None, true);
        }
    }

    /// <summary>
    /// Shows a loading popup while the manager resets this gacha type. On success it rebuilds the
    /// grid from the new total and deals with animation; on failure it only removes the loading
    /// popup, leaving the grid as it was.
    /// </summary>
    public void ResetGachaGrid()
    {
        if (gameObject.activeInHierarchy)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            
            Singleton<BelviniaManager>.Instance.ResetGacha(gachaType, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);

                for (int i = cardsContainerTransform.childCount - 1; i >= 0; i--)
                {
                    Destroy(cardsContainerTransform.GetChild(i).gameObject);
                }

                // Read after the reset succeeded, so the new string length matches the total that
                // player data reports at that moment.
                GachaGridString = GenerateGridString(actualNumberofCards);
                // Respawns stacks directly without touching initialized, which is already true
                // after the first Init.
                SpawnStacks();
                DisributeCards(false);

            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);

            });
        }
    }

    /// <summary>
    /// Rebuilds the stacks and deals again from the current grid string without changing it; does
    /// nothing while inactive.
    /// </summary>
    public void ResetGachaDisplay()
    {
        if (gameObject.activeInHierarchy)
        {
            for (int i = cardsContainerTransform.childCount - 1; i >= 0; i--)
            {
                Destroy(cardsContainerTransform.GetChild(i).gameObject);
            }

            SpawnStacks();
            DisributeCards(false);
        }
    }

    #endregion

    #region Gacha Card Drawing

    public delegate void OnGachaStackClicked();
    /// <summary>
    /// Raised without arguments just before a valid draw begins.
    /// </summary>
    public event OnGachaStackClicked onGachaStackClicked;

    /// <summary>
    /// Ignores the click while another stack is selected, while a draw coroutine runs, or when the
    /// card limit is reached. With a gacha of this type, it locks the stack, fades in the dark
    /// overlay and requests a card. Without one, it offers a gem purchase that calls this method
    /// again with the same stack once the purchase succeeds.
    /// </summary>
    protected void OnGachaCardStackClicked(GachaCardStack gachaCardStack)
    {
        // The selected stack stays set from the click until the draw finishes or fails, so it
        // serves as the first busy check.
        if (gachaCardStackClicked != null)
        {
            Debug.LogWarning("gachaCardClicked is not null");
            return;
        }
        if (gachaCardDrawingCoroutine != null)
        {
            Debug.LogWarning("gachaCardDrawingCoroutine is not null");
            return;
        }

        // Returns silently at the card limit, with no popup.
        if (Singleton<GameDataManager>.Instance.IsAtCardLimit())
        {
            return;
        }

        if (gachaCardStack != null)
        {
            bool validStackClicked = false;
            if (Singleton<GameDataManager>.Instance.PlayerData.HasGachaOfType(this.gachaType))
            {
                validStackClicked = true;
                // Marks the draw as paid with a gacha, which selects the gacha currency particles
                // in GachaCardDraw_Coroutine.
                buyWithGacha = true;
            }
            else
            {
                validStackClicked = false;
            }

            if (validStackClicked)
            {
                if (null != onGachaStackClicked)
                {
                    onGachaStackClicked();
                }

                Debug.Log(gachaCardStack.gameObject.name + " clicked.");
                gachaCardStackClicked = gachaCardStack;

                MenuTopBar.HideTopBar(true);

                if (darkerOverlayWhileDrawing != null)
                {
                    //because CrossFadeAlpha needs the gameobject to be active to take effect
                    darkerOverlayWhileDrawing.CrossFadeAlpha(0.0f, 0.0f, false);
                    darkerOverlayWhileDrawing.gameObject.SetActive(true);
                    // Fades from the alpha 0 set just above to full opacity over
                    // DARK_OVERLAY_CROSSFADE_TIME.
                    darkerOverlayWhileDrawing.CrossFadeAlpha(1.0f, DARK_OVERLAY_CROSSFADE_TIME, false);
                }
                // This loading popup stays up until CardDataForGachaGot pops it.
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                
                // Example: with 1 card remaining, this draw empties the grid, so the post-draw
                // step regenerates it.
                if (Singleton<GameDataManager>.Instance.PlayerData.GetRemainingTotalCountForGachaType(gachaType) == 1)
                {
                    resetAfterDraw = true;
                }
                else
                {
                    resetAfterDraw = false;
                }
                // The card arrives through CardDataForGachaGot, which may be called later.
                Singleton<GameDataManager>.Instance.GetCardDataForGacha(gachaType, CardDataForGachaGot);
            }
            else
            {
                int gemPrice = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCostInGems(gachaType);

                string gachaString = string.Empty;
                string gachaItemLabel = string.Empty;

                MenuPopup_Notification.ImageToDisplayType imageToDisplay = MenuPopup_Notification.ImageToDisplayType.None;
                
                // There is no default case, so any other type leaves the strings empty and shows
                // no image.
                switch (gachaType)
                {
                    case GachaType.NORMAL_GACHA:
                        gachaString = Localization.Get("NORMAL_GACHA");
                        gachaItemLabel = "C_GACHA_NORMAL";
                        imageToDisplay = MenuPopup_Notification.ImageToDisplayType.NGacha;
                        break;
                    case GachaType.SUPER_GACHA:
                        gachaString = Localization.Get("SUPER_GACHA");
                        gachaItemLabel = "C_GACHA_SUPER";
                        imageToDisplay = MenuPopup_Notification.ImageToDisplayType.SGacha;
                        break;
                    case GachaType.HYPER_GACHA:
                        gachaString = Localization.Get("HYPER_GACHA");
                        gachaItemLabel = "C_GACHA_HYPER";
                        imageToDisplay = MenuPopup_Notification.ImageToDisplayType.HGacha;
                        break;
                }

                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();

                // The title gets the upper-cased gacha name, and the description gets the name and
                // the gem price. Confirming spends gems, cancelling does nothing, and the last two
                // labels name the buy and cancel buttons.
                menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, string.Format(Localization.Get("NOT_ENOUGH_GACHA"), gachaString.ToUpper()), string.Format(Localization.Get("NOT_ENOUGH_GACHA_DESC"), gachaString, gemPrice), () =>
                {
                    Singleton<GameDataManager>.Instance.PlayerData.SpendGems(gemPrice, () =>
                    {
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

                        Price price = new Price();
                        // The price goes to BuyItem as a single gem amount for one unit of the
                        // gacha item.
                        price.Add("C_GEM", (uint)gemPrice);
                        Singleton<BelviniaManager>.Instance.BuyItem(gachaItemLabel, price, 1, () =>
                        {
							Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);
							MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            Debug.Log("Bought Item success");
                            AchievementsManager.Instance.AddValue("BuySuperGacha", 1);
                            AchievementsManager.Instance.CheckAchievement("ACHIEV_BUY_SUPER_GACHA");

                            // Re-enters the click handler with the same stack. If the player now
                            // holds a gacha of this type the draw proceeds; otherwise the purchase
                            // popup appears again.
                            OnGachaCardStackClicked(gachaCardStack);
                            AnalyticsEvent.Create("gacha purchase")
                            .SetParam("last_unlocked_level", GameDataManager.Instance.LastUnlockedLevelID)
                            .SetParam("token_type", gachaItemLabel)
                            .Send();
                        }, () =>
                        {
                            // On a failed purchase only the loading popup is removed.
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        });
                    });
                }, null, imageToDisplay, true, Localization.Get("BUY_WITH_GEMS"), Localization.Get("CANCEL"));
            }
        }
        else
        {
            Debug.LogWarning("gachaCardStack == null");
        }
    }

    /// <summary>
    /// Callback for the server draw. A null card releases the clicked stack, hides the overlays
    /// and shows the top bar again.
    /// </summary>
    protected void CardDataForGachaGot(CardData cardData)
    {
        // The loading popup from the click is removed first, whatever the outcome.
        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
  
        if (cardData != null)
        {
            cardDrawed = cardData;
            // Advances the tutorial by one step when it is waiting on the gacha.
            if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Gacha)
            {
                Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression ++;
            }

            // A result arriving while a draw coroutine runs is discarded and the selection
            // cleared, so the running draw keeps its own state.
            if (gachaCardDrawingCoroutine != null)
            {
                Debug.LogWarning("gachaCardDrawingCoroutine is not null");

                cardDrawed = null;
                gachaCardStackClicked = null;
            }
            else
            {
                gachaCardDrawingCoroutine = this.StartCoroutine(GachaCardDraw_Coroutine());
            }

			// Analytics are sent even when the result was discarded above.
			AnalyticsEvent.Create("Gacha")
				.SetParam("token_type",gachaType.ToString())
				.SetParam("cardID", cardData.StaticData.serialNumber.ToString())
				.Send();
        }
        else
        {
            // On failure the dark overlay is hidden at once without a fade, and resetAfterDraw
            // keeps the value set at click time.
            Debug.LogError("Couldn't get card");
            gachaCardStackClicked = null;
            MenuTopBar.ShowTopBar(true);
            if (null != MenuScreen_Gacha.instance.totalOverlay)
            {
                MenuScreen_Gacha.instance.totalOverlay.gameObject.SetActive(false);
            }
            darkerOverlayWhileDrawing.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The drawn card is reparented here and tweened to its centre while it flips.
    /// </summary>
    public RectTransform gachaCardDrawedHalfMoveDestination;
    /// <summary>
    /// Created on the first draw and then shared by all three panels, so a single detail card view
    /// is reused.
    /// </summary>
    public DetailCollectionCard gachaCardDrawedHighlightComponent;
    public GameObject DetailedCardPrefab;
    public RectTransform DetailedCardPlaceHolder;
    public TweenForUi gachaCardDrawedHighlightAnimation;

    /// <summary>
    /// Icon and label pairs per rarity; each label is written by AdaptAvailableCardsToDataValues
    /// and skipped when null.
    /// </summary>
    public RectTransform remainingCardCommonIcon;
    public Text remainingCardCommonLabel;

    public RectTransform remainingCardUncommonIcon;
    public Text remainingCardUncommonLabel;

    public RectTransform remainingCardRareIcon;
    public Text remainingCardRareLabel;

    public RectTransform remainingCardSuperRareIcon;
    public Text remainingCardSuperRareLabel;

    public RectTransform remainingCardUltraRareIcon;
    public Text remainingCardUltraRareLabel;

    public RectTransform remainingCardEpicIcon;
    public Text remainingCardEpicLabel;

    /// <summary>
    /// Temporary parent for newly dealt cards before their stack takes them.
    /// </summary>
    public RectTransform cardDistributionParent;

    protected GachaCardStack gachaCardStackClicked;
    protected Coroutine gachaCardDrawingCoroutine;
    /// <summary>
    /// The card returned by the draw; cleared when the draw finishes or is discarded.
    /// </summary>
    protected CardData cardDrawed;

    /// <summary>
    /// Guards InitIfNecessary so stacks spawn once until Init clears it.
    /// </summary>
    private bool initialized = false;

    [Header("Card Drawing Animation")]
    public float CARD_ANIMATION_TIME = 0.3f;
    public float WAIT_TIME_BETWEEN_CARDS = 0.03f;
    /// <summary>
    /// Duration of the drawn card's move-and-flip tween.
    /// </summary>
    public float CARD_DRAWN_ANIMATION_TIME = 0.2f;
    /// <summary>
    /// Delay after the reveal starts before the draw state clears and the validation hook is
    /// attached.
    /// </summary>
    public float CARD_DRAWN_NOTOUCH_DELAY = 0.3f;
    public float DARK_OVERLAY_CROSSFADE_TIME = 0.2f;
	public Image darkerOverlayWhileDrawing;

    public TweenForUi loadingVisualTween;

    public ParticlesCustomTrajectory gachaCurrencyEmitter;
    public RectTransform gachaCurrencyEmitter_StartPlaceholder;

    public ParticlesCustomTrajectory gemCurrencyEmitter;
    public RectTransform gemCurrencyEmitter_StartPlaceholder;

    /// <summary>
    /// Selects the gacha currency particles for the next draw; cleared when read.
    /// </summary>
    private bool buyWithGacha = false;
    private bool buyWithGem = false;

    /// <summary>
    /// Shows the drawn card in the highlight view and flies currency particles into the clicked
    /// stack. It then takes the top card, marks its slot '0' and flips it away, and after the
    /// no-touch delay releases the lock. PostGachaCardDraw then waits for the screen's validation
    /// event. When no currency flag is set, the state is cleared and PostGachaCardDraw runs at once
    /// without a reveal.
    /// </summary>
    protected IEnumerator GachaCardDraw_Coroutine()
    {
        if (this.gachaCardDrawedHighlightComponent != null)
            this.gachaCardDrawedHighlightComponent.CardData = this.cardDrawed;
        else
        {
            var cardDrawedObject = GameObject.Instantiate(DetailedCardPrefab);
            cardDrawedObject.transform.SetParent(this.DetailedCardPlaceHolder, false);

            this.gachaCardDrawedHighlightComponent = cardDrawedObject.GetComponent<DetailCollectionCard>();
            this.gachaCardDrawedHighlightComponent.HasInfoBox = false;
            MenuScreen_Gacha.instance.gachaHyper.gachaCardDrawedHighlightComponent = this.gachaCardDrawedHighlightComponent;
            MenuScreen_Gacha.instance.gachaSuper.gachaCardDrawedHighlightComponent = this.gachaCardDrawedHighlightComponent;
            MenuScreen_Gacha.instance.gachaNormal.gachaCardDrawedHighlightComponent = this.gachaCardDrawedHighlightComponent;


            this.gachaCardDrawedHighlightComponent.CardData = this.cardDrawed;
        }

        // Waits one frame so the highlight component applies its card data before the animation
        // begins.
        yield return null;

        bool validAction = false;
        int particleCount = 1;
        ParticlesCustomTrajectory currencyEmitter = null;
        RectTransform currencyEmitter_StartPlaceholder = null;

        if (buyWithGacha)
        {
            validAction = true;
            particleCount = 1;
            currencyEmitter = gachaCurrencyEmitter;
            currencyEmitter_StartPlaceholder = gachaCurrencyEmitter_StartPlaceholder;
            buyWithGacha = false;
        }
        else if (buyWithGem)
        {
            validAction = true;
            // Example: a cost of 50 gems gives 10 particles. A cost under 5 gives 0, which matches
            // neither emission branch, so nothing is emitted.
            particleCount = Singleton<GameDataManager>.Instance.PlayerData.GetGachaCostInGems(gachaType) / 5;
            currencyEmitter = gemCurrencyEmitter;
            currencyEmitter_StartPlaceholder = gemCurrencyEmitter_StartPlaceholder;
            buyWithGem = false;
        }
        else
        {
            validAction = false;
        }

        if (validAction)
        {
			if (currencyEmitter != null && currencyEmitter_StartPlaceholder != null)
            {
                // The particles are moved under the UI camera with reset local transform, and
                // their start and end points are placed over the currency icon and the clicked
                // stack.
                Camera uiCamera = GetComponentInParent<Camera>();// Get UI camera
				if (uiCamera != null)
				{
                    Transform particleSystemTransform = currencyEmitter.transform;
                    
                    Transform oldParent = particleSystemTransform.parent;
                    particleSystemTransform.SetParent(uiCamera.transform);//Parent the particles to UI camera
					particleSystemTransform.localPosition = Vector3.zero;
					particleSystemTransform.localEulerAngles = Vector3.zero;
					particleSystemTransform.localScale = Vector3.one;

					//OverlayPosition
					if (currencyEmitter.startPoint != null)
					{
                        NGUIMath.OverlayPosition(currencyEmitter.startPoint, currencyEmitter_StartPlaceholder);
					}
					if (currencyEmitter.endPoint != null)
					{
						NGUIMath.OverlayPosition(currencyEmitter.endPoint, gachaCardStackClicked.transform);
					}

                    if (currencyEmitter.particleSystemToUse != null)
                    {
                        ParticleSystem particles = currencyEmitter.particleSystemToUse;
						if (particleCount == 1)
						{
							particles.Emit(particleCount);
						}
						else if (particleCount > 1)
						{
							if (particles.emissionRate > 0)
							{
								// Example: 10 particles at an emission rate of 20 per second play
								// for 0.5 s; a rate of 0 falls back to a single burst.
								float particleAnimation = particleCount / particles.emissionRate;
								particles.Play();
								yield return new WaitForSeconds(particleAnimation);
								particles.Stop();
							}
							else
							{
								particles.Emit(particleCount);
							}
						}
                        // Waits one particle lifetime so the flight ends before the emitter goes
                        // back to its old parent.
                        yield return new WaitForSeconds(particles.startLifetime);
                    }

                    particleSystemTransform.SetParent(oldParent);//Revert the particles back to original parent
                }
            }

            // Takes the top card of the clicked stack; its gachaCardIndex names the grid slot to
            // disable.
            GachaCard gachaCard = gachaCardStackClicked.DrawGachaCardOnTop();
			if (gachaCard != null)
			{
				DisableGachaCardAt(gachaCard.gachaCardIndex);

                RectTransform gachaCardClickedRectTransform = gachaCard.GetComponent<RectTransform>();
                if (gachaCardClickedRectTransform != null)
                {
                    // worldPositionStays true keeps the card where it was on screen, so the tween
                    // starts from the stack.
                    gachaCardClickedRectTransform.SetParent(gachaCardDrawedHalfMoveDestination, true);

                    LeanTween.move(gachaCardClickedRectTransform, Vector2.zero, CARD_DRAWN_ANIMATION_TIME);
                    // Scaling x to 0 while moving turns the card edge-on, which looks like a flip.
                    LeanTween.scale(gachaCardClickedRectTransform, new Vector3(0.0f, 1.0f, 1.0f), CARD_DRAWN_ANIMATION_TIME);
                }

                yield return new WaitForSeconds(CARD_DRAWN_ANIMATION_TIME);

                // Tweens are cancelled before Destroy so none act on the removed object.
                LeanTween.cancel(gachaCard.gameObject);
                Destroy(gachaCard.gameObject);
			}

            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);

            if (gachaCardDrawedHighlightAnimation != null)
            {
                gachaCardDrawedHighlightAnimation.Animate();
            }

            // Stored so PostGachaCardDraw can stop the reveal if validation comes before it ends.
            cardDrawnAnimationCoroutine = this.StartCoroutine(GachaCardAnim_Coroutine());

            yield return new WaitForSeconds(CARD_DRAWN_NOTOUCH_DELAY);

            // Labels are updated after the slot was disabled, so the new counts show.
            AdaptAvailableCardsToDataValues();

            cardDrawed = null;
            gachaCardStackClicked = null;
            // Clearing these releases the click lock, while totalOverlay, enabled next, covers the
            // screen until validation.
            gachaCardDrawingCoroutine = null;

            if (null != MenuScreen_Gacha.instance.totalOverlay)
            {
                MenuScreen_Gacha.instance.totalOverlay.gameObject.SetActive(true);
            }

            // PostGachaCardDraw removes itself from this event, so it runs once per draw.
            MenuScreen_Gacha.instance.onCardDrawedValidation += PostGachaCardDraw;
        }
        else
        {
            cardDrawed = null;
            gachaCardStackClicked = null;
            gachaCardDrawingCoroutine = null;

            PostGachaCardDraw();
        }
    }

    /// <summary>
    /// The "#0" format always prints at least one digit, for example 0 becomes "0x" and 12 becomes
    /// "12x". Nothing is written when the manager or player data is missing.
    /// </summary>
    public void AdaptAvailableCardsToDataValues()
    {
        if (GameDataManager.Instance != null && GameDataManager.Instance.PlayerData != null)
        {
            PlayerData playerData = GameDataManager.Instance.PlayerData;

            if (null != remainingCardCommonLabel)
            {
                remainingCardCommonLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Common).ToString("#0") + "x";
            }

            if (null != remainingCardUncommonLabel)
            {
                remainingCardUncommonLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Uncommon).ToString("#0") + "x";
            }

            if (null != remainingCardRareLabel)
            {
                remainingCardRareLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Rare).ToString("#0") + "x";
            }

            if (null != remainingCardSuperRareLabel)
            {
                remainingCardSuperRareLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Super_Rare).ToString("#0") + "x";
            }

            if (null != remainingCardUltraRareLabel)
            {
                remainingCardUltraRareLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Ultra_Rare).ToString("#0") + "x";
            }

            if (null != remainingCardEpicLabel)
            {
                remainingCardEpicLabel.text = playerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, CardRarity.Epic).ToString("#0") + "x";
            }
        }
    }

    Coroutine cardDrawnAnimationCoroutine;

    /// <summary>
    /// Reveals the rarity over about 2 s: 0.3 s, then it spawns the rarity effect and sets the
    /// label; 1 s, then the label shows and tweens; 0.3 s, then a sound plays; 0.4 s, then the
    /// particles for the top rarities start. Stopping it early skips the remaining steps.
    /// </summary>
    private IEnumerator GachaCardAnim_Coroutine()
    {
        yield return new WaitForSeconds(0.3f);

        var rarity = this.gachaCardDrawedHighlightComponent.CardData.CardRarity;
        var fxPrefab = MenuScreen_Gacha.instance.GetGachaFx(rarity);

		fxGao = (GameObject)Instantiate(fxPrefab);

        bool playParticles = false;

        // Starts as the common key, so a rarity missing from the switch keeps the common text and
        // the previous font size.
        string rarityStr = "GACHA_CARD_COMMON";
        switch (rarity)
        {
            case CardRarity.Common:
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 60;
                break;
            case CardRarity.Uncommon:
                rarityStr = "GACHA_CARD_UNCOMMON";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 75;
                break;
            case CardRarity.Rare:
                rarityStr = "GACHA_CARD_RARE";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 80;
                break;
            case CardRarity.Super_Rare:
                rarityStr = "GACHA_CARD_SUPER_RARE";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 85;
                break;
            case CardRarity.Ultra_Rare:
                rarityStr = "GACHA_CARD_ULTRA_RARE";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 90;
                MenuScreen_Gacha.instance.RarityLabel.fontStyle = FontStyle.Bold;
                playParticles = true;
                break;
            case CardRarity.Epic:
                rarityStr = "GACHA_CARD_EPIC";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 100;
                MenuScreen_Gacha.instance.RarityLabel.fontStyle = FontStyle.Bold;
                playParticles = true;
                break;
            case CardRarity.Legendary:
                rarityStr = "GACHA_CARD_LEGEND";
                MenuScreen_Gacha.instance.RarityLabel.fontSize = 110;
                MenuScreen_Gacha.instance.RarityLabel.fontStyle = FontStyle.Bold;
                playParticles = true;
                break;
        }

        MenuScreen_Gacha.instance.RarityLabel.text = Localization.Get(rarityStr).ToUpper();

        yield return new WaitForSeconds(1f);
        MenuScreen_Gacha.instance.RarityLabel.gameObject.SetActive(true);

        var tween = MenuScreen_Gacha.instance.RarityLabel.transform.parent.GetComponent<TweenForUi>();
        tween.SetAtStart();
        tween.Animate();

        yield return new WaitForSeconds(.3f);

        // Epic and Legendary get the larger sound; the others get the point sound.
        if(rarity == CardRarity.Epic || rarity == CardRarity.Legendary)
        {
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.BigAchievement);
        }
        else
        {
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Point);
        }

        yield return new WaitForSeconds(0.4f);

        if (playParticles)
        {
            float width = MenuScreen_Gacha.instance.RarityLabel.preferredWidth;
            // Stretches the particle system to the label width, for example 420 gives a scale of
            // (420, 50, 0).
            MenuScreen_Gacha.instance.gachaParticleSystem.transform.localScale = new Vector3(width, 50, 0);
            MenuScreen_Gacha.instance.gachaParticleSystem.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stops the reveal, destroys its effect, hides the label and particles, detaches from the
    /// validation event and removes totalOverlay before fading out. It runs the same way whether
    /// the event or the draw coroutine calls it.
    /// </summary>
    protected void PostGachaCardDraw()
    {
        if (cardDrawnAnimationCoroutine != null)
            this.StopCoroutine(cardDrawnAnimationCoroutine);

        if (fxGao != null)
            Destroy(fxGao);

        MenuScreen_Gacha.instance.RarityLabel.gameObject.SetActive(false);
        MenuScreen_Gacha.instance.gachaParticleSystem.gameObject.SetActive(false);
        MenuScreen_Gacha.instance.onCardDrawedValidation -= PostGachaCardDraw;
        
        if (null != MenuScreen_Gacha.instance.totalOverlay)
        {
            MenuScreen_Gacha.instance.totalOverlay.gameObject.SetActive(false);
        }

        this.StartCoroutine(PostGachaCardDraw_Coroutine());
    }

    /// <summary>
    /// Shows the top bar, reverses the highlight and fades the dark overlay. After the fade it
    /// deactivates the overlay and, when the last card was drawn, rebuilds a full grid with an
    /// animated deal.
    /// </summary>
    protected IEnumerator PostGachaCardDraw_Coroutine()
    {
        MenuTopBar.ShowTopBar(true);

        if (gachaCardDrawedHighlightAnimation != null)
        {
            gachaCardDrawedHighlightAnimation.AnimateReversed();
        }

        if (darkerOverlayWhileDrawing != null)
        {
            darkerOverlayWhileDrawing.CrossFadeAlpha(0.0f, DARK_OVERLAY_CROSSFADE_TIME, false);
        }

        yield return new WaitForSeconds(DARK_OVERLAY_CROSSFADE_TIME);

        // Deactivated only after the fade time has passed, so the fade is visible.
        darkerOverlayWhileDrawing.gameObject.SetActive(false);

        if (resetAfterDraw)
        {
            for (int i = cardsContainerTransform.childCount - 1; i >= 0; i--)
            {
                Destroy(cardsContainerTransform.GetChild(i).gameObject);
            }
            // The length comes from the total after the draw, which player data may already have
            // refilled.
            GachaGridString = GenerateGridString(actualNumberofCards);
            // The false and true pair surrounds the deal; the coroutine already got instant false,
            // so only the final true persists.
            distributionAnimationDone = false;
            SpawnStacks();
            DisributeCards(false);
            distributionAnimationDone = true;
        }
    }

    #endregion
}
