using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belvinia;
using Belvinia.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;

/// <summary>
/// Friends, Facebook, achievements, ads, options and the debug popup, run from a logged-in player at
/// the hub (GameHarness) through the game's own classes, on the stand-ins.
/// </summary>
public class SocialJobsTests : IDisposable
{
	public void Dispose()
	{
		EngineLoop.LogHook = null;
		Facebook.FB.Logout();
	}

	/// <summary>A page of the game's own site, which WebViewManager shows in the app's web view.</summary>
	private const string GameSitePage = "https://www.example.com/selrolor/news";

	private const string AskingForAd = "AdsManager:Interstitial provider has interstitial: ";

	/// <summary>How the engine stand-in logs Application.OpenURL.</summary>
	private const string OpenedUrl = "Application.OpenURL: ";

	private static GameDataManager Data { get { return Singleton<GameDataManager>.Instance; } }

	private static BelviniaManager Belvinia { get { return Singleton<BelviniaManager>.Instance; } }

	/// <summary>
	/// The harness's player at the hub, past the tutorial's races (during them the NPC is the only
	/// friend offered).
	/// </summary>
	private static GameHarness StartPastTheTutorialRaces()
	{
		GameHarness game = GameHarness.StartAtHub();
		Data.PlayerData.TutorialProgression = (int)PlayerData.TutorialState.Shop;
		return game;
	}

	/// <summary>
	/// The game started again on the same device, as the start does: the engine reset in the same
	/// folder, the boot scene, and the login of the stored account up to the hub.
	/// </summary>
	private static void Restart(GameHarness game)
	{
		EngineLoop.Reset(Path.GetDirectoryName(Application.persistentDataPath));
		BootScene.Load(game.Server.BaseUrl);
		game.LogIn(GameHarness.PlayerName);
	}

	/// <summary>Starts an SDK or game call with its two callbacks and runs the engine until one of them answers.</summary>
	private static T Answer<T>(GameHarness game, Action<Action<T>, Action<Exception>> call)
	{
		bool done = false;
		T result = default(T);
		Exception error = null;
		call(r => { result = r; done = true; }, e => { error = e; done = true; });
		Assert.True(game.RunUntil(() => done), "No answer");
		Assert.Null(error);
		return result;
	}

	/// <summary>Starts an SDK call and runs the engine until it fails; returns the error.</summary>
	private static Exception Refusal<T>(GameHarness game, Action<Action<T>, Action<Exception>> call)
	{
		Exception error = null;
		call(r => Assert.Fail("The call succeeded"), e => error = e);
		Assert.True(game.RunUntil(() => error != null), "No answer");
		return error;
	}

	/// <summary>
	/// Another player, made beside the harness's one through the SDK as the game makes its own: an
	/// account and its session, a profile holding the player's deck and a DeckPower score. The player's
	/// session is current again afterwards.
	/// </summary>
	private static string Rival(GameHarness game, string name, int deckPower)
	{
		Session player = Belvinia.SessionsService.CurrentSession;
		LoginData login = new LoginData { email_address = name + Guid.NewGuid().ToString("N") + "@rivals.example", password = "rival-password" };
		Answer<Account>(game, (ok, error) => Belvinia.AccountsService.Create(new Account { email_address = login.email_address, password = login.password }, ok, error));
		Answer<Session>(game, (ok, error) => Belvinia.SessionsService.Login(login, ok, error));
		CyclingStarsProfile profile = CyclingStarsProfile.CreateWithAllSubobjectsInitialized();
		profile.name = name;
		profile.properties.Add("CardsCollection", Data.PlayerData.CardCollectionToServerString());
		profile = Answer<CyclingStarsProfile>(game, (ok, error) => Belvinia.ProfilesService.Create(profile, ok, error));
		Leaderboard board = Answer<Leaderboard>(game, (ok, error) => Belvinia.LeaderboardService.GetSingleByName("DeckPower", ok, error));
		Answer<Score>(game, (ok, error) => Belvinia.ScoresService.Submit(board.ID, profile.ID, deckPower, ok, error));
		Belvinia.SessionsService.CurrentSession = player;
		return profile.ID;
	}

	/// <summary>
	/// FriendSelection (or FriendSelectionMulti) as MenuScreen_TrialGameplay instantiates it from its
	/// prefab: its list, a FriendsViewPopulator whose cell is a FriendView.
	/// </summary>
	private static T ShowFriendSelection<T>(Action<T> setFields = null) where T : FriendSelection
	{
		T selection = UnityEngine.Object.Instantiate(TrialScenes.FriendSelectionPrefab<T>()).GetComponent<T>();
		if (setFields != null)
		{
			setFields(selection);
		}
		EngineLoop.Frame();
		return selection;
	}

