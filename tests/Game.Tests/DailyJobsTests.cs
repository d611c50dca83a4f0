using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The daily jobs of a logged-in player against the server stand-in: the daily reward that the hub
/// offers, coupons, the messages inbox, and energy, coins and gems spent and refilled.
/// </summary>
public class DailyJobsTests
{
	private static PlayerData Player { get { return GameDataManager.Instance.PlayerData; } }

	private static EconomyStaticData Economy { get { return GameDataManager.Instance.EconomyData; } }

	private static MenuScreen_HubMain Hub { get { return Object.FindObjectOfType<MenuScreen_HubMain>(); } }

	private static MenuPopup_DailyReward DailyReward
	{
		get { return (MenuPopup_DailyReward)MenusPopupsManager.Instance.menuPopupLoaders.Find(l => l.popupName == PopupType.DailyReward).Popup; }
	}

	// ---------------------------------------------------------------- scenes

	/// <summary>
	/// A player at the hub, with the scenes of the screens these jobs go through: Messages, RedeemCoupon
	/// and a plain TrialGameplay, and the DailyReward popup that the hub pushes.
	/// </summary>
	private static GameHarness Start()
	{
		GameHarness game = GameHarness.StartAtHub();
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.MessageMain, "MessageMain_Additive", BuildMessages);
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.RedeemCoupon, "RedeemCoupon_Additive", BuildRedeemCoupon);
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.TrialGameplay, "TrialGameplay_Additive");
		AddDailyRewardPopup();
		return game;
	}

	/// <summary>The Messages screen's scene: the list of message rows and the daily offer's place.</summary>
	private static void BuildMessages()
	{
		MenuScreen_Messages screen = BootScene.Add<MenuScreen_Messages>("Messages", null);
		screen.screenName = MenuScreenType.MessageMain;
		RectTransform listRect = BootScene.Add<RectTransform>("List", screen.transform);
		listRect.sizeDelta = new Vector2(600f, 800f);
		MessagesViewPopulator list = listRect.gameObject.AddComponent<MessagesViewPopulator>();
		list.scrollRect = list.gameObject.AddComponent<ScrollRect>();
		list.scrollRect.horizontal = false;
		RectTransform content = BootScene.Add<RectTransform>("Content", list.transform);
		content.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(600f, 100f);
		list.ContentPanel = content.gameObject;
		GameObject row = TrialScenes.UiPrefab("Message row");
		MessageView view = row.AddComponent<MessageView>();
		view.Message = BootScene.Add<Text>("Message", row.transform);
		view.Title = BootScene.Add<Text>("Title", row.transform);
		view.ReadButtonText = BootScene.Add<Text>("Read", row.transform);
		view.MessageImage = BootScene.Add<Image>("Image", row.transform);
		list.CellPrefab = row;
		screen.MessagesViewPopulator = list;
		GameObject offer = TrialScenes.UiPrefab("Daily offer");
		DailyOfferView offerView = offer.AddComponent<DailyOfferView>();
		offerView.CoinsAmount = BootScene.Add<Text>("Coins", offer.transform);
		offerView.GemsAmount = BootScene.Add<Text>("Gems", offer.transform);
		offerView.GachaAmount = BootScene.Add<Text>("Gachas", offer.transform);
		offerView.GachaImage = BootScene.Add<Image>("Gacha", offer.transform);
		offerView.IAPCost = BootScene.Add<Text>("Cost", BootScene.Add<Button>("Buy", offer.transform).transform);
		screen.DailyOfferViewPrefab = offer;
		screen.DailyOfferContainer = BootScene.Add<RectTransform>("Daily offer place", screen.transform);
	}

	private static void BuildRedeemCoupon()
	{
		MenuScreen_RedeemCoupon screen = BootScene.Add<MenuScreen_RedeemCoupon>("RedeemCoupon", null);
		screen.screenName = MenuScreenType.RedeemCoupon;
		screen.CouponText = BootScene.Add<Text>("Code", screen.transform);
		screen.ErrorText = BootScene.Add<Text>("Error", screen.transform);
	}

	/// <summary>
	/// The DailyReward popup with its loader: seven slot lines stacked from botOffSet, the middle one
	/// under the arrow at y = 0.
	/// </summary>
	private static void AddDailyRewardPopup()
	{
		MenuPopup_DailyReward popup = BootScene.AddPopup<MenuPopup_DailyReward>(MenusPopupsManager.Instance, PopupType.DailyReward);
		Transform p = popup.transform;
		popup.RankValueText = BootScene.Add<Text>("Rank", p);
		popup.BadgeImage = BootScene.Add<Image>("Badge", p);
		popup.BadgeSprites = new Sprite[0];
		popup.SpinButton = BootScene.Add<Button>("Spin", p);
		popup.CloseButton = BootScene.Add<Button>("Close", p).gameObject;
		popup.CloseButton.SetActive(false);
		popup.ArrowAnimator = BootScene.Add<Animator>("Arrow", p);
		popup.SparkEffect = BootScene.Add<ParticleSystem>("Sparks", p);
		popup.SlotsContainer = BootScene.Add<RectTransform>("Slots", p);
		popup.botOffSet = -3 * popup.prefabHeight;
		GameObject line = TrialScenes.UiPrefab("DailyRewardLine");
		DailyRewardLine rewardLine = line.AddComponent<DailyRewardLine>();
		rewardLine.RewardImage = BootScene.Add<Image>("Image", line.transform);
		rewardLine.RewardCount = BootScene.Add<TMPro.TextMeshProUGUI>("Count", line.transform);
		popup.LinePrefab = line;
	}

	// ---------------------------------------------------------------- steps

	/// <summary>Leaves the hub for the messages and comes back: the hub's checks run one second after it shows.</summary>
	private static void BackToHub(GameHarness game)
	{
		game.OpenScreen(MenuScreenType.MessageMain);
		game.OpenScreen(MenuScreenType.HubMain);
		game.Frames(100);
	}

	/// <summary>The spin button, then the reels run until they stop on the drawn reward; returns the line under the arrow.</summary>
	private static DailyRewardLine Spin(GameHarness game, MenuPopup_DailyReward popup)
	{
		popup.RewardClicked();
		Assert.True(game.RunUntil(() => popup.CloseButton.activeSelf));
		// The reels then snap the winning line onto the arrow in one second.
		game.Frames(60);
		return popup.SlotLines.OrderBy(l => Math.Abs(((RectTransform)l.transform).anchoredPosition.y)).First().GetComponent<DailyRewardLine>();
	}

	private static long Count(RewardType type)
	{
		switch (type)
		{
			case RewardType.SoftCurrency: return Player.GetCoinsCount();
			case RewardType.HardCurrency: return Player.GetGemsCount();
			case RewardType.NormalGacha: return Player.GetGachaCount(GachaType.NORMAL_GACHA);
			case RewardType.SuperGacha: return Player.GetGachaCount(GachaType.SUPER_GACHA);
			default: return Player.GetGachaCount(GachaType.HYPER_GACHA);
		}
	}

	private static Dictionary<RewardType, long> Counts()
	{
		return new[] { RewardType.SoftCurrency, RewardType.HardCurrency, RewardType.NormalGacha, RewardType.SuperGacha, RewardType.HyperGacha }.ToDictionary(t => t, Count);
	}

	/// <summary>Only the reward's own count went up, by its amount.</summary>
	private static void AssertOnlyGiven(Dictionary<RewardType, long> before, EconomyStaticData.DailyReward reward)
	{
		foreach (KeyValuePair<RewardType, long> count in before)
		{
			Assert.Equal(count.Value + (count.Key == reward.Type ? reward.Amount : 0), Count(count.Key));
		}
	}

	/// <summary>The hub's play button; the race opens once its energy is spent, and the player comes back to the hub.</summary>
	private static void Play(GameHarness game)
	{
		Hub.ContinueRacingButtonClicked();
		Assert.True(game.Shown(MenuScreenType.TrialGameplay));
		game.OpenScreen(MenuScreenType.HubMain);
	}

	private static MenuScreen_RedeemCoupon OpenCoupons(GameHarness game)
	{
		game.OpenScreen(MenuScreenType.MessageMain);
		Object.FindObjectOfType<MenuScreen_Messages>().CouponButtonClicked();
		Assert.True(game.Shown(MenuScreenType.RedeemCoupon));
		return Object.FindObjectOfType<MenuScreen_RedeemCoupon>();
	}

	private static string Redeem(GameHarness game, MenuScreen_RedeemCoupon screen, string code)
	{
		screen.CouponText.text = code;
		screen.ValidateCoupon();
		game.Frames(10);
		return screen.ErrorText.text;
	}

	/// <summary>
	/// Ends the session and logs in again with the saved anonymous account: none saved makes a new
	/// player, whose name is typed when the game asks for it (the last name typed is forgotten first).
	/// </summary>
	private static void LogInAs(GameHarness game, string login, string password, string newPlayerName)
	{
		SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AnonymousLogin, login);
		SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.AnonymousPassword, password);
		GameDataManager.Instance.LoginName = string.Empty;
		BelviniaManager.Instance.EndSession();
		Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.Login));
		game.LogIn(newPlayerName);
	}

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void TheHubOffersTheDailyRewardOncePerServerDayAndTheSpinClaimsIt()
	{
		using (GameHarness game = Start())
		{
			MenuPopup_DailyReward popup = DailyReward;
			// The hub holds its daily checks back until the tutorial reaches the shop.
			Player.TutorialProgression = (int)PlayerData.TutorialState.Shop;
			BackToHub(game);
			Assert.False(popup.gameObject.activeSelf);

			ServerTime.Update(ServerTime.Now.Date.AddDays(1).AddHours(12));
			BackToHub(game);
			Assert.True(popup.gameObject.activeSelf);
			Dictionary<RewardType, long> before = Counts();
			DailyRewardLine shown = Spin(game, popup);

			EconomyStaticData.DailyReward reward = Economy.RanksDailyReward[0].DailyRewards[shown.RewardIndex];
			Assert.Equal(reward.Amount + " x ", shown.RewardCount.text);
			AssertOnlyGiven(before, reward);
			DateTime claimed = Player.LastDailyRewardTime;
			Assert.Equal(ServerTime.Now.Date, claimed.Date);
			game.Await(done => BelviniaManager.Instance.SynchronizeProfiles(done));
			Assert.Equal(claimed, DateTime.ParseExact((string)BelviniaManager.Instance.CurrentProfile.properties["DailyReward"], "O", CultureInfo.InvariantCulture));

			popup.OkClicked();
			game.Frames(50);
			ServerTime.Update(ServerTime.Now.AddHours(6));
			BackToHub(game);
			Assert.False(popup.gameObject.activeSelf);
			Assert.Null(MenusPopupsManager.Instance.CurrentMenuPopup());
		}
	}

	[Fact]
	public void CouponCodesThatTheCheckRefusesEndAtItsMessageAndGiveNothing()
	{
		using (GameHarness game = Start())
		{
			MenuScreen_RedeemCoupon screen = OpenCoupons(game);
			Dictionary<RewardType, long> before = Counts();
			DateTime lastCoupon = Player.LastDailyCouponTime;

			foreach (string code in new[] { string.Empty, "00000" })
			{
				Assert.Equal(Localization.Get("INVALID_COUPON"), Redeem(game, screen, code));
			}
			AssertOnlyGiven(before, new EconomyStaticData.DailyReward());
			Assert.Equal(lastCoupon, Player.LastDailyCouponTime);
			Assert.Null(MenusPopupsManager.Instance.CurrentMenuPopup());
		}
	}

	[Fact]
	public void AMessageSentToAnotherPlayerArrivesInItsInboxAndReadingItClaimsItsReward()
	{
		using (GameHarness game = Start())
		{
			string recipient = BelviniaManager.Instance.CurrentProfile.id;
			string login = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin, null);
			string password = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousPassword, null);

			// A second player, on a device with no saved account, thanks the first with coins as the
			// end of a race does for a favourite friend.
			LogInAs(game, string.Empty, string.Empty, "Sender");
			Assert.NotEqual(recipient, BelviniaManager.Instance.CurrentProfile.id);
			BelviniaMessageData gift = new BelviniaMessageData();
			gift.Message = string.Empty;
			gift.Sender = Player.playerName;
			gift.RewardAmount = 300;
			gift.RewardType = RewardType.SoftCurrency;
			gift.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.Reward;
			game.Await(done => BelviniaManager.Instance.SendBelviniaMessage(gift, recipient, done));

			LogInAs(game, login, password, null);
			Assert.Equal(recipient, BelviniaManager.Instance.CurrentProfile.id);
			game.OpenScreen(MenuScreenType.MessageMain);
			Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			MessageView row = Object.FindObjectsOfType<MessageView>().Single();
			Assert.Contains("SENDER", row.Message.text);
			Assert.Equal(Localization.Get("COLLECT"), row.ReadButtonText.text);

			uint coins = Player.GetCoinsCount();
			row.ReadButtonClicked();
			Assert.True(game.RunUntil(() => GameDataManager.Instance.Messages.Count == 0 && MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			Assert.Equal(coins + 300, Player.GetCoinsCount());
			Assert.Equal(2, Object.FindObjectsOfType<MessageView>().Count(v => v.MessageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.DefaultMessage));
			List<BelviniaMessageData> unread = null;
			BelviniaManager.Instance.GetMyMessages(list => unread = list);
			Assert.True(game.RunUntil(() => unread != null));
			Assert.Empty(unread);

			// A friend's challenge read during a tournament: the player declines to leave it, and
			// the reading ends with the challenge kept in the list.
			BelviniaMessageData challenge = new BelviniaMessageData();
			challenge.Sender = "Friend";
			challenge.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.OvertakeNotification;
			GameDataManager.Instance.LocalMessages.Add(challenge);
			GameDataManager.Instance.TournamentPlayed = GameDataManager.Instance.TournamentsList[0];
			MenuScreen_Messages.Instance.ReadAllMessages();
			Assert.True(game.RunUntil(() => BootScene.ErrorShown));
			BootScene.Notification.CancelClick();
			Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() == null && Object.FindObjectsOfType<MessageView>().Any(v => v.MessageData == challenge)));
		}
	}

	[Fact]
	public void PlayingSpendsEnergyAndWhenShortTheGameOffersEnergyForGems()
	{
		using (GameHarness game = Start())
		{
			BackToHub(game);
			int cost = Economy.SoloPlayEnergyCost;
			// The new profile's refill date is two days back: its energy has refilled to the maximum.
			Assert.Equal(Economy.MaxEnergy.ToString(), Hub.energyText.text);
			for (int plays = 0; plays < Economy.MaxEnergy / cost; plays++)
			{
				Play(game);
			}
			Assert.Equal("0", Hub.energyText.text);
			Assert.Equal(0u, BelviniaManager.Instance.CurrentInventory["C_ENERGY"]);

			game.Await(done => BelviniaManager.Instance.AddGemToInventory(10, done));
			Hub.ContinueRacingButtonClicked();
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal(Localization.Get("NOT_ENOUGH_ENERGY"), BootScene.Notification.Title.text);
			int packs = Economy.MaxEnergy / 5;
			Assert.Equal(string.Format(Localization.Get("NOT_ENOUGHT_ENERGY_DESC"), packs * 5, packs), BootScene.Notification.Message.text);
			Assert.Equal(MenuScreenType.HubMain, game.Screens.ActualScreen);
			BootScene.Notification.YesButtonClick();
			Assert.True(game.Shown(MenuScreenType.TrialGameplay));
			Assert.Equal(10u - (uint)packs, Player.GetGemsCount());
			Assert.Equal((uint)(packs * 5 - cost), Player.GetEnergyCount());
			game.Await(done => BelviniaManager.Instance.SynchronizeInventory(done));
			Assert.Equal((uint)(packs * 5 - cost), BelviniaManager.Instance.CurrentInventory["C_ENERGY"]);
			Assert.Equal(10u - (uint)packs, BelviniaManager.Instance.CurrentInventory["C_GEM"]);
		}
	}

	[Fact]
	public void CoinsAndGemsAreSpentOnTheServerAndWhenShortTheGameOffersToBuyThem()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			// A new player has 500 coins.
			game.Await(done => Player.SpendCoins(300, done, null));
			Assert.Equal(200u, Player.GetCoinsCount());

			game.Await(done => BelviniaManager.Instance.AddGemToInventory(25, done));
			bool spent = false;
			Player.SpendCoins(1200, () => spent = true, null);
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal(Localization.Get("NOT_ENOUGH_COIN"), BootScene.Notification.Title.text);
			BootScene.Notification.YesButtonClick();
			Assert.True(game.RunUntil(() => spent));
			Assert.Equal(200u + 2000u - 1200u, Player.GetCoinsCount());
			Assert.Equal(5u, Player.GetGemsCount());

			game.Await(done => Player.SpendGems(5, done, null, false));
			game.Await(done => BelviniaManager.Instance.SynchronizeInventory(done));
			Assert.Equal(1000u, BelviniaManager.Instance.CurrentInventory["C_GOLD"]);
			Assert.Equal(0u, BelviniaManager.Instance.CurrentInventory["C_GEM"]);

			// Short of gems: the store's smallest gem package that covers them is offered.
			bool cancelled = false;
			Player.SpendGems(5, null, () => cancelled = true);
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal(Localization.Get("NOT_ENOUGH_GEM"), BootScene.Notification.Title.text);
			Assert.StartsWith(string.Format(Localization.Get("NOT_ENOUGH_GEM_DESC"), 100, string.Empty).TrimEnd('?'), BootScene.Notification.Message.text);
			BootScene.Notification.CancelClick();
			Assert.True(game.RunUntil(() => cancelled));
			Assert.Equal(0u, Player.GetGemsCount());
		}
	}

	// ---------------------------------------------------------------- rules

	/// <summary>The draw falls in one of the cumulative probabilities of the player's rank, and the reels stop on that reward.</summary>
	[Theory]
	[InlineData(0, 0.05f, 0.55f, RewardType.SoftCurrency, 200)]
	[InlineData(200, 0.65f, 0.85f, RewardType.NormalGacha, 2)]
	[InlineData(600, 0.95f, 1f, RewardType.HardCurrency, 20)]
	public void TheDailyRewardIsDrawnByProbabilityAmongTheRewardsOfThePlayersRank(int honorPoints, float drawMin, float drawMax, RewardType type, int amount)
	{
		using (GameHarness game = Start())
		{
			MenuPopup_DailyReward popup = DailyReward;
			Player.TotalHonorPoints = honorPoints;
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.DailyReward);
			Assert.True(game.RunUntil(() => !MenusPopupsManager.Instance.IsInTransition()));
			Dictionary<RewardType, long> before = Counts();
			int seed = 0;
			do
			{
				UnityEngine.Random.seed = ++seed;
			}
			while (!InRange(UnityEngine.Random.Range(0f, 1f), drawMin, drawMax));
			UnityEngine.Random.seed = seed;
			DailyRewardLine shown = Spin(game, popup);

			EconomyStaticData.DailyReward reward = new EconomyStaticData.DailyReward { Type = type, Amount = amount };
			AssertOnlyGiven(before, reward);
			Assert.Equal(amount + " x ", shown.RewardCount.text);
		}
	}

	private static bool InRange(float value, float min, float max)
	{
		return value > min && value < max;
	}

	/// <summary>
	/// The daily reward and the coupon are due once per server day: on a later day of the year,
	/// however close to the last one, and never while the server's time is before the saved date.
	/// </summary>
	[Theory]
	[InlineData(23, 25, true)]
	[InlineData(1, 23, false)]
	[InlineData(12, -12, false)]
	public void TheDailyRewardAndTheCouponAreDueOncePerServerDay(int savedHour, int nowHour, bool due)
	{
		using (GameHarness game = Start())
		{
			MenuPopup_DailyReward popup = DailyReward;
			Player.TutorialProgression = (int)PlayerData.TutorialState.Shop;
			DateTime day = ServerTime.Now.Date;
			ServerTime.Update(day.AddHours(savedHour));
			game.Await(done => BelviniaManager.Instance.UpdateDailyRewardTime(done));
			game.Await(done => BelviniaManager.Instance.UpdateDailyCouponTime(done));
			ServerTime.Update(day.AddHours(nowHour));

			Assert.Equal(Localization.Get(due ? "INVALID_COUPON" : "CANT_REDEEM_COUPON"), Redeem(game, OpenCoupons(game), "00000"));
			game.OpenScreen(MenuScreenType.HubMain);
			game.Frames(100);
			Assert.Equal(due, popup.gameObject.activeSelf);
		}
	}

	/// <summary>
	/// After a play, energy comes back one point per oneEnergyRefillSeconds of server time from the
	/// saved refill date, shown by the hub with the time to the next point, and stops at the maximum.
	/// </summary>
	[Fact]
	public void EnergyRefillsOnePointPerIntervalOfServerTimeUpToTheMaximum()
	{
		using (GameHarness game = Start())
		{
			BackToHub(game);
			Play(game);
			uint spent = (uint)(Economy.MaxEnergy - Economy.SoloPlayEnergyCost);
			DateTime refill = DateTime.ParseExact((string)BelviniaManager.Instance.CurrentProfile.properties["EnergyRefillDate"], "O", CultureInfo.InvariantCulture);
			int interval = Economy.OneEnergyRefillSeconds;
			float step = EngineLoop.FixedStep;
			EngineLoop.FixedStep = 1f;
			try
			{
				RunTo(game, refill.AddSeconds(interval - 5));
				Assert.Equal(spent, Player.GetEnergyCount());
				RunTo(game, refill.AddSeconds(interval + 3));
				Assert.Equal(spent + 1, Player.GetEnergyCount());
				Assert.Equal((spent + 1).ToString(), Hub.energyText.text);
				Assert.InRange(Player.GetTimeToNextRefill().TotalSeconds, interval - 5, interval - 2);
				Assert.StartsWith(Localization.Get("MORE IN") + " ", Hub.TimeBeforeEnergyText.text);
				RunTo(game, refill.AddSeconds(3 * interval + 3));
				Assert.Equal(spent + 3, Player.GetEnergyCount());
				RunTo(game, refill.AddSeconds(60 * interval));
				Assert.Equal((uint)Economy.MaxEnergy, Player.GetEnergyCount());
				Assert.Equal(Economy.MaxEnergy.ToString(), Hub.energyText.text);
				Assert.Equal(string.Empty, Hub.TimeBeforeEnergyText.text);
			}
			finally
			{
				EngineLoop.FixedStep = step;
			}
		}
	}

	private static void RunTo(GameHarness game, DateTime serverTime)
	{
		Assert.True(game.RunUntil(() => ServerTime.Now >= serverTime, 100000));
	}
}
