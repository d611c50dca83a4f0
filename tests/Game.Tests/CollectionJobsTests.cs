using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TrialScenes;

/// <summary>
/// The jobs of the collection screen (deck, sorting, selling, training, evolution, card limit) for a
/// logged-in player at the hub, through the screen's buttons and the game's managers, saved to the
/// server stand-in; then the rules of CardData they rest on.
/// </summary>
public class CollectionJobsTests : IDisposable
{
	private readonly GameHarness game = GameHarness.StartAtHub();
	/// <summary>
	/// Only BuildCollectionScene sets this, and that runs only when OpenCollection loads the
	/// screen; any test that reads screen must call OpenCollection first.
	/// </summary>
	private CollectionSceneController screen;

	/// <summary>
	/// Lets the requests still in flight (achievement updates) end before the server stops: a late
	/// failure would reach the next test's game after the engine's reset.
	/// </summary>
	public void Dispose()
	{
		game.Frames(30);
		game.Dispose();
	}

	private static GameDataManager Data
	{
		get { return Singleton<GameDataManager>.Instance; }
	}

	private static BelviniaManager Server
	{
		get { return Singleton<BelviniaManager>.Instance; }
	}

	// ------------------------------------------------------------------ what the scene holds

	/// <summary>
	/// Fills the component's empty engine-typed inspector fields (objects, texts, images, buttons,
	/// placeholders, sprite arrays per rarity) with children, as the scene or prefab holds them.
	/// </summary>
	private static T Wire<T>(T component) where T : Component
	{
		// Only public instance fields are visited; non-public serialized fields keep whatever they
		// held.
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = f.FieldType;
			object value = f.GetValue(component);
			if (type == typeof(Sprite[]))
			{
				// Sprite arrays are always replaced with a new array of seven null sprites, even
				// when the component already had one.
				f.SetValue(component, new Sprite[7]);
			}
			else if (type == typeof(RectTransform[]))
			{
				// The array is filled in place, so it must already exist; its length decides how
				// many children are made, each named after the field plus its index, such as
				// "Slots0", "Slots1".
				RectTransform[] slots = (RectTransform[])value;
				for (int i = 0; i < slots.Length; i++)
				{
					slots[i] = Rect(f.Name + i, component.transform);
				}
			}
			else if (value == null && type == typeof(GameObject))
			{
				// Only null GameObject fields are filled, so anything set before Wire
				// (InfoBoxPrefab, ConfirmationPopup parents) is kept.
				f.SetValue(component, Rect(f.Name, component.transform).gameObject);
			}
			else if (value == null && typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly)
			{
				// A field typed Transform gets a RectTransform added in its place, so it sits in
				// the UI layout like the other children.
				f.SetValue(component, Rect(f.Name, component.transform).gameObject.AddComponent(type == typeof(Transform) ? typeof(RectTransform) : type));
			}
		}
		return component;
	}

	private static GameObject CardPrefab<T>() where T : CollectionCard
	{
		// The prefab is named after the card type, "CollectionCard" or "DetailCollectionCard".
		GameObject prefab = UiPrefab(typeof(T).Name);
		T card = prefab.AddComponent<T>();
		DetailCollectionCard detail = card as DetailCollectionCard;
		if (detail != null)
		{
			// EvoPointFull is a single Sprite, not an array or component, so Wire would leave it
			// null; it gets a 1 by 1 sprite with a centred pivot here.
			detail.EvoPointFull = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.one * 0.5f);
			GameObject infoBox = UiPrefab("Info box");
			// The info box is wired and assigned before Wire(detail), so that pass keeps it
			// instead of making a bare child for InfoBoxPrefab.
			Wire(infoBox.AddComponent<DetailViewCardInfoBox>());
			detail.InfoBoxPrefab = infoBox;
			Wire(detail);
			// Each rarity panel holds its evolution points, each with its fill.
			foreach (FieldInfo f in typeof(DetailCollectionCard).GetFields().Where(f => f.FieldType == typeof(GameObject) && !f.Name.EndsWith("Panel") && f.Name.StartsWith("Specific_")))
			{
				// This must run after Wire(detail): the Specific_ objects it reads are the
				// children Wire created, and before that GetValue would give null.
				for (int i = 1; i <= 4; i++)
				{
					// The inner Rect makes EvolvePoint_1 to EvolvePoint_4 under the rarity object,
					// and the outer one puts a "Fill" child under each point.
					Rect("Fill", Rect("EvolvePoint_" + i, ((GameObject)f.GetValue(detail)).transform));
				}
			}
		}
		// For a detail card this is a second Wire pass: fields already filled are kept, but any
		// Sprite[] field is replaced again with a new empty array.
		return Wire(card).gameObject;
	}

	private static GameObject DeckCardPrefab()
	{
		GameObject prefab = UiPrefab("Deck card");
		// One deck card prefab is shared by the deck, training and evolution views below.
		Wire(prefab.AddComponent<CollectionDeckCard>());
		return prefab;
	}

	private static TweenForUi Tween(string name, Transform parent)
	{
		TweenForUi tween = Ui<TweenForUi>(name, parent);
		// The tween's end point is a sibling under the same parent, named after the tween plus "
		// end".
		tween.endTransform = Rect(name + " end", parent);
		return tween;
	}

	private static CollectionViewPopulator Populator(string name, Transform parent, GameObject cell)
	{
		RectTransform view = Rect(name + " view", parent);
		// The view is sized 2000 by 500, and the scroll rect below scrolls only horizontally since
		// vertical is turned off.
		view.sizeDelta = new Vector2(2000f, 500f);
		CollectionViewPopulator populator = Ui<CollectionViewPopulator>(name, view);
		populator.scrollRect = populator.gameObject.AddComponent<ScrollRect>();
		populator.scrollRect.vertical = false;
		// Cell searches under this content object for the CollectionCard children the populator
		// creates from CellPrefab.
		populator.ContentPanel = Ui<GridLayoutGroup>("Content", populator.transform).gameObject;
		populator.CellPrefab = cell;
		return populator;
	}

	/// <summary>
	/// The collection screen's additive scene: the screen with its carousels, deck, training and
	/// evolution panels, the sort and card detail popups, and the anchors the training hides.
	/// </summary>
	private void BuildCollectionScene()
	{
		GameObject cell = CardPrefab<CollectionCard>();
		GameObject detail = CardPrefab<DetailCollectionCard>();
		GameObject deckCard = DeckCardPrefab();

		// A null parent makes the screen a root object; every other part of the scene is built
		// under its transform.
		screen = Ui<CollectionSceneController>("Collection", null);
		screen.screenName = MenuScreenType.CollectionMain;
		Transform root = screen.transform;
		screen.CardDetailPrefab = detail;
		screen.TitleLabel = Ui<Text>("Title", Rect("Title bar", root));
		screen.ViewPopulatorNormal = Populator("Carousel", root, cell);
		screen.ViewPopulatorCatalog = Populator("Catalog", root, cell);
		// The current populator starts as the carousel; Cell and the sort test read whichever one
		// is current when they run.
		screen.CrtViewPopulator = screen.ViewPopulatorNormal;
		screen.InfoBox = Wire(Ui<TeamViewCardInfoBox>("Info box", root));
		for (int i = 0; i < 6; i++)
		{
			// Six evolution point images are added to the info box's list, which Wire does not
			// fill.
			screen.InfoBox.LEvolutionPoint.Add(Ui<Image>("Evolution point", screen.InfoBox.transform).gameObject);
		}

		screen.DeckView = Ui<DeckView>("Deck", Rect("Deck panel", root));
		screen.DeckView.DeckCardPrefab = deckCard;
		// Four deck slots, indices 0 to 3; the deck test uses slot 2.
		screen.DeckView.playerDeckPlaceholders = Enumerable.Range(0, 4).Select(i => Rect("Slot " + i, screen.DeckView.transform)).ToList();

		screen.TrainingView = Ui<TrainingView>("Training", Rect("Training panel", root));
		screen.TrainingView.DeckCardPrefab = deckCard;
		TrainingAnimation training = Ui<TrainingAnimation>("Training animation", root);
		training.gameObject.AddComponent<TweenForUi>();
		training.cardsTween = Tween("Cards tween", training.transform);
		training.CardPrefab = cell;
		screen.TrainingView.TrainingAnimation = Wire(training);
		// Wire returns the view, so the ConfirmationPopup child it created can be hidden at once;
		// the Epic training test checks that it becomes active again.
		Wire(screen.TrainingView).ConfirmationPopup.SetActive(false);
		// The underlay was created by Wire(training) two steps earlier, so it exists by this point
		// and can be hidden.
		training.TrainingAnimationUnderlay.SetActive(false);

		screen.EvolutionView = Ui<EvolutionView>("Evolution", Rect("Evolution panel", root));
		screen.EvolutionView.DeckCardPrefab = deckCard;
		EvolutionAnimation evolution = Ui<EvolutionAnimation>("Evolution animation", root);
		evolution.DetailedCardPrefab = detail;
		evolution.EvolveAnimTween = Tween("Evolve tween", evolution.transform);
		evolution.SacrificeAnimTween = Tween("Sacrifice tween", evolution.transform);
		evolution.EvoAnimMask = Ui<Image>("White mask", evolution.transform).gameObject;
		evolution.LCardBgPrefab = Enumerable.Range(0, 4).Select(i => EngineLoop.Prefab("Card background " + i)).ToList();
		screen.EvolutionView.EvoAnim = Wire(evolution);
		Wire(screen.EvolutionView);

		TrainingResultOverlay overlay = Ui<TrainingResultOverlay>("Training result", root);
		overlay.LevelUpAnimTween = Tween("Level up", overlay.transform);
		overlay.LevelUpAnimTween.gameObject.AddComponent<Text>();
		screen.TrainingResultOverLay = Wire(overlay);
		// The screen is wired last, after every field set above, so only the fields still empty
		// get bare children.
		Wire(screen);

		MenuPopup_SortCards sort = Wire(Ui<MenuPopup_SortCards>("Sort popup", null));
		// popupName ties each popup to the loader of the same PopupType that OpenCollection
		// registers.
		sort.popupName = PopupType.SortCards;
		MenuPopup_CardDetail cardDetail = Ui<MenuPopup_CardDetail>("Card detail popup", null);
		cardDetail.popupName = PopupType.CardDetail;
		cardDetail.DetailedCardPrefab = detail;
		cardDetail.DetailedInfoBox = Wire(Ui<DetailViewCardInfoBox>("Detail info box", cardDetail.transform));

		Rect("UIs Bottom Anchor Collec", null);
		Rect("TopBarContainer", null);
	}

	/// <summary>
	/// Opens the collection screen from the hub; its popups get their loaders in the "Main" scene.
	/// </summary>
	private void OpenCollection()
	{
		// Loaders are added on each call; each test calls OpenCollection at most once, so no
		// PopupType gets two.
		foreach (PopupType popup in new[] { PopupType.SortCards, PopupType.CardDetail })
		{
			MenuPopupLoader loader = Ui<MenuPopupLoader>(popup + " loader", MenusPopupsManager.Instance.transform);
			loader.popupName = popup;
			MenusPopupsManager.Instance.menuPopupLoaders.Add(loader);
		}
		// BuildCollectionScene runs when the "CollectionMain_Additive" scene loads, so screen
		// exists only after the OpenScreen call below.
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.CollectionMain, "CollectionMain_Additive", BuildCollectionScene);
		game.OpenScreen(MenuScreenType.CollectionMain);
		// The assert shows the switch to the collection screen has ended by the time OpenScreen
		// returns.
		Assert.Equal(MenuScreenType.CollectionMain, game.Screens.ActualScreen);
	}

	// ------------------------------------------------------------------ the player's cards and coins

	private CardData GiveCard(int serial)
	{
		game.Await((ok, error) => Data.GiveCard(serial, "init", string.Empty, ok, error));
		// The new card is taken to be the last one in the collection once the server has answered.
		return Data.PlayerData.CardCollection.Last();
	}

	/// <summary>The player as the server holds it: the profile and inventory read back into a new PlayerData.</summary>
	private PlayerData Saved()
	{
		// Both reads are awaited before the profile and inventory are used, so each holds the
		// server's state after every earlier save.
		game.Await((ok, error) => Server.SynchronizeProfiles(ok, error));
		game.Await((ok, error) => Server.SynchronizeInventory(ok, error));
		// A new PlayerData, so what the assertions compare comes only from the server's profile
		// and inventory, not from the game's objects.
		PlayerData saved = new PlayerData();
		saved.LoadInfoFromServerProfile(Server.CurrentProfile);
		saved.LoadInfoFromServerInventory(Server.CurrentInventory);
		return saved;
	}

	/// <summary>The card's cell in the carousel or catalog on screen.</summary>
	private CollectionCard Cell(CardData card)
	{
		// First throws when no cell shows the card, for example a card that was already sold or
		// was not given to the player.
		return screen.CrtViewPopulator.ContentPanel.GetComponentsInChildren<CollectionCard>().First(c => c.CardData == card);
	}

	/// <summary>How many of the card the server counts in the player's collection (after Saved).</summary>
	private static int OnServer(int serial)
	{
		int count;
		// The server keys the collection by serial number as a string; a missing key counts as 0,
		// as for a sold card 55.
		return Server.CurrentProfile.properties.read_only.card_collection.TryGetValue(serial.ToString(), out count) ? count : 0;
	}

	/// <summary>
	/// Taps the card's cell. The tests press the next button in the same frame: the layout stand-in
	/// places no cells, so the carousel's snap would end on its first card and change the current one.
	/// </summary>
	private void Tap(CardData card)
	{
		Cell(card).OnClick();
	}

	private static CardData Card(int serial, int level = 0, int evolutions = 0)
	{
		// The card is built from static data alone and never added to PlayerData, so the rule
		// tests change neither the collection nor the server.
		CardData card = new CardData(Data.GetCardStaticDataFromSerialNumber(serial));
		// Level and evolutions are set directly, without AddExperience, so a test can start a card
		// at any level.
		card.trainingLevel = level;
		card.evolutionLevel = evolutions;
		return card;
	}

	private bool Idle()
	{
		// Used as the wait condition after jobs that show a popup; true only once no popup is
		// current.
		return MenusPopupsManager.Instance.CurrentMenuPopup() == null;
	}

	// ------------------------------------------------------------------ the jobs

	[Fact]
	public void DeckBuildingPutsACardInASlotTakesTheOldOneOutAndSavesTheDeckWithTheFriendSlot()
	{
		CardData rider = GiveCard(40);
		// The friend card is put in the deck without being added to the collection; the saved
		// checks below expect it in the deck only.
		CardData friend = new CardData(Data.GetCardStaticDataFromSerialNumber(70));
		Data.SetCardAtIndexInDeck(friend, CardData.FRIEND_INDEX);
		OpenCollection();
		// Slot 2's card is kept so the test can check that it left the deck but stayed in the
		// collection.
		CardData old = Data.PlayerData.Deck.Cards[2];

		Tap(rider);
		screen.ChangeCardButtonClicked();
		screen.DeckView.DeckCardList[2].OnClick();
		Assert.True(game.RunUntil(Idle));

		Assert.Same(rider, Data.PlayerData.Deck.Cards[2]);
		Assert.Equal(2, rider.indexInDeck);
		Assert.Equal(CardData.NOT_IN_DECK_INDEX, old.indexInDeck);
		Assert.Same(rider, screen.DeckView.DeckCardList[2].CardData);
		Assert.Equal(CollectionSceneController.MenuStateType.COLLECTION_NORMAL_VIEW, screen.menuStateType);
		PlayerData saved = Saved();
		Assert.Equal(40, saved.Deck.Cards[2].StaticData.serialNumber);
		// Four starting cards plus the rider; the card replaced in slot 2 is still one of them.
		Assert.Equal(5, saved.CardCollection.Count);
		Assert.Same(old.StaticData, saved.CardCollection.Single(c => c.indexInDeck == CardData.NOT_IN_DECK_INDEX).StaticData);
		Assert.Equal(70, saved.Deck.Cards[CardData.FRIEND_INDEX].StaticData.serialNumber);
		Assert.DoesNotContain(saved.CardCollection, c => c.StaticData.serialNumber == 70);
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void SortPopupSortsTheCollectionByEachOfItsSortsBothWays()
	{
		foreach (int serial in new[] { 33, 57, 68, 76, 79 })
		{
			// serial % 7 gives the XP values 5, 1, 5, 6 and 2, so the XP sort has a tie to keep.
			GiveCard(serial).experience = serial % 7;
		}
		OpenCollection();
		var sorts = new (Action<MenuPopup_SortCards> press, Func<CardData, int> key)[]
		{
			(p => p.SortByRarity(), c => (int)c.CardRarity),
			(p => p.SortByXP(), c => c.experience),
			(p => p.SortByTotalStats(), c => c.GetTotalStatsValue()),
			(p => p.SortByClimber(), c => c.GetTrueStat(CardData.StatType.CLIMBER)),
			(p => p.SortBySprinter(), c => c.GetTrueStat(CardData.StatType.SPRINTER)),
			(p => p.SortByWheeler(), c => c.GetTrueStat(CardData.StatType.ROULEUR)),
			(p => p.SortByAdventurer(), c => c.GetTrueStat(CardData.StatType.BAROUDEUR)),
		};
		foreach (var sort in sorts)
		{
			foreach (bool up in new[] { true, false })
			{
				screen.OnPressOpenSortingPopup();
				Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() is MenuPopup_SortCards));
				MenuPopup_SortCards popup = (MenuPopup_SortCards)MenusPopupsManager.Instance.CurrentMenuPopup();
				game.Frames(1);
				sort.press(popup);
				if (up)
				{
					popup.ToggleSortingUp();
				}
				else
				{
					popup.ToggleSortingDown();
				}
				popup.ApplySortingValues();
				Assert.True(game.RunUntil(Idle));

				List<int> keys = screen.CrtViewPopulator.dataList.Cast<CardData>().Select(sort.key).ToList();
				// Only the order of the keys is checked, so cards with equal keys, such as the two
				// with 5 XP, may come in either order.
				Assert.Equal(up ? keys.OrderBy(k => k) : keys.OrderByDescending(k => k), keys);
				Assert.Equal(up, screen.IsSortingUp);
				// Nine cards: the four starting ones plus the five given above.
				Assert.Equal(9, keys.Count);
			}
		}
		// The screen keeps the last sort pressed, and Adventurer is the last entry in the list.
		Assert.Equal(CollectionSceneController.SortingValue.Adventurer, screen.CrtSortingValue);
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void SellingACardAddsItsCoinsRemovesItAndSavesTheCollection()
	{
		CardData rider = GiveCard(55);
		OpenCollection();

		Tap(rider);
		screen.SellCardButtonClicked();
		Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() is MenuPopup_Notification));
		((MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup()).YesButtonClick();
		Assert.True(game.RunUntil(() => Idle() && !Data.PlayerData.CardCollection.Contains(rider)));

		// The player starts with 500 coins; selling this card adds 80.
		Assert.Equal(500u + 80u, Data.PlayerData.GetCoinsCount());
		Assert.DoesNotContain(rider, screen.CrtViewPopulator.dataList.Cast<CardData>());
		PlayerData saved = Saved();
		Assert.Equal(580u, saved.GetCoinsCount());
		// Back to the four starting cards once the sold one is removed.
		Assert.Equal(4, saved.CardCollection.Count);
		Assert.DoesNotContain(saved.CardCollection, c => c.StaticData.serialNumber == 55);
		Assert.Equal(0, OnServer(55));
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void TrainingSpendsCoinsForTheSacrificedCardsXpAndRaisesTheLevel()
	{
		CardData rider = GiveCard(1);
		CardData[] sacrifices = { GiveCard(40), GiveCard(55) };
		OpenCollection();

		Tap(rider);
		screen.TrainingButtonClicked();
		foreach (CardData sacrifice in sacrifices)
		{
			Tap(sacrifice);
		}
		// 80 + 160 coins for the Uncommon and the Rare, twice the 40 + 80 XP they give, as in the
		// cost theory's training column.
		Assert.Equal("240", screen.TrainingCost.text);
		screen.TrainingView.TrainButtonClicked();
		Assert.True(game.RunUntil(() => Idle() && rider.trainingLevel > 0 && MenusScreensManager.Instance.ScreenCanvasGroup.interactable));

		// 40 + 80 XP from an Uncommon and a Rare: level 1 (50 XP) with 70 XP toward level 2.
		Assert.Equal(1, rider.trainingLevel);
		// Level 2 needs 50 * (1 + 1) = 100 XP, so the 70 left after level 1 stays as experience.
		Assert.Equal(70, rider.experience);
		Assert.Equal("(+1)", screen.TrainingResultOverLay.Lvl.text);
		Assert.Equal(500u - 240u, Data.PlayerData.GetCoinsCount());
		// After training the screen returns to the zoomed view of the trained card.
		Assert.Equal(CollectionSceneController.MenuStateType.COLLECTION_ZOOMED_VIEW, screen.menuStateType);
		PlayerData saved = Saved();
		Assert.Equal(260u, saved.GetCoinsCount());
		Assert.Equal(5, saved.CardCollection.Count);
		// The two sacrifices are gone from the server's count of the collection.
		Assert.Equal(new[] { 0, 0 }, new[] { OnServer(40), OnServer(55) });
		CardData trained = saved.CardCollection.Single(c => c.trainingLevel > 0);
		Assert.Equal(new[] { 1, 1, 70 }, new[] { trained.StaticData.serialNumber, trained.trainingLevel, trained.experience });
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void EvolutionMergesTwoCardsOfARarityIntoTheEvolvedCardForItsCoins()
	{
		CardData rider = GiveCard(40);
		CardData sacrifice = GiveCard(45);
		OpenCollection();

		Tap(rider);
		screen.EvolutionButtonClicked();
		game.Frames(1);
		// The view is switched a frame after the evolution view opens; the cell and popup steps
		// below run in the view it switches to.
		screen.OnPressChangeViewButton();
		// A long press opens the card detail popup for the sacrifice, and the check reads its
		// nationality label before the popup is closed.
		Cell(sacrifice).OnLongPress();
		Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() is MenuPopup_CardDetail));
		MenuPopup_CardDetail detail = (MenuPopup_CardDetail)MenusPopupsManager.Instance.CurrentMenuPopup();
		Assert.Equal(sacrifice.Nationality, detail.DetailedInfoBox.NationalityLabel.text);
		detail.ClosePopup();
		Assert.True(game.RunUntil(Idle));
		Tap(sacrifice);
		Assert.True(screen.EvolveButton.interactable);
		// 500 coins for an Uncommon's evolution, which is all the player's starting coins.
		Assert.Equal("500", screen.EvolutionCost.text);
		screen.EvolveButtonClicked();
		Assert.True(game.RunUntil(() => Idle() && Data.PlayerData.CardCollection.Exists(c => c.evolutionLevel == 1) && MenusScreensManager.Instance.ScreenCanvasGroup.interactable));

		CardData evolved = Data.PlayerData.CardCollection.Single(c => c.evolutionLevel == 1);
		Assert.DoesNotContain(rider, Data.PlayerData.CardCollection);
		Assert.DoesNotContain(sacrifice, Data.PlayerData.CardCollection);
		Assert.Same(rider.StaticData, evolved.StaticData);
		Assert.Equal(CardRarity.Rare, evolved.CardRarity);
		// 500 - 500 = 0 coins left.
		Assert.Equal(0u, Data.PlayerData.GetCoinsCount());
		PlayerData saved = Saved();
		Assert.Equal(0u, saved.GetCoinsCount());
		Assert.Equal(5, saved.CardCollection.Count);
		Assert.Equal(evolved.ToServerString(), saved.CardCollection.Single(c => c.evolutionLevel == 1).ToServerString());
		Assert.DoesNotContain(saved.CardCollection, c => c.StaticData.serialNumber == 45);
		// The evolved card keeps serial 40, so the server counts one 40 and no 45.
		Assert.Equal(new[] { 1, 0 }, new[] { OnServer(40), OnServer(45) });
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void AFullCollectionShowsTheCardLimitPopupWhichOpensTheCollection()
	{
		Assert.False(Data.IsAtCardLimit());
		// Cards with serial 1 are given until the collection reaches the economy's card limit.
		while (Data.PlayerData.CardCollection.Count < Data.EconomyData.CardLimit)
		{
			GiveCard(1);
		}
		OpenCollection();
		// The card limit popup is current once the hub is opened again from the collection screen.
		game.OpenScreen(MenuScreenType.HubMain);

		Assert.True(Data.IsAtCardLimit());
		MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
		Assert.Equal("Team full", popup.Title.text);
		popup.YesButtonClick();
		// Yes on the popup opens the collection screen.
		Assert.True(game.Shown(MenuScreenType.CollectionMain));
		Assert.Empty(game.Exceptions);
	}

	[Fact]
	public void TrainingWithoutEnoughCoinsOffersCoinsForGemsAndTrainsOnceBought()
	{
		CardData rider = GiveCard(1);
		CardData epic = GiveCard(79);
		// Ten gems is exactly the price the coin offer asks for below.
		game.Await((ok, error) => Server.AddGemToInventory(10, ok, error));
		OpenCollection();

		Tap(rider);
		screen.TrainingButtonClicked();
		Tap(epic);
		screen.TrainingView.TrainButtonClicked();
		// An Epic sacrifice asks first; 640 XP costs 1280 coins, more than the 500 the player has.
		Assert.True(screen.TrainingView.ConfirmationPopup.activeSelf);
		screen.TrainingView.TrainingConfirmed();
		Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() is MenuPopup_Notification));
		MenuPopup_Notification offer = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
		Assert.Equal("Not enough coins", offer.Title.text);
		Assert.Equal("Buy 1000 coins for 10 gems?", offer.Message.text);
		// Before the offer is accepted, neither the sacrifice nor the coins have been spent.
		Assert.Contains(epic, Data.PlayerData.CardCollection);
		Assert.Equal(500u, Data.PlayerData.GetCoinsCount());

		offer.YesButtonClick();
		Assert.True(game.RunUntil(() => Idle() && rider.trainingLevel > 0 && MenusScreensManager.Instance.ScreenCanvasGroup.interactable));
		// 500 + 1000 bought - 1280 for training = 220, and the 10 gems are all spent.
		Assert.Equal(500u + 1000u - 1280u, Data.PlayerData.GetCoinsCount());
		Assert.Equal(0u, Data.PlayerData.GetGemsCount());
		Assert.DoesNotContain(epic, Data.PlayerData.CardCollection);
		Assert.Equal(220u, Saved().GetCoinsCount());
		Assert.Empty(game.Exceptions);
	}

	// ------------------------------------------------------------------ the rules

	[Theory]
	[InlineData(1, 0, 0, 54)]   // a Common at level 0: its minimum
	[InlineData(1, 5, 0, 81)]   // halfway to the Common maximum (10): + floor(54 * 0.5)
	[InlineData(1, 10, 0, 108)] // at the maximum: twice the minimum
	[InlineData(36, 5, 0, 86)]  // an Uncommon (maximum 15): 65 + floor(65 * 5 / 15)
	[InlineData(36, 5, 1, 81)]  // evolved to its maximum, it counts as Rare (maximum 20): 65 + floor(65 / 4)
	public void TrueStatGrowsFromTheMinimumToTwiceItOverTheRaritysLevels(int serial, int level, int evolutions, int sprint)
	{
		CardData card = Card(serial, level, evolutions);
		Assert.Equal(sprint, card.GetTrueStat(CardData.StatType.SPRINTER));
		// The level-zero stat is the card's minimum, whatever its training level.
		Assert.Equal(card.minStatSprinter, card.GetStatAtLevelZero(CardData.StatType.SPRINTER));
	}

	[Theory]
	[InlineData(0, 0, 49, 0, 49)]      // short of level 1 (50 XP)
	[InlineData(0, 0, 50, 1, 0)]       // exactly level 1
	[InlineData(2, 30, 300, 3, 180)]   // 150 + 30 + 300 = 480 XP: level 3 (300 XP) and 180 toward level 4 (200)
	[InlineData(9, 0, 10000, 10, 0)]   // capped at the Common maximum, the rest dropped
	public void XpNeededPerLevelSetsTheLevelUpToTheRaritysMaximum(int level, int xp, int gained, int newLevel, int newXp)
	{
		CardData card = Card(1, level);
		card.experience = xp;
		card.AddExperience(gained);
		Assert.Equal(newLevel, card.trainingLevel);
		Assert.Equal(newXp, card.experience);
		// Checks the XP table at the new level: 50 * (level + 1), for example 200 at level 3,
		// which gives the row with 180 XP toward level 4.
		Assert.Equal(50 * (newLevel + 1), CardData.GetXPNeededForNextLevel(newLevel));
	}

	[Theory]
	[InlineData(1, 2, 30, 0, 110)] // half of 180 XP, plus 20 for a Common
	[InlineData(40, 0, 0, 0, 40)]  // an Uncommon's base
	[InlineData(40, 0, 0, 1, 60)]  // once evolved
	[InlineData(79, 0, 0, 0, 640)] // an Epic's base
	public void ASacrificeGrantsHalfItsXpPlusItsRaritysBase(int serial, int level, int xp, int evolutions, int granted)
	{
		CardData card = Card(serial, level, evolutions);
		card.experience = xp;
		// The static and instance forms must give the same amount.
		Assert.Equal(granted, CardData.GetXPGranted(card));
		Assert.Equal(granted, card.GetXPGranted());
	}

	[Fact]
	public void AMaxedCardOrOneWithoutSpareCardsCannotBeTrained()
	{
		CardData rider = GiveCard(1);
		// A lone serial-1 card has nothing to sacrifice; the starting deck card already has other
		// cards beside it.
		Assert.False(rider.CanBeTrained());
		Assert.True(Data.PlayerData.Deck.Cards[0].CanBeTrained());
		GiveCard(2);
		Assert.True(rider.CanBeTrained());
		// At the Common maximum, level 10 per the stat theory, training is refused again.
		rider.trainingLevel = CardData.GetMaxTrainingLevelForRarity(CardRarity.Common);
		Assert.False(rider.CanBeTrained());
	}

	[Theory]
	[InlineData(40, 0, 0, -1, 45, -1, 59)] // 46 * 1.2 + 5% of each card's 46
	[InlineData(40, 15, 0, -1, 45, 1, 66)] // the first card at its maximum gives 10% of its 92; the deck slot stays
	[InlineData(55, 0, 1, 2, 60, -1, 79)]  // a Rare's second evolution: 53 * 1.4 + 5% of each 53; the deck slot stays
	public void EvolutionStatsAreTheBaseStatRaisedPlusAShareOfBothCards(int serial1, int level1, int evolutions1, int deck1, int serial2, int deck2, int sprint)
	{
		CardData first = Card(serial1, level1, evolutions1);
		first.indexInDeck = deck1;
		CardData second = Card(serial2);
		second.indexInDeck = deck2;
		CardData evolved = CardData.GetEvolvedCard(first, second);
		Assert.Equal(sprint, evolved.minStatSprinter);
		Assert.Same(first.StaticData, evolved.StaticData);
		// Level and XP start again at 0; the deck index is the larger of the two, so a card in
		// slot 1 or 2 wins over -1.
		Assert.Equal(new[] { evolutions1 + 1, 0, 0, Math.Max(deck1, deck2) }, new[] { evolved.evolutionLevel, evolved.trainingLevel, evolved.experience, evolved.indexInDeck });
	}

	[Fact]
	public void CardsThatCannotEvolveAreRefused()
	{
		CardData common = GiveCard(1);
		CardData uncommon = GiveCard(40);
		Assert.False(common.CanBeEvolved());
		Assert.False(uncommon.CanBeEvolved());
		// Commons never evolve, even with a second Common as partner.
		Assert.Null(CardData.GetEvolvedCard(common, Card(2)));
		// An Uncommon with a Rare partner is refused: the rarities differ.
		Assert.Null(CardData.GetEvolvedCard(uncommon, Card(55)));
		// An evolved Uncommon counts as Rare, so a plain Uncommon partner is refused.
		Assert.Null(CardData.GetEvolvedCard(Card(40, 0, 1), Card(45)));
		CardData inDeck = Card(45);
		inDeck.indexInDeck = 0;
		uncommon.indexInDeck = 1;
		// Refused when both cards are in the deck.
		Assert.Null(CardData.GetEvolvedCard(uncommon, inDeck));
		uncommon.indexInDeck = CardData.NOT_IN_DECK_INDEX;
		GiveCard(45);
		// A second card 45 in the collection gives the Uncommon a partner, so it can evolve.
		Assert.True(uncommon.CanBeEvolved());
	}

	[Theory]
	[InlineData(40, "500", "80")]    // Uncommon
	[InlineData(55, "1000", "160")]  // Rare
	[InlineData(68, "2000", "320")]  // Super Rare
	[InlineData(76, "4000", "640")]  // Ultra Rare
	[InlineData(79, "8000", "1280")] // Epic
	public void EvolutionAndTrainingCostCoinsByRarity(int serial, string evolutionCost, string trainingCost)
	{
		// The screen is needed for the cost labels; the card is never given to the player.
		OpenCollection();
		CardData card = Card(serial);
		screen.EvolutionView.SetCardToEvolve(card);
		Assert.Equal(evolutionCost, screen.EvolutionCost.text);
		// The training cost is read by sacrificing the card onto the first deck card.
		screen.TrainingView.SetCardToEvolve(Data.PlayerData.Deck.Cards[0]);
		card.Selected = true;
		screen.TrainingView.SetCardToSacrifice(card);
		Assert.Equal(trainingCost, screen.TrainingCost.text);
	}
}