	/// <summary>
	/// The race intro as MenuScreen_TrialGameplay instantiates it: the places of the team's cards and
	/// the friends' cards, a GameplayFriendCardPopulator whose cell is a FriendCardParentForSelection.
	/// </summary>
	private static GameplayIntroScreen ShowIntro()
	{
		GameObject battleCard = TrialScenes.CardPrefab();
		GameObject cell = TrialScenes.UiPrefab("Friend card cell");
		FriendCardParentForSelection friendCard = cell.AddComponent<FriendCardParentForSelection>();
		friendCard.friendNameLabel = Add<Text>("Name", cell.transform);
		friendCard.cardRepresentationForBattlePrefab = battleCard;
		friendCard.cardRepresentationForBattlePlaceholder = Add<RectTransform>("Card place", cell.transform);

		RectTransform root = Add<RectTransform>("Intro", null);
		root.sizeDelta = new Vector2(500f, 100f);
		GameplayIntroScreen intro = root.gameObject.AddComponent<GameplayIntroScreen>();
		intro.cardRepresentationForBattlePrefab = battleCard;
		intro.playerCardPlaceholder1_leader = Add<RectTransform>("Leader", root);
		intro.playerCardPlaceholder2 = Add<RectTransform>("Card 2", root);
		intro.playerCardPlaceholder3 = Add<RectTransform>("Card 3", root);
		intro.playerCardPlaceholder4 = Add<RectTransform>("Card 4", root);
		intro.friendCardPlaceholder = Add<RectTransform>("Friend", root);
		GameplayFriendCardPopulator friends = Add<RectTransform>("Friends", root).gameObject.AddComponent<GameplayFriendCardPopulator>();
		friends.gameplayIntroScreen = intro;
		friends.CellPrefab = cell;
		friends.ContentPanel = Add<RectTransform>("Content", friends.transform).gameObject;
		friends.ContentPanel.AddComponent<GridLayoutGroup>();
		friends.scrollRect = friends.gameObject.AddComponent<ScrollRect>();
		intro.friendCardPopulator = friends;
		EngineLoop.Frame();
		return intro;
	}

	private static IEnumerable<string> FriendCardNames(GameplayIntroScreen intro)
	{
		return intro.GetComponentsInChildren<FriendCardParentForSelection>().Select(c => c.friendNameLabel.text);
	}

	/// <summary>The debug popup, placed in the scene with the text that shows the Facebook user.</summary>
	private static MenuPopup_Debug ShowDebugPopup()
	{
		MenuPopup_Debug debug = Add<MenuPopup_Debug>("Debug", null);
		debug.DebugLoggedAs = Add<Text>("Logged as", debug.transform);
		EngineLoop.Frame();
		return debug;
	}

	/// <summary>Watches the log: the rest of each message that starts with the prefix.</summary>
	private static List<string> Logged(string prefix)
	{
		List<string> found = new List<string>();
		EngineLoop.LogHook = (type, message) =>
		{
			if (message.StartsWith(prefix))
			{
				found.Add(message.Substring(prefix.Length));
			}
		};
		return found;
	}

	/// <summary>The options popup of the "Main" scene, with its two crosses and the player's id.</summary>
	private static MenuPopup_Options AddOptionsPopup()
	{
		MenuPopup_Options options = BootScene.AddPopup<MenuPopup_Options>(MenusPopupsManager.Instance, PopupType.Options);
		options.musicCross = Add<Image>("Music cross", options.transform);
		options.soundCross = Add<Image>("Sound cross", options.transform);
		options.IDText = Add<Text>("Id", options.transform);
		return options;
	}

	private static bool NoPopup()
	{
		return MenusPopupsManager.Instance.CurrentMenuPopup() == null;
	}

	private static List<FriendView> Cells(FriendSelection selection)
	{
		return selection.GetComponentsInChildren<FriendView>().ToList();
	}

