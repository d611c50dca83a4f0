/*
 * Drives the Gacha and Shop screens from a player at the hub, and checks each draw and purchase
 * against both the local PlayerData and what the server returns after a new synchronisation. Each
 * test builds its screen's additive scene on demand: OpenGacha and OpenShop register a loader that
 * builds the UI through Wire, which fills named public fields by reflection, and store the built
 * screen in the gacha or shop field. State is read in two places: Box reads the live local
 * composition, while ServerBox and ServerInventory first await the server's answer and then read
 * what the game stored from it. Notification reads whatever popup is on top, so it turns null once
 * that popup closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Belvinia.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TrialScenes;

/// <summary>
/// The jobs of the Gacha and Shop screens, from a logged-in player at the hub, against the server
/// stand-in and the billing stand-in (which answers unpaid unless a test's own call says otherwise).
/// </summary>
public class GachaShopJobsTests
{
	/// <summary>
	/// Order matters: Labels and the status test index these names by position and cast the
	/// position to CardRarity, and each name also builds a panel field name such as
	/// remainingCardRareLabel.
	/// </summary>
	private static readonly string[] Rarities = { "Common", "Uncommon", "Rare", "SuperRare", "UltraRare", "Epic" };

	/// <summary>
	/// Assigned by the loader lambdas only when the screen's scene is built, so they stay null
	/// until OpenGacha or OpenShop runs; xUnit gives each test its own instance.
	/// </summary>
	private MenuScreen_Gacha gacha;
	private MenuScreen_Shop shop;

	private static PlayerData Player { get { return Singleton<GameDataManager>.Instance.PlayerData; } }

	private static BelviniaManager Online { get { return Singleton<BelviniaManager>.Instance; } }

	/// <summary>
	/// Null both when no popup is shown and when the top popup is of another type, because of the
	/// as cast.
	/// </summary>
	private static MenuPopup_Notification Notification { get { return MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_Notification; } }

	// ---- What the screens' additive scenes hold ----

	/// <summary>Gives each named inspector field of the component a child object holding what the field refers to.</summary>
	private static void Wire(Component owner, params string[] fields)
	{
		foreach (string name in fields)
		{
			// GetField without binding flags finds public fields only; a misspelled name leaves
			// field null, and the line below then throws while the scene is being built.
			FieldInfo field = owner.GetType().GetField(name);
			GameObject go = Rect(name, owner.transform).gameObject;
			// A GameObject field receives the child itself; any other field type is added to the
			// child as a component, and that component is stored.
			field.SetValue(owner, field.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(field.FieldType));
		}
	}

	private static T Prefab<T>(string name) where T : Component
	{
		return UiPrefab(name).AddComponent<T>();
	}

	/// <summary>The Gacha screen: its three panels with their grids and labels, the tier buttons and the drawn card's reveal.</summary>
	private MenuScreen_Gacha BuildGacha()
	{
		MenuScreen_Gacha screen = Ui<MenuScreen_Gacha>("Gacha", null);
		screen.screenName = MenuScreenType.Gacha;
		Wire(screen, "totalOverlay", "NormalButton", "SuperButton", "HyperButton", "switchToNormal", "switchToSuper", "switchToHyper", "gachaParticleSystem",
			"gachaNormalNotificationCountLabel", "gachaSuperNotificationCountLabel", "gachaHyperNotificationCountLabel", "newCardCountNotificationTween", "newCardGachaNotificationCountLabel");
		// Hidden at build; the tests read this overlay as shown while a drawn card is revealed and
		// hidden while the panel is idle (see OpenGacha and TapStack).
		screen.totalOverlay.gameObject.SetActive(false);
		screen.RarityLabel = Ui<Text>("Rarity label", Ui<TweenForUi>("Rarity", screen.transform).transform);
		for (int i = 0; i < 5; i++)
		{
			screen.LGachaFX.Add(EngineLoop.Prefab("Gacha FX " + i));
		}
		GachaCardStack stack = Prefab<GachaCardStack>("Gacha card stack");
		stack.cardsParent = (RectTransform)stack.transform;
		GachaCard back = Prefab<GachaCard>("Gacha card back");
		DetailCollectionCard detail = Prefab<DetailCollectionCard>("Detailed card");
		Wire(detail, "SprinterStat", "ClimberStat", "RouleurStat", "BaroudeurStat", "FamilyIcon");
		// Seven rarity codes get Specific_ fields here, one more than Rarities lists.
		foreach (string rarity in new[] { "C", "UC", "R", "SR", "UR", "E", "L" })
		{
			Wire(detail, "Specific_" + rarity, "Specific_" + rarity + "_BottomPanel", "Specific_" + rarity + "_NameText");
		}
		// All four family sprite fields share one array of seven null sprites.
		detail.FamilyOffroadImage = detail.FamilyPolyvalentImage = detail.FamilySpecialistImage = detail.FamilyTechnicImage = new Sprite[7];
		// Every panel shares the same stack, card back and detail prefabs; only its gachaType and
		// its own wired children differ.
		Func<GachaType, GachaPanel> panel = type =>
		{
			GachaPanel p = Ui<GachaPanel>(type.ToString(), screen.transform);
			p.gachaType = type;
			p.gachaCardStackPrefab = stack.gameObject;
			p.gachaCardBackPrefab = back.gameObject;
			p.DetailedCardPrefab = detail.gameObject;
			Wire(p, "gachaCostInGemsLabel", "cardsContainerTransform", "cardDistributionParent", "darkerOverlayWhileDrawing", "DetailedCardPlaceHolder");
			// Adds remainingCardCommonLabel through remainingCardEpicLabel, which Labels reads
			// back by the same names.
			Wire(p, Rarities.Select(r => "remainingCard" + r + "Label").ToArray());
			return p;
		};
		screen.gachaNormal = panel(GachaType.NORMAL_GACHA);
		screen.gachaSuper = panel(GachaType.SUPER_GACHA);
		screen.gachaHyper = panel(GachaType.HYPER_GACHA);
		return screen;
	}

	/// <summary>The Shop screen: the daily offer's prefab and place, and the list of shop cells.</summary>
	private MenuScreen_Shop BuildShop()
	{
		MenuScreen_Shop screen = Ui<MenuScreen_Shop>("Shop", null);
		screen.screenName = MenuScreenType.Shop;
		screen.DailyOfferContainer = Rect("Daily offer", screen.transform);
		DailyOfferView offer = Prefab<DailyOfferView>("Daily offer view");
		Wire(offer, "CoinsAmount", "GemsAmount", "GachaAmount", "GachaImage");
		// A distinct sprite object, so the starter-pack test can check by reference that the
		// offer's gacha image uses it.
		offer.SGacha = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		offer.IAPCost = Ui<Text>("Price", Ui<Button>("Buy", offer.transform).transform);
		screen.DailyOfferViewPrefab = offer.gameObject;

		RectTransform view = Rect("View", screen.transform);
		view.sizeDelta = new Vector2(800, 300);
		ShopViewPopulator list = Ui<ShopViewPopulator>("List", view);
		list.scrollRect = list.gameObject.AddComponent<ScrollRect>();
		// Horizontal scrolling only: the 200 by 300 cells are laid out across the 800 by 300 view.
		list.scrollRect.vertical = false;
		list.ContentPanel = Ui<GridLayoutGroup>("Content", list.transform).gameObject;
		list.ContentPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(200, 300);
		ShopIAPView cell = Prefab<ShopIAPView>("Shop cell");
		Wire(cell, "IAPQuantity", "IAPCost", "GemCost", "IAPFreePercentText", "IAPThumbUp", "IAPTypeImage", "IAPSizeImage", "GemCostIcon");
		// Gems and Coins share one array of five null sprites.
		cell.Gems = cell.Coins = new Sprite[5];
		list.CellPrefab = cell.gameObject;
		screen.ShopViewPopulator = list;
		return screen;
	}

	// ---- Steps of the jobs ----

	/// <summary>A reward given through the game's own call (as messages, tournaments and daily rewards give them).</summary>
	private static void Reward(GameHarness game, RewardType type, int amount)
	{
		// Awaits the claim's completion callback, so the next step sees the reward already
		// applied.
		game.Await(done => Singleton<GameDataManager>.Instance.ClaimReward(type, amount, -1, string.Empty, done));
	}

	/// <summary>The player's inventory as the server holds it, read again through the game.</summary>
	private static Inventory.ItemsCollection ServerInventory(GameHarness game)
	{
		game.Await(done => Online.SynchronizeInventory(done));
		// Returns the collection the game keeps, which later synchronisations refresh, not a
		// snapshot.
		return Online.CurrentInventory;
	}

	private static uint Count(Inventory.ItemsCollection items, string label)
	{
		// A label the server does not list counts as zero, for example a gacha token never bought.
		return items.ContainsKey(label) ? items[label] : 0u;
	}

	/// <summary>The cards left by rarity in a gacha, as the server tells them now.</summary>
	private static int[] ServerBox(GameHarness game, GachaType type)
	{
		// The status call refreshes the composition arrays that Box reads; the clone keeps this
		// answer fixed for later comparisons.
		game.Await(done => Online.GetGachaStatus(type, done, null));
		return (int[])Box(type).Clone();
	}

	private static int[] Box(GachaType type)
	{
		// Any type other than normal or super falls through to hyper.
		return type == GachaType.NORMAL_GACHA ? Player.NormalGachaComposition : type == GachaType.SUPER_GACHA ? Player.SuperGachaComposition : Player.HyperGachaComposition;
	}

	private static GachaPanel Panel(MenuScreen_Gacha screen, GachaType type)
	{
		return type == GachaType.NORMAL_GACHA ? screen.gachaNormal : type == GachaType.SUPER_GACHA ? screen.gachaSuper : screen.gachaHyper;
	}

	private static string[] Labels(GachaPanel panel)
	{
		return Rarities.Select(r => ((Text)typeof(GachaPanel).GetField("remainingCard" + r + "Label").GetValue(panel)).text).ToArray();
	}

	/// <summary>Opens the Gacha screen from the hub and waits until its grid is dealt.</summary>
	private void OpenGacha(GameHarness game)
	{
		// The loader is registered on every open, so its lambda assigns this instance's gacha
		// field when the scene loads.
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.Gacha, "Gacha_Additive", () => gacha = BuildGacha());
		game.OpenScreen(MenuScreenType.Gacha);
		// The overlay goes inactive once dealing ends; the tests treat it as the screen's busy
		// sign.
		Assert.True(game.RunUntil(() => !gacha.totalOverlay.gameObject.activeSelf));
	}

	private void OpenShop(GameHarness game)
	{
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.Shop, "Shop_Additive", () => shop = BuildShop());
		game.OpenScreen(MenuScreenType.Shop);
	}

	private ShopIAPView[] ShopCells()
	{
		return shop.ShopViewPopulator.ContentPanel.GetComponentsInChildren<ShopIAPView>();
	}

	/// <summary>Taps a stack of the shown panel's grid; true once the drawn card is revealed and waits for the player.</summary>
	private bool TapStack(GameHarness game, GachaType type)
	{
		// Always taps the first stack in the grid; an empty grid makes the index throw.
		Panel(gacha, type).cardsContainerTransform.GetComponentsInChildren<GachaCardStack>()[0].CardStackClicked();
		// A false result means no reveal within the bound, as when a notification asks for tokens
		// or gems instead.
		return game.RunUntil(() => gacha.totalOverlay.gameObject.activeSelf, 1000);
	}

	/// <summary>The player taps the revealed card away; the panel is ready for the next draw.</summary>
	private void Validate(GameHarness game, GachaType type)
	{
		gacha.CardDrawedValidation();
		Assert.True(game.RunUntil(() => !Panel(gacha, type).darkerOverlayWhileDrawing.gameObject.activeSelf));
	}

	/// <summary>The card the last draw added to the player's collection.</summary>
	private static CardData NewCard(List<CardData> before)
	{
		// Except is a set difference, so the collection must gain exactly one card that was not in
		// before, or Single throws.
		return Player.CardCollection.Except(before).Single();
	}

	// ---- The jobs ----

	[Fact]
	public void GachaStatusOfTheThreeTypesIsShownAsRemainingCardsByRarityInTheSharesOfTheirDropRates()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			OpenGacha(game);
			GachaData rates = Singleton<GameDataManager>.Instance.gachaData;
			// Enum.GetValues visits every GachaType, switching panels and waiting for each grid to
			// be dealt.
			foreach (GachaType type in Enum.GetValues(typeof(GachaType)))
			{
				gacha.ChangeGachaToType(type);
				Assert.True(game.RunUntil(() => !gacha.totalOverlay.gameObject.activeSelf));
				GachaPanel panel = Panel(gacha, type);
				Assert.True(panel.gameObject.activeSelf);
				// Each label is the drop rate as a percent, rounded to even, plus x: a rate of
				// 0.255 gives Math.Round(25.5) = 26, shown as 26x.
				string[] expected = Enumerable.Range(0, Rarities.Length).Select(r => Math.Round(rates.GetGachaDropRateData(type, (CardRarity)r) * 100) + "x").ToArray();
				Assert.Equal(expected, Labels(panel));
				// A full grid deals 100 cards.
				Assert.Equal(100, panel.cardsContainerTransform.GetComponentsInChildren<GachaCard>().Length);
				// The clone fixes what the screen shows before ServerBox refreshes the live array,
				// so the comparison proves the server agrees.
				int[] shown = (int[])Box(type).Clone();
				Assert.Equal(shown, ServerBox(game, type));
			}
		}
	}

	[Theory]
	[InlineData(GachaType.NORMAL_GACHA, RewardType.NormalGacha)]
	[InlineData(GachaType.SUPER_GACHA, RewardType.SuperGacha)]
	[InlineData(GachaType.HYPER_GACHA, RewardType.HyperGacha)]
	public void ADrawWithATokenSpendsItAndAddsACardOfARarityOfThatGachaWhoseCountIsLowered(GachaType type, RewardType token)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Reward(game, token, 1);
			OpenGacha(game);
			Assert.True(Panel(gacha, type).gameObject.activeSelf);
			// The field name is built from the token: NormalGacha becomes Normal, giving
			// gachaNormalNotificationCountLabel.
			Text tokens = (Text)typeof(MenuScreen_Gacha).GetField("gacha" + token.ToString().Replace("Gacha", "") + "NotificationCountLabel").GetValue(gacha);
			Assert.Equal("1", tokens.text);
			int[] box = (int[])Box(type).Clone();
			List<CardData> before = new List<CardData>(Player.CardCollection);

			Assert.True(TapStack(game, type));
			CardData card = NewCard(before);
			int rarity = (int)card.CardRarity;
			Assert.True(Singleton<GameDataManager>.Instance.gachaData.GetGachaDropRateData(type, card.CardRarity) > 0f);
			// The drawn card's rarity count drops by one, and the local array, the server's answer
			// and the panel's label must all show it.
			box[rarity]--;
			Assert.Equal(box, Box(type));
			Assert.Equal(box, ServerBox(game, type));
			Assert.Equal(box[rarity] + "x", Labels(Panel(gacha, type))[rarity]);
			Assert.Same(card, Panel(gacha, type).gachaCardDrawedHighlightComponent.CardData);
			Validate(game, type);
			Assert.Equal("0", tokens.text);
			Assert.Equal(0, Player.GetGachaCount(type));
			// NORMAL_GACHA split at '_' gives NORMAL, so the server label read is C_GACHA_NORMAL.
			Assert.Equal(0u, Count(ServerInventory(game), "C_GACHA_" + type.ToString().Split('_')[0]));

			// Saved: the collection on the server holds the drawn card.
			game.Await(done => Online.SynchronizeProfiles(done));
			// Each collection entry is cut after its first underscore, so an entry like S_rest is
			// compared as S_; an entry with no underscore becomes an empty string.
			Assert.Contains(card.StaticData.serialNumber + "_", Online.GetPlayerCardCollectionString().Split(';').Select(c => c.Substring(0, c.IndexOf('_') + 1)));
		}
	}

	[Fact]
	public void ADrawWithoutATokenBuysOneWithGemsThroughATransactionAndDraws()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Reward(game, RewardType.HardCurrency, 7);
			OpenGacha(game);
			int[] box = (int[])Box(GachaType.NORMAL_GACHA).Clone();
			List<CardData> before = new List<CardData>(Player.CardCollection);

			// With no token the tap opens the buy notice instead of a reveal, so TapStack returns
			// false.
			Assert.False(TapStack(game, GachaType.NORMAL_GACHA));
			Assert.Equal(Localization.Get("NOT_ENOUGH_GACHA").Replace("{0}", Localization.Get("NORMAL_GACHA").ToUpper()), Notification.Title.text);
			Notification.YesButtonClick();
			// Yes buys the token with gems and goes on to draw, so the reveal follows without a
			// second tap.
			Assert.True(game.RunUntil(() => gacha.totalOverlay.gameObject.activeSelf));

			CardData card = NewCard(before);
			box[(int)card.CardRarity]--;
			Assert.Equal(box, ServerBox(game, GachaType.NORMAL_GACHA));
			Validate(game, GachaType.NORMAL_GACHA);
			// 7 gems were granted and 2 are left, so buying the token took 5, and the token itself
			// is used up by the draw.
			Assert.Equal(2u, Player.GetGemsCount());
			Inventory.ItemsCollection inventory = ServerInventory(game);
			Assert.Equal(2u, Count(inventory, "C_GEM"));
			Assert.Equal(0u, Count(inventory, "C_GACHA_NORMAL"));
		}
	}

	[Fact]
	public void AGachaResetRefillsItsBoxAndDealsTheGridAgain()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Reward(game, RewardType.NormalGacha, 1);
			game.Await(done => Singleton<GameDataManager>.Instance.GetCardDataForGacha(GachaType.NORMAL_GACHA, card => done()));
			// One card drawn outside the screen leaves 99 of the 100 in the box; Where skips
			// non-positive counts.
			Assert.Equal(99, Box(GachaType.NORMAL_GACHA).Where(n => n > 0).Sum());
			OpenGacha(game);
			GachaPanel panel = gacha.gachaNormal;
			// The grid is dealt from the box, so it shows the same 99.
			Assert.Equal(99, panel.cardsContainerTransform.GetComponentsInChildren<GachaCard>().Length);

			panel.ResetGachaGridButtonClicked();
			Assert.Equal(Localization.Get("RESET_GRID"), Notification.Title.text);
			Notification.YesButtonClick();
			Assert.True(game.RunUntil(() => gacha.totalOverlay.gameObject.activeSelf));
			// The overlay shows while the new grid is dealt and hides when dealing ends; both
			// waits are needed to reach the end.
			Assert.True(game.RunUntil(() => !gacha.totalOverlay.gameObject.activeSelf));

			int[] shown = (int[])Box(GachaType.NORMAL_GACHA).Clone();
			Assert.Equal(100, shown.Where(n => n > 0).Sum());
			Assert.Equal(shown, ServerBox(game, GachaType.NORMAL_GACHA));
			Assert.Equal(100, panel.cardsContainerTransform.GetComponentsInChildren<GachaCard>().Length);
			// One '1' for each of the 100 grid positions after the reset.
			Assert.Equal(new string('1', 100), panel.GachaGridString);
		}
	}

	[Fact]
	public void AShopPackageBoughtWithGemsDebitsThemAndCreditsItsItemsAndOneTooDearIsRefused()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Reward(game, RewardType.HardCurrency, 12);
			OpenShop(game);
			ShopIAPView[] packs = ShopCells();
			// The three gem-priced packs, cheapest first.
			Assert.Equal(new[] { "5", "30", "100" }, packs.Select(c => c.GemCost.text));

			packs[0].BuyClicked();
			Assert.Equal(Localization.Get("BUY_WITH_GEMS"), Notification.Title.text);
			Notification.YesButtonClick();
			Assert.True(game.RunUntil(() => Notification != null && Notification.Title.text == Localization.Get("IAP_SUCCESS_TITLE")));
			Notification.CancelClick();
			// 12 gems minus the first pack's 5 leaves 7, and the pack adds one normal gacha token.
			Assert.Equal(7u, Player.GetGemsCount());
			Assert.Equal(1, Player.GetGachaCount(GachaType.NORMAL_GACHA));
			// The game's copy matches before any synchronisation, and the server's matches after
			// one.
			Assert.Equal(new uint[] { 7, 1 }, new[] { Count(Online.CurrentInventory, "C_GEM"), Count(Online.CurrentInventory, "C_GACHA_NORMAL") });
			Inventory.ItemsCollection inventory = ServerInventory(game);
			Assert.Equal(new uint[] { 7, 1 }, new[] { Count(inventory, "C_GEM"), Count(inventory, "C_GACHA_NORMAL") });

			packs[1].BuyClicked();
			// Yes leads straight to the shortage notice, read in the same frame without waiting.
			Notification.YesButtonClick();
			Assert.Equal(Localization.Get("NOT_ENOUGH_GEM"), Notification.Title.text);
			Notification.CancelClick();
			game.Frames(10);
			inventory = ServerInventory(game);
			// The refused pack takes no gems and gives no super token on the server.
			Assert.Equal(new uint[] { 7, 0 }, new[] { Count(inventory, "C_GEM"), Count(inventory, "C_GACHA_SUPER") });
			Assert.Equal(7u, Player.GetGemsCount());
		}
	}

	[Fact]
	public void GemsBoughtWithRealMoneyAreNotPaidByTheStoreSoTheGameShowsItsFailureAndCreditsNothing()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			OpenShop(game);
			shop.GemButtonClicked();
			ShopIAPView[] gems = ShopCells();
			// Each cell shows its package's first AddedValues quantity, in package order.
			Assert.Equal(IAPManager.Instance.GetGemsPackages().Select(p => p.AddedValues[0].quantity.ToString()), gems.Select(c => c.IAPQuantity.text));
			Assert.True(gems[0].IAPCost.gameObject.activeSelf);

			gems[0].BuyClicked();
			// No completed purchase was queued, so the store's answer is a failure; nothing is
			// credited locally or on the server.
			Assert.True(game.RunUntil(() => Notification != null));
			Assert.Equal(Localization.Get("IAP_FAILED_TITLE"), Notification.Title.text);
			Assert.Equal(0u, Player.GetGemsCount());
			Assert.Equal(0u, Count(ServerInventory(game), "C_GEM"));
		}
	}

	[Fact]
	public void TheStarterPackIsTheDailyOfferShownFromTheIAPPackagesAndBoughtFromTheInventory()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			OpenShop(game);
			DailyOfferView offer = shop.DailyOfferContainer.GetComponentInChildren<DailyOfferView>();
			IAPPackage pack = IAPManager.Instance.GetDailyDealPackage();
			// Builds "x " and the quantity for a label; Single throws if the package lists the
			// label twice or not at all.
			Func<string, string> amount = label => "x " + pack.AddedValues.Single(v => v.item_label == label).quantity;
			Assert.Equal(new[] { amount("C_GOLD"), amount("C_GEM"), amount("C_GACHA_SUPER") }, new[] { offer.CoinsAmount.text, offer.GemsAmount.text, offer.GachaAmount.text });
			Assert.Same(offer.SGacha, offer.GachaImage.sprite);
			Assert.Equal(Localization.Get("ONLY") + "\n" + IAPManager.Instance.IAPPackageDictionary[pack].price, offer.IAPCost.text);

			// The store takes the payment only through the billing stand-in's test entry.
			GoogleIAB.CompleteNextPurchaseForTests("{\"productId\":\"" + pack.StoreID.ToLower() + "\"}", "signature");
			offer.BuyClicked();
			Assert.True(game.RunUntil(() => Notification != null && Notification.Title.text == Localization.Get("IAP_SUCCESS_TITLE")));
			Notification.CancelClick();
			Assert.Equal(Localization.Get("BOUGHT"), offer.IAPCost.text);
			Assert.False(offer.IAPCost.transform.parent.GetComponent<Button>().interactable);
			Assert.Equal(50u, Player.GetGemsCount());
			Inventory.ItemsCollection inventory = ServerInventory(game);
			// I_STARTER_PACK in the server's inventory sits beside the credited gold, gems and
			// super token.
			Assert.Equal(new uint[] { 5500, 50, 1, 1 }, new[] { "C_GOLD", "C_GEM", "C_GACHA_SUPER", "I_STARTER_PACK" }.Select(l => Count(inventory, l)));

			game.OpenScreen(MenuScreenType.HubMain);
			game.OpenScreen(MenuScreenType.Shop);
			offer = shop.DailyOfferContainer.GetComponentInChildren<DailyOfferView>();
			// Read again after leaving and reopening the shop, the offer still shows BOUGHT.
			Assert.Equal(Localization.Get("BOUGHT"), offer.IAPCost.text);
		}
	}

	// ---- The rules they rest on ----

	[Fact]
	public void GemPricesOfTheGachasAndOfTheShopPacksComeFromTheEconomy()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			OpenGacha(game);
			int[] costs = Singleton<GameDataManager>.Instance.EconomyData.GachaCosts;
			// GachaCosts are read in normal, super, hyper order against the three panels' labels.
			Assert.Equal(costs.Select(c => c + "x"), new[] { gacha.gachaNormal, gacha.gachaSuper, gacha.gachaHyper }.Select(p => p.gachaCostInGemsLabel.text));

			game.OpenScreen(MenuScreenType.HubMain);
			OpenShop(game);
			ShopIAPView[] packs = ShopCells();
			// The gem-priced packs cost the same three amounts as the gachas.
			Assert.Equal(costs.Select(c => c.ToString()), packs.Select(c => c.GemCost.text));
			Assert.All(packs, c => Assert.False(c.IAPFreePercentText.gameObject.activeSelf));
			shop.CoinButtonClicked();
			ShopIAPView[] coins = ShopCells();
			Assert.Equal(new[] { "1000", "5000", "12000" }, coins.Select(c => c.IAPQuantity.text));
			Assert.Equal(new[] { "10", "45", "100" }, coins.Select(c => c.GemCost.text));
			// The free percentages agree with the first pack's rate of 100 coins per gem: 45 gems
			// buy 4500, so 5000 is about 11% free; 100 gems buy 10000, so 12000 is 20% free.
			Assert.Equal(new[] { false, true, true }, coins.Select(c => c.IAPFreePercentText.gameObject.activeSelf));
			Assert.Equal(new[] { "11%", "20%" }, coins.Skip(1).Select(c => c.IAPFreePercentText.text.Replace(Localization.Get("FREE"), "")));
		}
	}

	[Theory]
	[InlineData(GachaType.NORMAL_GACHA, 0, 100)]
	[InlineData(GachaType.SUPER_GACHA, 2, 100)]
	[InlineData(GachaType.HYPER_GACHA, 0, 240)]
	public void WhenGemsAreShortTheGameOffersTheSmallestGemPackageAboveTheShortfallAndBuysNothing(GachaType type, int gems, int offered)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Reward(game, RewardType.HardCurrency, gems);
			OpenGacha(game);
			gacha.ChangeGachaToType(type);
			Assert.True(game.RunUntil(() => !gacha.totalOverlay.gameObject.activeSelf));

			Assert.False(TapStack(game, type));
			// Yes on the missing-token notice leads to the gem shortage notice.
			Notification.YesButtonClick();
			// Hyper costs 100 and the player has none, so the shortfall is 100, yet 240 is
			// offered: the 100-gem package does not count as above it.
			IAPPackage package = IAPManager.Instance.GetGemsPackages().Single(p => p.AddedValues[0].quantity == offered);
			Assert.Equal(Localization.Get("NOT_ENOUGH_GEM"), Notification.Title.text);
			Assert.Equal(string.Format(Localization.Get("NOT_ENOUGH_GEM_DESC"), offered, IAPManager.Instance.IAPPackageDictionary[package].price), Notification.Message.text);
			Notification.CancelClick();
			game.Frames(10);
			Inventory.ItemsCollection inventory = ServerInventory(game);
			Assert.Equal(new uint[] { (uint)gems, 0 }, new[] { Count(inventory, "C_GEM"), Count(inventory, "C_GACHA_" + type.ToString().Split('_')[0]) });
			// Nothing was drawn, so the box still holds all 100 cards.
			Assert.Equal(100, Box(type).Where(n => n > 0).Sum());
		}
	}
}