	/// <summary>
	/// The hub asks for anonymous friends (GameDataManager.GetAnonymousFriends): the first time in a day
	/// they are picked from the DeckPower leaderboard near the player and their ids saved; at the next
	/// start the same day the saved friends are read back without the leaderboard; the next day the
	/// leaderboard is asked again. The friend selection lists them, with the NPC last.
	/// </summary>
	[Fact]
	public void AnonymousFriendsComeFromTheDeckPowerLeaderboardOnceADay()
	{
		using (GameHarness game = StartPastTheTutorialRaces())
		{
			string rival = Rival(game, "Ann", 400);
			List<string> leaderboardReads = Logged("GetAnonymousFriends");

			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));
			Assert.Single(leaderboardReads);
			PlayerData friend = Assert.Single(Data.AnonymousFriendsList);
			Assert.Equal(rival, friend.BelviniaId);
			Assert.Equal("Ann", friend.playerName);
			Assert.Equal(PlayerData.FriendRelation.Anonymous, friend.FriendStatus);
			Assert.False(friend.alreadyUsedToday);
			Assert.Equal(Data.PlayerData.Deck.Cards[0].CardName, friend.GetLeaderCard().CardName);

			List<FriendView> cells = Cells(ShowFriendSelection<FriendSelection>());
			Assert.Equal(new[] { "Ann", Localization.Get("NPC") }, cells.Select(c => c.PlayerName.text));
			Assert.Equal(Localization.Get("SELECT").ToUpper(), cells[0].ActionButtonText.text);

			// The next start the same day: the saved friends come back.
			Restart(game);
			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));
			Assert.Single(leaderboardReads);
			Assert.Equal(rival, Assert.Single(Data.AnonymousFriendsList).BelviniaId);

			// The next day, the leaderboard again.
			SaveLoadManager.Instance.SetString(Data.PlayerData.BelviniaId + "_FriendsCacheDate", DateTime.Now.AddDays(-1).ToString("O"));
			Restart(game);
			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));
			Assert.Equal(2, leaderboardReads.Count);
			Assert.Equal(rival, Assert.Single(Data.AnonymousFriendsList).BelviniaId);
		}
	}

	/// <summary>
	/// The anonymous friend the player raced with is added as a favourite, as the race's end screen
	/// does (BelviniaManager.AddAnonymousAsFriend): the server keeps the friend and the next start lists
	/// them among the favourites. A favourite used and absent for three days can be removed from the
	/// friend selection (FriendView's button, confirmed in the notification) for 3000 coins: the server
	/// forgets them.
	/// </summary>
	[Fact]
	public void FriendIsAddedAsFavouriteAndRemoved()
	{
		using (GameHarness game = StartPastTheTutorialRaces())
		{
			string rival = Rival(game, "Ann", 400);
			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));
			PlayerData ann = Data.AnonymousFriendsList[0];
			Data.PlayerData.SelectedFriend = ann;
			ann.UseForToday();
			game.Await((ok, error) => Belvinia.AddAnonymousAsFriend(Data.PlayerData.SelectedFriend, ok, error));
			Assert.Equal(PlayerData.FriendRelation.Favorite, ann.FriendStatus);
			Assert.Empty(Data.AnonymousFriendsList);
			Assert.Contains(ann, Data.PlayerData.friends);

			// The next start, three days later.
			Restart(game);
			ServerTime.Update(ServerTime.Now.AddDays(3));
			Assert.Equal(new[] { rival }, Belvinia.FriendList.Select(f => f.element_id));
			PlayerData favourite = Assert.Single(Data.PlayerData.FavoriteFriends);
			Assert.Equal("Ann", favourite.playerName);
			Assert.True(favourite.alreadyUsedToday);

			Inventory.ItemsCollection coins = new Inventory.ItemsCollection();
			coins["C_GOLD"] = 3000;
			game.Await((ok, error) => Belvinia.AddItemsToMyInventory(coins, ok, error));
			FriendSelection selection = ShowFriendSelection<FriendSelection>();
			FriendView favouriteCell = Cells(selection)[0];
			Assert.Equal(Localization.Get("REMOVE").ToUpper(), favouriteCell.ActionButtonText.text);
			Assert.True(favouriteCell.FriendTypeImage.gameObject.activeSelf);
			favouriteCell.ActionButtonClicked();
			Assert.Equal(Localization.Get("REMOVE_FRIEND"), BootScene.Notification.Title.text);
			BootScene.Notification.YesButtonClick();
			Assert.True(game.RunUntil(() => Data.PlayerData.FavoriteFriends.Count == 0 && MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			Assert.Equal(500u, Data.PlayerData.GetCoinsCount());
			Assert.Equal(new[] { Localization.Get("NPC") }, Cells(selection).Select(c => c.PlayerName.text));
			game.Await((ok, error) => Belvinia.SynchronizeFriends(ok, error));
			Assert.Empty(Belvinia.FriendList);
		}
	}

	/// <summary>
	/// The race intro offers the friends' cards (GameplayFriendCardPopulator); picking one makes it the
	/// selected friend whose leader card joins the team, and the race's play button uses the friend
	/// (PlayerData.UseForToday). At the next start, as the friend's profile has not been updated since,
	/// the intro offers the NPC alone and the friend selection shows the friend unavailable.
	/// </summary>
	[Fact]
	public void FriendsCardIsUsedOncePerUpdateOfTheirProfile()
	{
		using (GameHarness game = StartPastTheTutorialRaces())
		{
			string rival = Rival(game, "Ann", 400);
			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));

			GameplayIntroScreen intro = ShowIntro();
			Assert.Equal(new[] { "Ann", Localization.Get("NPC") }, FriendCardNames(intro));
			intro.GetComponentsInChildren<FriendCardParentForSelection>()[0].OnClick();
			Assert.Equal(rival, Data.PlayerData.SelectedFriend.BelviniaId);
			Assert.True(intro.friendCardRepresentation.cardDataForTrial.GetCardData().isFriendCard);
			Assert.Same(intro.friendCardPlaceholder, intro.friendCardRepresentation.transform.parent);
			// What the intro's play button does (MenuScreen_TrialGameplay.IntroPlayButtonPressed).
			Data.PlayerData.SelectedFriend.UseForToday();
			Data.PlayerData.SelectedFriend = null;

			// The next start, the same day.
			Restart(game);
			Data.GetAnonymousFriends();
			Assert.True(game.RunUntil(() => Data.AnonymousfriendsRefreshed));
			Assert.True(Assert.Single(Data.AnonymousFriendsList).alreadyUsedToday);
			Assert.Equal(new[] { Localization.Get("NPC") }, FriendCardNames(ShowIntro()));
			FriendView ann = Cells(ShowFriendSelection<FriendSelection>())[0];
			Assert.Equal(Localization.Get("UNAVAILABLE").ToUpper(), ann.ActionButtonText.text);
			ann.FriendClicked();
			Assert.Null(Data.PlayerData.SelectedFriend);
		}
	}

	/// <summary>
	/// With no friend, the friend selection of a match (FriendSelectionMulti) offers the NPC alone,
	/// beside the opponent's team.
	/// </summary>
	[Fact]
	public void NpcFriendIsOfferedWhenThereIsNone()
	{
		using (GameHarness game = StartPastTheTutorialRaces())
		{
			PlayerData opponent = new PlayerData();
			opponent.playerName = "Bob";
			opponent.LoadCardCollectionFromServerString(Data.PlayerData.CardCollectionToServerString());
			Data.OpponentData = opponent;

			FriendSelectionMulti selection = ShowFriendSelection<FriendSelectionMulti>(multi =>
			{
				multi.cardRepresentationForBattlePrefab = TrialScenes.CardPrefab();
				multi.OpponentName = Add<Text>("Opponent", multi.transform);
				multi.OpponentCardPlaceholder1_leader = Add<RectTransform>("Opponent leader", multi.transform);
				multi.OpponentCardPlaceholder2 = Add<RectTransform>("Opponent 2", multi.transform);
				multi.OpponentCardPlaceholder3 = Add<RectTransform>("Opponent 3", multi.transform);
				multi.OpponentCardPlaceholder4 = Add<RectTransform>("Opponent 4", multi.transform);
				multi.OpponentCardPlaceholder5 = Add<RectTransform>("Opponent 5", multi.transform);
			});
			FriendView npc = Assert.Single(Cells(selection));
			Assert.Equal(Localization.Get("NPC"), npc.PlayerName.text);
			Assert.Equal(Localization.Get("SELECT").ToUpper(), npc.ActionButtonText.text);
			Assert.False(npc.FriendTypeImage.gameObject.activeSelf);
			Assert.Equal(string.Format(Localization.Get("PLAYER_TEAM_NAME"), "BOB"), selection.OpponentName.text);
			Assert.Equal(opponent.Deck.Cards[0].CardName, selection.OpponentCardRepresentation1_leader.cardDataForTrial.cardName);
			Assert.True(selection.OpponentCardRepresentation1_leader.IsOpponent);
		}
	}

	/// <summary>
	/// With the sign-in stand-in nobody is logged in to Facebook. Each Facebook action of the screens
	/// asks for the login first (the debug popup's link, an invite from the race selection, asking
	/// friends for energy when there is not enough, the Facebook login itself): the game's
	/// not-logged-in path tells that Facebook cannot be reached, and once that is closed nothing has
	/// changed: no link, no Facebook id, the same session at the hub.
	/// </summary>
	[Fact]
	public void FacebookActionsWithNobodyLoggedInTellThatFacebookCannotBeReached()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			MenuPopup_Debug debug = ShowDebugPopup();
			RaceSelectionController raceSelection = Add<RaceSelectionController>("Race selection", null);
			Session session = Belvinia.SessionsService.CurrentSession;
			uint energy = Data.PlayerData.GetEnergyCount();
			int loginErrors = 0;
			Action[] actions =
			{
				debug.EnableFacebookLogin,
				raceSelection.FriendUnlockClicked,
				() =>
				{
					Data.PlayerData.SpendEnergy((int)energy + 1, null, null);
					Assert.Equal(Localization.Get("ASK_FRIENDS"), BootScene.Notification.CancelButton.text);
					BootScene.Notification.CancelClick();
				},
				() => Belvinia.LoginWithFacebook(null, () => loginErrors++),
			};
			foreach (Action action in actions)
			{
				action();
				Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() == BootScene.Notification));
				Assert.Equal(Localization.Get("CANT_CONNECT_TO_FACEBOOK"), BootScene.Notification.Title.text);
				Assert.Equal(Localization.Get("CANT_CONNECT_TO_FACEBOOK_DESC"), BootScene.Notification.Message.text);
				BootScene.Notification.CancelClick();
				Assert.True(game.RunUntil(NoPopup));
			}
			Assert.Equal(1, loginErrors);
			Assert.False(Singleton<FacebookManager>.Instance.IsLoggedIn);
			Assert.False(Belvinia.FacebookEnabled);
			Assert.True(string.IsNullOrEmpty(Belvinia.CurrentProfile.properties.FacebookId));
			Assert.Same(session, Belvinia.SessionsService.CurrentSession);
			Assert.Equal(energy, Data.PlayerData.GetEnergyCount());
			Assert.Empty(Answer<OAuthAccount[]>(game, (ok, error) => Belvinia.OAuthService.GetMyEnabledProviders(ok, error)));
			Assert.Equal(MenuScreenType.HubMain, game.Screens.ActualScreen);
		}
	}

	/// <summary>
	/// With a Facebook test user logged in (the sign-in stand-in's test entry), the debug popup links
	/// the player's account to that user on the server (BelviniaManager.EnableFacebookLogin) and writes
	/// the Facebook id into the profile; listing the enabled providers, as each login does
	/// (GetEnabledOauths), finds Facebook; the debug popup's unlink removes it.
	/// </summary>
	[Fact]
	public void FacebookTestUserIsLinkedToTheAccountAndListedAmongItsProviders()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Facebook.FB.LogInTestUserForTests("test-token", "1001", "Ann Test");
			MenuPopup_Debug debug = ShowDebugPopup();
			debug.EnableFacebookLogin();
			Assert.True(game.RunUntil(() => Belvinia.FacebookEnabled && NoPopup()));
			Assert.True(Singleton<FacebookManager>.Instance.IsLoggedIn);
			Assert.Equal("Ann Test", Singleton<FacebookManager>.Instance.GetUserName());
			Assert.Equal("1001", Belvinia.CurrentProfile.properties.FacebookId);
			Assert.Equal("test-token", SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.FacebookAccessToken));
			OAuthAccount linked = Assert.Single(Answer<OAuthAccount[]>(game, (ok, error) => Belvinia.OAuthService.GetMyEnabledProviders(ok, error)));
			Assert.Equal("facebook", linked.provider_name);
			Assert.Equal("1001", linked.user_id);
			Criteria byFacebookId = new Criteria();
			byFacebookId.Filters["FacebookId"] = new Criteria.Filter() { Value = "1001" };
			CyclingStarsProfile[] profiles = Answer<CyclingStarsProfile[]>(game, (ok, error) => Belvinia.ProfilesService.Get<CyclingStarsProfile>(byFacebookId, ok, error));
			Assert.Equal(Belvinia.CurrentProfile.ID, Assert.Single(profiles).ID);

			Belvinia.FacebookEnabled = false;
			game.Await((ok, error) => Belvinia.GetEnabledOauths(ok, error));
			Assert.True(Belvinia.FacebookEnabled);

			debug.DisableFacebookLogin();
			Assert.True(game.RunUntil(() => !Belvinia.FacebookEnabled));
			Assert.Empty(Answer<OAuthAccount[]>(game, (ok, error) => Belvinia.OAuthService.GetMyEnabledProviders(ok, error)));
		}
	}

	/// <summary>
	/// Spending coins is counted by AchievementsManager: each spend sends the new total to the server
	/// (under ACHIEV_COINS_6), and passing 1000 unlocks ACHIEV_COINS_1, which is not reported to Google
	/// Play, where nobody is signed in. A Legendary card's achievement is sent too. At the next start
	/// the login reads both back.
	/// </summary>
	[Fact]
	public void AchievementProgressIsCountedFromSpendingSentToTheServerAndReadBack()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			List<string> log = Logged("[AchievementsManager] ");
			AchievementsManager achievements = Singleton<AchievementsManager>.Instance;
			Inventory.ItemsCollection coins = new Inventory.ItemsCollection();
			coins["C_GOLD"] = 1000;
			game.Await((ok, error) => Belvinia.AddItemsToMyInventory(coins, ok, error));
			Data.PlayerData.SpendCoins(300, null, null);
			Assert.True(game.RunUntil(() => log.Contains("new counter CoinsSpend value is now 300 checking achievements...")));
			Data.PlayerData.SpendCoins(800, null, null);
			Assert.True(game.RunUntil(() => achievements.GetGlobalCounterValue(AchievementsManager.CounterType.CoinsSpend) == 1100));
			Assert.Equal(400u, Data.PlayerData.GetCoinsCount());
			Assert.True(game.RunUntil(() => log.Contains("achievement \"ACHIEV_COINS_1\" unlocked!")));
			Assert.DoesNotContain("achievement \"ACHIEV_COINS_2\" unlocked!", log);
			Assert.Contains("UpdateAchievementToSocialAPI failed : not authenticated!", log);
			bool signInFailed = false;
			achievements.AuthenticateToSocialAPI(null, () => signInFailed = true);
			Assert.True(signInFailed);
			// An Epic card at its last evolution counts as a Legendary card drawn.
			CardData legendary = new CardData(Data.albumData.Values.First(c => c.rarity == CardRarity.Epic));
			legendary.evolutionLevel = CardData.GetMaxEvolutionsAvailableForRarity(CardRarity.Epic);
			achievements.UpdateGachaDrawn(legendary);
			AchievementProgress progress = Answer<AchievementProgress>(game, (ok, error) => Belvinia.AchievementsService.Get(ok, error));
			Assert.Equal(1100u, progress.Progress["ACHIEV_COINS_6"]);

			// The next start: the login reads the total back into the new AchievementsManager.
			log.Clear();
			Restart(game);
			AchievementsManager next = Singleton<AchievementsManager>.Instance;
			Assert.NotSame(achievements, next);
			Assert.Contains("achievement \"ACHIEV_COINS_1\" unlocked!", log);
			Assert.Equal(1100, next.GetGlobalCounterValue(AchievementsManager.CounterType.CoinsSpend));
			Assert.Contains("setting achievement ACHIEV_QUALITY_CARD_7 to UNLOCKED state", log);
		}
	}

	/// <summary>
	/// At the end of a match (leaving MenuScreen_MultiplayerResult for the gacha screen) AdsManager
	/// asks its providers for an interstitial in their order on its object: Flurry, Chartboost, Unity
	/// Ads. None has an ad and the game goes on to the gacha screen. While a page is shown in the web
	/// view, no provider is asked.
	/// </summary>
	[Fact]
	public void EndOfGameAsksTheAdProvidersInOrderAndGoesOn()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			BootScene.AddScreenLoader(game.Screens, MenuScreenType.Gacha, "Gacha_Additive");
			List<string> asked = Logged(AskingForAd);
			// The result screen's buttons; its own display is not part of this job.
			GameObject resultScreen = new GameObject("Multiplayer result");
			resultScreen.SetActive(false);
			MenuScreen_MultiplayerResult result = resultScreen.AddComponent<MenuScreen_MultiplayerResult>();

			Data.TournamentPlayed = Data.TournamentsList[0];
			result.IgnoreButtonPressed();
			Assert.True(game.RunUntil(() => asked.Count == 3 && game.Screens.ActualScreen == MenuScreenType.Gacha && !game.Screens.IsInTransition()));
			Assert.Equal(new[] { "FlurryAndroidAdsProvider", "ChartboostAdsProvider", "UnityAdsProvider" }, asked);
			Assert.All(Singleton<AdsManager>.Instance.GetComponents<AbstractAdsProvider>(), provider => Assert.False(provider.success));
			Assert.Null(Data.TournamentPlayed);

			game.OpenScreen(MenuScreenType.HubMain);
			asked.Clear();
			WebViewManager.Instance.LoadUrl(GameSitePage);
			Assert.Equal(GameSitePage, WebViewManager.Instance.WebViewGo.GetComponent<UniWebView>().url);
			Data.TournamentPlayed = Data.TournamentsList[0];
			result.IgnoreButtonPressed();
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.Gacha && !game.Screens.IsInTransition()));
			game.Frames(200);
			Assert.Empty(asked);
			Assert.True(WebViewManager.Instance.WebViewGo == null);
		}
	}

	/// <summary>A provider that always has an interstitial to show.</summary>
	private class ProviderWithAnAd : AbstractAdsProvider
	{
		public override System.Collections.IEnumerator ShowInterstitial(AdsManager.AdPlacements PlacementID)
		{
			success = true;
			yield return null;
		}
	}

	/// <summary>
	/// AdsManager passes over a provider without interstitials and stops at the first provider that
	/// shows one: the providers after it are not asked.
	/// </summary>
	[Fact]
	public void AdsManagerStopsAtTheFirstProviderThatShowsAnAd()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			List<string> asked = Logged(AskingForAd);
			GameObject ads = new GameObject("Ads");
			ads.AddComponent<ChartboostAdsProvider>().SupportsInterstitials = false;
			ads.AddComponent<ProviderWithAnAd>();
			ads.AddComponent<UnityAdsProvider>();
			AdsManager manager = ads.AddComponent<AdsManager>();
			manager.Init();
			manager.ShowInterstitial(AdsManager.AdPlacements.EndOfGame);
			game.Frames(10);
			Assert.Equal(new[] { "ProviderWithAnAd" }, asked.Select(name => name.Substring(name.LastIndexOf('+') + 1)));
		}
	}

	/// <summary>
	/// The options popup (opened as the messages screen's button opens it) switches the music on and
	/// the sound off: each is saved through SaveLoadManager and applied to AudioManager at once, and
	/// the next start's AudioManager applies them again.
	/// </summary>
	[Fact]
	public void OptionsSwitchMusicAndSoundAndTheNextStartAppliesThem()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AudioManager audio = Singleton<AudioManager>.Instance;
			MenuPopup_Options options = AddOptionsPopup();
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Options);
			game.Frames(2);
			Assert.True(options.musicCross.enabled);
			Assert.False(options.soundCross.enabled);
			Assert.Equal(0f, audio.VolumeMusic);
			Assert.Equal("ID : " + Belvinia.CurrentProfile.ID, options.IDText.text);

			options.OnMusicButtonHit();
			options.OnSoundButtonHit();
			Assert.False(options.musicCross.enabled);
			Assert.True(options.soundCross.enabled);
			Assert.True(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.MusicEnabled));
			Assert.False(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.SoundEnabled, true));
			Assert.Equal(1f, audio.VolumeMusic);
			Assert.Equal(0f, audio.VolumeSFX);
			options.ClosePopup();
			Assert.True(game.RunUntil(NoPopup));

			Restart(game);
			AudioManager next = Singleton<AudioManager>.Instance;
			Assert.NotSame(audio, next);
			Assert.Equal(1f, next.VolumeMusic);
			Assert.Equal(0f, next.VolumeSFX);
		}
	}

	/// <summary>
	/// The options popup's credits and terms of use buttons open their pages through WebViewManager;
	/// the links of the data are not on the game's own site, so WebViewManager hands them to the
	/// device's browser (Application.OpenURL) and shows no web view.
	/// </summary>
	[Fact]
	public void OptionsOpenTheCreditsAndTermsPages()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			List<string> urls = Logged(OpenedUrl);
			MenuPopup_Options options = AddOptionsPopup();
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Options);
			game.Frames(2);
			options.CreditButtonClicked();
			options.TermOfUseButtonClicked();
			Assert.Equal(new[] { Localization.Get("HTTP_LINK_CREDITS"), Localization.Get("HTTP_LINK_TERMS_OF_USE") }, urls);
			Assert.True(WebViewManager.Instance.WebViewGo == null);
		}
	}

	/// <summary>
	/// The rate-us popup, as the end of a race shows it, opens the game's store page through
	/// Application.OpenURL, saves that the player has rated the game and closes.
	/// </summary>
	[Fact]
	public void RateUsOpensTheStorePage()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			List<string> urls = Logged(OpenedUrl);
			MenuPopup_RateUs rateUs = BootScene.AddPopup<MenuPopup_RateUs>(MenusPopupsManager.Instance, PopupType.RateUs);
			rateUs.Description = Add<Text>("Description", rateUs.transform);
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.RateUs);
			((MenuPopup_RateUs)MenusPopupsManager.Instance.CurrentMenuPopup()).SetPopup(false);
			Assert.Equal(Localization.Get("GIVE_US_5_STARS"), rateUs.Description.text);
			rateUs.RateUsButtonClicked();
			Assert.Equal(new[] { "market://details?id=com.example.racinggame" }, urls);
			Assert.True(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.HasRatedUs));
			Assert.True(NoPopup());
			Assert.True(game.RunUntil(() => !rateUs.gameObject.activeSelf));
		}
	}

	/// <summary>
	/// The debug popup's reset of the tutorials marks every screen's tutorial as not done, so that each
	/// screen's help scene is loaded again when it opens.
	/// </summary>
	[Fact]
	public void DebugPopupResetsTheTutorials()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			foreach (MenuScreenType screen in Enum.GetValues(typeof(MenuScreenType)))
			{
				HelpManager.Instance.SetTutoAs(screen, true);
			}
			Assert.Null(HelpManager.Instance.SceneToLoadForTuto(MenuScreenType.Shop));
			ShowDebugPopup().ResetTuto();
			Assert.False(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.MainTutoDone));
			Assert.False(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.SoloResultTutoDone));
			Assert.Equal("ShopTuto", HelpManager.Instance.SceneToLoadForTuto(MenuScreenType.Shop));
		}
	}

	/// <summary>
	/// The debug popup's account deletion deletes the account on the server, whose stored login is
	/// then refused, ends the session and opens the Login screen, which makes a new account and asks
	/// the player's name again.
	/// </summary>
	[Fact]
	public void DebugPopupDeletesTheAccountAndOpensTheLoginScreen()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			LoginData stored = new LoginData
			{
				email_address = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin),
				password = SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousPassword),
			};
			ShowDebugPopup().DeleteAccount();
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.Login && !game.Screens.IsInTransition()));
			Assert.False(Belvinia.IsLoggedIn);
			Assert.Null(Belvinia.CurrentProfile);
			Assert.IsType<IllegalAccessException>(Refusal<Session>(game, (ok, error) => Belvinia.SessionsService.Login(stored, ok, error)));

			// The Login screen starts over as on a first start: a new account, whose name is asked.
			game.LogIn("Phoenix");
			Assert.Equal("Phoenix", Data.PlayerData.playerName);
			Assert.NotEqual(stored.email_address, SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin));
			Assert.IsType<IllegalAccessException>(Refusal<Session>(game, (ok, error) => Belvinia.SessionsService.Login(stored, ok, error)));
		}
	}

	/// <summary>
	/// A friend used (PlayerData.UseForToday) stays used until their profile is updated one minute or
	/// more after the use; a friend never used is free.
	/// </summary>
	[Theory]
	[InlineData(-3600, true)]
	[InlineData(59, true)]
	[InlineData(60, false)]
	public void FriendStaysUsedUntilTheirProfileIsUpdatedAMinuteAfter(int updatedSecondsAfterUse, bool used)
	{
		GameHarness.ResetEngine();
		Data.PlayerData = new PlayerData();
		Data.PlayerData.BelviniaId = "player";
		DateTime use = new DateTime(2026, 1, 1, 12, 0, 0);
		ServerTime.Update(use);
		PlayerData ann = new PlayerData();
		ann.BelviniaId = "ann";
		Assert.False(Data.PlayerData.IsFriendAlreadyUsed("ann", use.AddDays(-1)));
		ann.UseForToday();
		Assert.Equal(used, Data.PlayerData.IsFriendAlreadyUsed("ann", use.AddSeconds(updatedSecondsAfterUse)));
	}

	/// <summary>
	/// The tiers of an achievement counter unlock when the counter reaches their threshold, inclusive:
	/// with the stages won read back from the server, 4 unlock nothing, 5 the first tier, 20 the first two.
	/// </summary>
	[Theory]
	[InlineData(4u, new string[0])]
	[InlineData(5u, new[] { "ACHIEV_WIN_1" })]
	[InlineData(20u, new[] { "ACHIEV_WIN_1", "ACHIEV_WIN_2" })]
	public void AchievementTiersUnlockAtTheirThreshold(uint stagesWon, string[] unlocked)
	{
		GameHarness.ResetEngine();
		AchievementsManager achievements = new GameObject("Achievements").AddComponent<AchievementsManager>();
		achievements.Init();
		achievements.SyncAchievement("ACHIEV_WIN_6", stagesWon);
		Assert.Equal(unlocked, achievements.CheckAchievements(AchievementsManager.CounterType.NbStageWon, true).Select(a => a.Id).OrderBy(id => id));
	}
}
