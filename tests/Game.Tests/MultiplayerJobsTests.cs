using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Belvinia.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MultiplayerJobsTests
{
	private static readonly Type[] UiFields = { typeof(Text), typeof(Image), typeof(RectTransform), typeof(GameObject), typeof(Button), typeof(TournamentTopBar) };

	/// <summary>
	/// A UI object with T, its empty inspector fields of the plain UI kinds (texts, images, rect
	/// transforms, objects, buttons, a tournament top bar) filled with children, as the screen's prefab holds
	/// them; its sprite arrays with one blank slot per card rarity.
	/// </summary>
	private static Component Ui(Type type, string name, Transform parent)
	{
		return Wire(TrialScenes.Rect(name, parent).gameObject.AddComponent(type));
	}

	/// <summary>Fills the component's empty inspector fields as Ui does.</summary>
	private static Component Wire(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (field.GetValue(component) == null && UiFields.Contains(field.FieldType))
			{
				Component child = Ui(field.FieldType == typeof(GameObject) ? typeof(RectTransform) : field.FieldType, field.Name, component.transform);
				field.SetValue(component, field.FieldType == typeof(GameObject) ? (object)child.gameObject : child);
			}
			else if (field.FieldType == typeof(Sprite[]) && ((Sprite[])field.GetValue(component) ?? new Sprite[0]).Length == 0)
			{
				field.SetValue(component, new Sprite[7]);
			}
		}
		return component;
	}

	private static T Ui<T>(string name, Transform parent = null) where T : Component
	{
		return (T)Ui(typeof(T), name, parent);
	}

	private static RectTransform[] Slots(string name, Transform parent, int count)
	{
		return Enumerable.Range(0, count).Select(i => Ui<RectTransform>(name + i, parent)).ToArray();
	}

	/// <summary>A card prefab (CollectionDeckCard) as the lists, rows and result screen instantiate it.</summary>
	private static GameObject CardPrefab()
	{
		GameObject prefab = EngineLoop.Prefab("Card");
		Ui(typeof(CollectionDeckCard), "Card", prefab.transform);
		return prefab.transform.GetChild(0).gameObject;
	}

	/// <summary>Loaders for the multiplayer screens, each in its own additive scene holding the screen as its prefab does.</summary>
	private static void AddMultiplayerScreens(GameHarness game)
	{
		Screen<MenuScreen_MultiMode>(game, MenuScreenType.MultiMode, s =>
		{
			s.TournamentImageDownloadable = Ui<ImageDownloadable>("Tournament image", s.transform);
			s.TournamentImageDownloadable.Type = ImageDownloadable.DownloadType.DownloadInMemoryCache; // no download
		});
		Screen<MenuScreen_MultiModeFirstTime>(game, MenuScreenType.MultiModeFirstTime, s => { });
		Screen<MenuScreen_MultiplayerOpponentSelection>(game, MenuScreenType.MultiplayerOpponentSelection, s =>
		{
			GameObject view = EngineLoop.Prefab("Opponent");
			OpponentView opponent = Ui<OpponentView>("Opponent", view.transform);
			opponent.CardPrefab = CardPrefab();
			s.OpponentViewPrefab = opponent.gameObject;
			s.OpponentViewPlaceHolders = Slots("Opponent slot", s.transform, 4);
			s.ParticipationPopup = Ui<ParticipationPrizePopup>("Participation prize", s.transform);
			s.ParticipationPopup.gameObject.SetActive(false);
		});
		Screen<MenuScreen_MultiplayerResult>(game, MenuScreenType.MultiplayerResult, s =>
		{
			s.CardPrefab = CardPrefab();
			s.PlayerCardPlaceholders = Slots("Player card", s.transform, 5);
			s.OpponentCardPlaceholders = Slots("Opponent card", s.transform, 5);
		});
		Screen<MenuScreen_MultiLeaderboard>(game, MenuScreenType.MultiLeaderboard, s =>
		{
			LeaderboardViewPopulator rows = s.LeaderboardViewPopulator = Ui<LeaderboardViewPopulator>("Rows", s.transform);
			((RectTransform)rows.transform).sizeDelta = new Vector2(400, 400);
			rows.scrollRect = rows.gameObject.AddComponent<ScrollRect>();
			rows.scrollRect.horizontal = false;
			rows.ContentPanel.AddComponent<GridLayoutGroup>().cellSize = new Vector2(100, 100);
			GameObject row = EngineLoop.Prefab("Row");
			LeaderboardScoreView view = Ui<LeaderboardScoreView>("Row", row.transform);
			view.CardPrefab = CardPrefab();
			rows.CellPrefab = view.gameObject;
		});
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.Gacha, "Gacha_Additive");
	}

	/// <summary>
	/// The multiplayer trial's screen: the trial's screen and scenes of TrialScenes, its intro with the
	/// opponent's name and the placeholders of his five cards.
	/// </summary>
	private static void AddMultiplayerTrial(GameHarness game)
	{
		BootScene.AddScreenLoader(game.Screens, MenuScreenType.MultiplayerGameplay, "MultiplayerGameplay_Additive", () =>
		{
			GameObject prefab = TrialScenes.IntroPrefab<MultiplayerGameplayIntroScreen>();
			MultiplayerGameplayIntroScreen intro = prefab.GetComponent<MultiplayerGameplayIntroScreen>();
			intro.OpponentName = Ui<Text>("Opponent", prefab.transform);
			RectTransform[] cards = Slots("Opponent card", prefab.transform, 5);
			intro.OpponentCardPlaceholder1_leader = cards[0];
			intro.OpponentCardPlaceholder2 = cards[1];
			intro.OpponentCardPlaceholder3 = cards[2];
			intro.OpponentCardPlaceholder4 = cards[3];
			intro.OpponentCardPlaceholder5 = cards[4];
			TrialScenes.Gameplay<MenuScreen_MultiplayerGameplay>(MenuScreenType.MultiplayerGameplay, prefab);
		});
		TrialScenes.RegisterTrialScenes();
	}

	/// <summary>The end-of-tournament popup, with the popups of "Main".</summary>
	private static MenuPopup_TournamentReward AddRewardPopup()
	{
		MenuPopup_TournamentReward popup = BootScene.AddPopup<MenuPopup_TournamentReward>(MenusPopupsManager.Instance, PopupType.TournamentReward);
		Wire(popup);
		popup.CardObject = null; // made by the popup for a card prize
		popup.CardPlaceHolder = popup.transform;
		GameObject card = EngineLoop.Prefab("Prize card");
		popup.CardPrefab = Ui<CollectionCard>("Prize card", card.transform).gameObject;
		return popup;
	}

	private static void Screen<T>(GameHarness game, MenuScreenType screenName, Action<T> fill) where T : MenuScreen
	{
		BootScene.AddScreenLoader(game.Screens, screenName, screenName + "_Additive", () =>
		{
			T screen = Ui<T>(screenName.ToString());
			screen.screenName = screenName;
			fill(screen);
		});
	}

	private static T Current<T>() where T : MenuScreen
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>A new account logged in through the server's public routes, as the SDK calls them.</summary>
	private static HttpClient LoggedIn(GameHarness game, string name)
	{
		HttpClient http = new HttpClient { BaseAddress = new Uri(game.Server.BaseUrl) };
		http.DefaultRequestHeaders.Add("X-Application-Id", Belvinia.Settings.ApplicationID);
		Post(http, "accounts", new JsonObject { ["email_address"] = name + "@rivals.test", ["password"] = "pw", ["fullname"] = name });
		http.DefaultRequestHeaders.Add("X-Session-Token", (string)Post(http, "sessions", new JsonObject { ["email_address"] = name + "@rivals.test", ["password"] = "pw" })["token"]);
		return http;
	}

	private static JsonNode Post(HttpClient http, string route, JsonObject body)
	{
		HttpResponseMessage answer = http.PostAsync(route, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
		return JsonNode.Parse(answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
	}

	private static JsonNode Get(HttpClient http, string route, string field, string value)
	{
		JsonObject criteria = new JsonObject { ["filters"] = new JsonObject { [field] = new JsonObject { ["value"] = value } } };
		return JsonNode.Parse(http.GetStringAsync(route + "?criteria=" + Uri.EscapeDataString(criteria.ToJsonString())).Result);
	}

	/// <summary>
	/// Another player who has raced in the tournament: a profile with his deck (four cards and the fifth of
	/// his last race, saved by his result screen) and a score on the board.
	/// </summary>
	private static string AddRival(GameHarness game, string name, string board, int score)
	{
		using (HttpClient http = LoggedIn(game, name))
		{
			string deck = string.Join(";", Enumerable.Range(0, 5).Select(i => (i + 1) + "_0_0_0_50_50_50_50_" + i));
			JsonObject properties = new JsonObject { ["Name"] = name, ["CardsCollection"] = deck, ["LeaderCard"] = "1_0_0_0_50_50_50_50_0" };
			string profile = (string)Post(http, "profiles/" + Belvinia.Settings.ApplicationID, new JsonObject { ["name"] = name, ["properties"] = properties })["id"];
			Post(http, "scores/" + (string)Get(http, "leaderboards", "name", board)[0]["id"], new JsonObject { ["profile_id"] = profile, ["value"] = score });
			return profile;
		}
	}

	/// <summary>A property of a profile as the server holds it.</summary>
	private static string ServerProperty(GameHarness game, string profileId, string key)
	{
		using (HttpClient http = LoggedIn(game, "Reader" + Guid.NewGuid().ToString("N")))
		{
			return (string)Get(http, "profiles/" + Belvinia.Settings.ApplicationID, "id", profileId)[0]["properties"][key];
		}
	}

	/// <summary>
	/// The hub's Multiplayer button, back at the hub first: a tournament new to the player opens the
	/// first-time screen, else the lobby.
	/// </summary>
	private static void MultiplayerButton(GameHarness game)
	{
		if (game.Screens.ActualScreen != MenuScreenType.HubMain)
		{
			game.OpenScreen(MenuScreenType.HubMain);
		}
		Current<MenuScreen_HubMain>().MultiplayerButtonClicked();
	}

	[Fact]
	public void TheCurrentTournamentComesFromTheDataAndTheServerTime()
	{
		using (GameHarness game = GameHarness.StartAtHub(new DateTime(2026, 12, 3, 10, 0, 0)))
		{
			AddMultiplayerScreens(game);
			GameDataManager data = Singleton<GameDataManager>.Instance;

			// Seen for the first time: the tournament is marked new and its tag is stored in the profile.
			Assert.Equal("OPEN_CUP", data.CurrentTournament.LeaderboardTag);
			Assert.True(data.IsNewTournament);
			Assert.True(game.RunUntil(() => (string)Singleton<BelviniaManager>.Instance.CurrentProfile.properties["TournamentTag"] == "OPEN_CUP"));
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiModeFirstTime));
			Assert.False(data.IsNewTournament);

			// The stage of the day: the third day of the Open Cup runs its third stage (Id 3).
			Assert.Equal(3, data.GetCurrentMultiplayerStage().StageStaticData.Id);
			TimeSpan left = new DateTime(2036, 12, 1) - ServerTime.Now;
			MenuScreen_MultiModeFirstTime firstTime = Current<MenuScreen_MultiModeFirstTime>();
			Assert.Equal("Open Cup", firstTime.tournamentName.text);
			Assert.Equal(left.Days + "d " + left.Hours + ":" + left.Minutes, firstTime.timeLeft.text);

			// Seen again, the hub's button opens the lobby.
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiMode));
			Assert.Equal("Open Cup", Current<MenuScreen_MultiMode>().TournamentTopBar.tournamentName.text);
			Assert.Equal("open_cup", Current<MenuScreen_MultiMode>().TournamentImageDownloadable.ImageId);

			// Opened while the server time is fetched again (the app was paused), the lobby shows the
			// tournament and its image once the time has come.
			game.OpenScreen(MenuScreenType.HubMain);
			ServerTime.Invalidate();
			game.OpenScreen(MenuScreenType.MultiMode);
			Assert.True(game.RunUntil(() => Current<MenuScreen_MultiMode>().TournamentImageDownloadable.ImageId == "open_cup"));
			Assert.Equal("Open Cup", Current<MenuScreen_MultiMode>().TournamentTopBar.tournamentName.text);
		}
	}

	/// <summary>From the hub to the opponents' list: the lobby's Play button, then the list once it is filled.</summary>
	private static MenuScreen_MultiplayerOpponentSelection Play(GameHarness game)
	{
		MultiplayerButton(game);
		Assert.True(game.RunUntil(() => (game.Screens.ActualScreen == MenuScreenType.MultiMode || game.Screens.ActualScreen == MenuScreenType.MultiModeFirstTime) && !game.Screens.IsInTransition()));
		if (game.Screens.ActualScreen == MenuScreenType.MultiModeFirstTime)
		{
			game.OpenScreen(MenuScreenType.MultiMode);
		}
		Assert.True(game.Shown(MenuScreenType.MultiMode));
		Current<MenuScreen_MultiMode>().PlayButtonClicked();
		Assert.True(game.Shown(MenuScreenType.MultiplayerOpponentSelection));
		MenuScreen_MultiplayerOpponentSelection selection = Current<MenuScreen_MultiplayerOpponentSelection>();
		Assert.True(game.RunUntil(() => selection.OpponentViews.All(v => v != null)));
		return selection;
	}

	/// <summary>What the trial leaves on a deck: each card won (W), drawn (D) or lost (L).</summary>
	private static void CardResults(List<CardData> cards, string results)
	{
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].CardBattleResult = results[i] == 'W' ? CardBattleController.CardBattleResultType.WIN : results[i] == 'D' ? CardBattleController.CardBattleResultType.DRAW : CardBattleController.CardBattleResultType.LOSE;
		}
	}

	/// <summary>A day of the Autumn Cup, which ended on 1 December.</summary>
	private static readonly DateTime DuringTheAutumnCup = new DateTime(2026, 11, 20, 12, 0, 0);

	/// <summary>
	/// The player, whose game started DuringTheAutumnCup, takes part in it (with a score of 60 when scored),
	/// behind rivalsAbove other players; two days after its end the Open Cup is new to him, and the lobby
	/// then shows the Autumn Cup's end-of-tournament popup.
	/// </summary>
	private static MenuPopup_TournamentReward AutumnCupEnded(GameHarness game, int rivalsAbove, bool scored)
	{
		MenuPopup_TournamentReward popup = AddRewardPopup();
		BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
		MultiplayerButton(game);
		Assert.True(game.Shown(MenuScreenType.MultiModeFirstTime));
		Assert.Equal("AUTUMN_CUP", (string)belvinia.CurrentProfile.properties["TournamentTag"]);
		for (int i = 1; i <= rivalsAbove; i++)
		{
			AddRival(game, "Rival" + i, "AUTUMN_CUP", 1000 - i);
		}
		if (scored)
		{
			game.Await(done => belvinia.SubmitScore("AUTUMN_CUP", 60, done));
		}

		ServerTime.Update(new DateTime(2026, 12, 3, 10, 0, 0));
		MultiplayerButton(game);
		Assert.True(game.Shown(MenuScreenType.MultiModeFirstTime));
		Assert.True(game.RunUntil(() => (string)belvinia.CurrentProfile.properties["OldTournamentTag"] == "AUTUMN_CUP"));
		MultiplayerButton(game);
		Assert.True(game.RunUntil(() => popup.gameObject.activeSelf && !MenusPopupsManager.Instance.IsInTransition()));
		return popup;
	}

	[Fact]
	public void TheMultiplayerTrialRacesTheChosenOpponentsDeck()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			AddMultiplayerTrial(game);
			AddRival(game, "Anna", "OPEN_CUP", 120);
			GameDataManager data = Singleton<GameDataManager>.Instance;
			// Done with the tutorial, whose first sprint waits for a tap.
			data.PlayerData.TutorialProgression = (int)PlayerData.TutorialState.Done;
			Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			Play(game).OpponentViews[0].OnClick();
			Assert.True(game.Shown(MenuScreenType.MultiplayerGameplay));
			MultiplayerGameplayIntroScreen intro = TrialScenes.Intro<MultiplayerGameplayIntroScreen>(game);
			Assert.Contains("ANNA", intro.OpponentName.text);
			intro.PlayButtonClicked();

			// The stage of the day, raced against Anna's five cards, one battle each, in the order of her deck.
			TrialController trial = TrialController.Instance;
			Assert.True(trial.IsMultiplayer);
			Assert.Equal(data.GetCurrentMultiplayerStage(), data.SelectedStage);
			for (int i = 0; i < trial.GetCardBattleConfigurationsCount(); i++)
			{
				CardBattleController battle = TrialScenes.CardChoice(game);
				TrialScenes.PlayCard(game, battle, TrialScenes.PlayerCards(trial).First(c => c.cardDataForTrial.IsUsable()), "");
			}

			// Every card of both decks won, drew or lost, and the result counts the wins of each side.
			Assert.True(game.Shown(MenuScreenType.MultiplayerResult, 5000));
			Assert.Equal(5, data.OpponentData.Deck.Cards.Count);
			Assert.All(data.OpponentData.Deck.Cards.Concat(data.PlayerData.Deck.Cards), c => Assert.NotEqual(CardBattleController.CardBattleResultType.NONE, c.CardBattleResult));
			MenuScreen_MultiplayerResult result = Current<MenuScreen_MultiplayerResult>();
			Assert.Equal(data.PlayerData.Deck.Cards.Count(c => c.CardBattleResult == CardBattleController.CardBattleResultType.WIN).ToString(), result.PlayerScore.text);
			Assert.Equal(data.OpponentData.Deck.Cards.Count(c => c.CardBattleResult == CardBattleController.CardBattleResultType.WIN).ToString(), result.OpponentScore.text);
		}
	}

	/// <summary>
	/// On a board of 106 scores: the first page from rank 1, "centre on me" centring the player's own
	/// row (rank 81, then rank 21 once his score is better), and paging down that stops once the window
	/// holds the board's end.
	/// </summary>
	[Fact]
	public void TheLeaderboardShowsItsPagesFromTheServer()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			for (int i = 1; i <= 105; i++)
			{
				AddRival(game, "Rival" + i, "OPEN_CUP", 2000 - 2 * i);
			}
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			game.Await(done => belvinia.SubmitScore("OPEN_CUP", 1839, done));
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiModeFirstTime));
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiMode));
			Current<MenuScreen_MultiMode>().LeaderboardButtonClicked();
			Assert.True(game.Shown(MenuScreenType.MultiLeaderboard));
			MenuScreen_MultiLeaderboard screen = Current<MenuScreen_MultiLeaderboard>();
			BaseScrollViewPopulator rows = screen.LeaderboardViewPopulator;
			Func<IEnumerable<int>> ranks = () => rows.dataList.Cast<Score>().Select(score => score.rank.Value);

			// The first page: the board from rank 1, each row with its rank, name and points.
			Assert.True(game.RunUntil(() => rows.dataList != null));
			Assert.Equal(Enumerable.Range(1, 100), ranks());
			LeaderboardScoreView first = rows.ContentPanel.GetComponentsInChildren<LeaderboardScoreView>()[0];
			Assert.Equal(new[] { "1", "Rival1", "1998" }, new[] { first.RankText.text, first.PlayerName.text, first.HonorPointsWorth.text });

			// "Centre on me" centres the row that holds the player's score.
			List<int> centred = new List<int>();
			Action<string, string> hook = EngineLoop.LogHook;
			EngineLoop.LogHook = (type, message) =>
			{
				hook(type, message);
				if (message.StartsWith("center on position "))
				{
					centred.Add(int.Parse(message.Substring("center on position ".Length)));
				}
			};
			Func<Score> centreOnMe = () =>
			{
				int seen = centred.Count;
				screen.CenterOnPlayerButtonClicked();
				Assert.True(game.RunUntil(() => centred.Count > seen));
				return (Score)rows.dataList[centred.Last()];
			};
			Assert.Equal(new[] { 81, 81 }, new[] { centreOnMe().rank.Value, Singleton<GameDataManager>.Instance.MyScore.rank.Value });
			game.Await(done => belvinia.SubmitScore("OPEN_CUP", 1959, done));
			screen.TopLeaderboardButtonClicked();
			Assert.True(game.RunUntil(() => Singleton<GameDataManager>.Instance.MyScore.rank == 21));
			Score mine = centreOnMe();
			Assert.Equal(new object[] { 21, belvinia.CurrentProfile.id }, new object[] { mine.rank.Value, mine.profile_id });

			// Scrolled down to its end, the list moves on by half a page; past the board's end it stays.
			screen.ScrollDown();
			Assert.True(game.RunUntil(() => ranks().First() == 51));
			screen.ScrollDown();
			game.Frames(30);
			EngineLoop.LogHook = hook;
			Assert.Equal(Enumerable.Range(51, 56), ranks());
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void TheThirdPlayGivesTheFirstParticipationRewardOnce()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			Play(game);
			uint gachas = belvinia.CurrentInventory.ContainsKey("C_GACHA_NORMAL") ? belvinia.CurrentInventory["C_GACHA_NORMAL"] : 0;
			Play(game);
			Assert.False(belvinia.CurrentInventory.ContainsKey("C_PARTICIPATION_REWARDS"));

			// The third participation reaches the first threshold: one normal gacha, shown on the opponents' list.
			ParticipationPrizePopup prize = Play(game).ParticipationPopup;
			Assert.True(game.RunUntil(() => prize.gameObject.activeSelf));
			Assert.True(prize.nGacha.gameObject.activeSelf);
			Assert.Equal("x1", prize.RewardCount.text);
			Assert.Equal(1u, belvinia.CurrentInventory["C_PARTICIPATION_REWARDS"]);
			Assert.Equal(gachas + 1, belvinia.CurrentInventory["C_GACHA_NORMAL"]);

			// A fourth play gives nothing more.
			prize = Play(game).ParticipationPopup;
			game.Frames(20);
			Assert.False(prize.gameObject.activeSelf);
			Assert.Equal(4u, belvinia.CurrentInventory["C_PARTICIPATION"]);
			Assert.Equal(1u, belvinia.CurrentInventory["C_PARTICIPATION_REWARDS"]);
			Assert.Equal(gachas + 1, belvinia.CurrentInventory["C_GACHA_NORMAL"]);
		}
	}

	/// <summary>
	/// Playing spends the energy and counts a participation; the four opponents are then picked from the
	/// board of rivals by rank, one in each band around the player's rank (a tenth of the board wide), from
	/// the stronger at the top of the board, the weaker at its bottom; NPCs, ranked after the board's scores,
	/// fill what the board lacks; the list, best first, is worth 40, 30, 20 and 10 honour points. A player
	/// with no score yet has 0 points, ranked just after the board.
	/// </summary>
	[Theory]
	[InlineData(2, -1, 3, 1, 2, 2, 0)]
	[InlineData(30, 1000, 1, 2, 10, 0, 4)]
	[InlineData(30, 155, 16, 10, 22, 2, 2)]
	[InlineData(30, -1, 31, 25, 30, 2, 0)]
	public void PlayingPicksFourOpponentsFromTheBandsAroundTheRank(int rivals, int myScore, int myRank, int lowest, int highest, int stronger, int weaker)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			GameDataManager data = Singleton<GameDataManager>.Instance;
			for (int i = 1; i <= rivals; i++)
			{
				AddRival(game, "Racer" + i, "OPEN_CUP", 310 - 10 * i);
			}
			if (myScore >= 0)
			{
				game.Await(done => Singleton<BelviniaManager>.Instance.SubmitScore("OPEN_CUP", myScore, done));
			}
			uint energy = data.PlayerData.GetEnergyCount();

			Play(game);
			Assert.Equal(energy - 5, data.PlayerData.GetEnergyCount());
			Assert.Equal(1u, Singleton<BelviniaManager>.Instance.CurrentInventory["C_PARTICIPATION"]);
			Assert.Equal(Math.Max(myScore, 0), data.MyScore.value);
			Assert.Equal(myRank, data.MyScore.rank);
			List<PlayerData> real = data.OpponentsList.Where(o => o.playerName.StartsWith("Racer")).ToList();
			Assert.All(real, o => Assert.InRange(o.Rank, lowest, highest));
			Assert.Equal(real.Count, real.Select(o => o.Rank).Distinct().Count());
			Assert.DoesNotContain(myRank, real.Select(o => o.Rank));
			Assert.True(real.Count(o => o.Rank < myRank) >= stronger && real.Count(o => o.Rank > myRank) >= weaker);
			List<PlayerData> npcs = data.OpponentsList.Except(real).ToList();
			Assert.Equal(Enumerable.Range(1, npcs.Count).Select(i => "Rival " + i), npcs.Select(npc => npc.playerName));
			Assert.Equal(new[] { 40, 30, 20, 10 }, data.OpponentsList.Select(o => o.HonorPointsWorth));
			Assert.Equal(data.OpponentsList.Select(o => o.Rank).OrderBy(r => r), data.OpponentsList.Select(o => o.Rank));
			int scores = rivals + (myScore >= 0 ? 1 : 0);
			Assert.Equal(Enumerable.Range(scores + 1, npcs.Count), npcs.Select(npc => npc.Rank));
		}
	}

	/// <summary>
	/// The result screen counts each side's card wins: three or more, or more than the opponent's, win,
	/// which gives the player the opponent's honour points (also submitted as his score and saved in his
	/// profile) and two normal gachas; otherwise equal wins draw (one gacha) and fewer lose. Neither
	/// gives honour points; a player still beyond the board's scores gets a score of 0.
	/// </summary>
	[Theory]
	[InlineData("WWWLL", "LLLWW", "Victory!", 40, 2)]
	[InlineData("WWDDL", "LLDDW", "Victory!", 40, 2)]
	[InlineData("WWDLL", "LLDWW", "Draw!", 0, 1)]
	[InlineData("WDDLL", "LDDWW", "Defeat!", 0, 0)]
	public void TheCardWinsDecideTheResult(string mine, string theirs, string result, int honour, int gachas)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			AddRival(game, "Anna", "OPEN_CUP", 120);
			GameDataManager data = Singleton<GameDataManager>.Instance;
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			Play(game).OpponentViews[0].OnClick();
			Assert.Equal("Anna", data.OpponentData.playerName);
			uint before = belvinia.CurrentInventory.ContainsKey("C_GACHA_NORMAL") ? belvinia.CurrentInventory["C_GACHA_NORMAL"] : 0;
			CardResults(data.PlayerData.Deck.Cards, mine);
			CardResults(data.OpponentData.Deck.Cards, theirs);

			game.OpenScreen(MenuScreenType.MultiplayerResult);
			MenuScreen_MultiplayerResult screen = Current<MenuScreen_MultiplayerResult>();
			Assert.Equal(result, screen.ResultText.text);
			Assert.Equal(mine.Count(c => c == 'W').ToString(), screen.PlayerScore.text);
			Assert.Equal(theirs.Count(c => c == 'W').ToString(), screen.OpponentScore.text);
			Assert.Equal(honour + " x", screen.pointReward.text);
			Assert.True(game.RunUntil(() => data.PlayerData.TotalHonorPoints == honour));
			if (honour > 0)
			{
				Assert.True(game.RunUntil(() => ServerProperty(game, belvinia.CurrentProfile.ID, "TotalHonorPoints") == honour.ToString(), 50));
			}
			screen.IgnoreButtonPressed();
			Assert.True(game.Shown(MenuScreenType.Gacha));
			Assert.Null(data.TournamentPlayed);
			Assert.Equal(before + (uint)gachas, belvinia.CurrentInventory.ContainsKey("C_GACHA_NORMAL") ? belvinia.CurrentInventory["C_GACHA_NORMAL"] : 0);
			Assert.Equal(honour, data.PlayerData.TotalHonorPoints);
			belvinia.GetMyScore("OPEN_CUP");
			Assert.True(game.RunUntil(() => data.MyScore != null && data.MyScore.value == honour && data.MyScore.rank == 2));
		}
	}

	/// <summary>The lobby's honour rank: the last threshold (0, 200, 600) reached, and the points within it.</summary>
	[Theory]
	[InlineData(250, "Domestique", "50/400", true, 0.125f)]
	[InlineData(700, "Team leader", "400/400", false, 1f)]
	public void TheHonourRankIsTheLastThresholdReached(int points, string rank, string progress, bool progressShown, float fill)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			AddMultiplayerScreens(game);
			Singleton<GameDataManager>.Instance.PlayerData.TotalHonorPoints = points;
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiModeFirstTime));
			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiMode));
			MenuScreen_MultiMode lobby = Current<MenuScreen_MultiMode>();
			Assert.Equal(rank, lobby.GlobalRankText.text);
			Assert.Equal(progress, lobby.GlobalRankExperienceText.text);
			Assert.Equal(progressShown, lobby.GlobalRankExperienceText.gameObject.activeSelf);
			Assert.Equal(fill, lobby.ExperienceFillBar.fillAmount);
		}
	}

	/// <summary>
	/// The next participation reward not yet given, once its threshold (3, 10, 20 participations) is reached,
	/// the first one too when later thresholds are passed; none below it or once all three are given.
	/// </summary>
	[Theory]
	[InlineData(2, 0, null, 0)]
	[InlineData(10, 0, "C_GACHA_NORMAL", 1)]
	[InlineData(10, 1, "C_GACHA_SUPER", 1)]
	[InlineData(25, 3, null, 0)]
	public void AParticipationRewardNeedsItsThreshold(int participations, int given, string item, int amount)
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			Assert.NotNull(data.CurrentTournament);
			Inventory.ItemsCollection items = new Inventory.ItemsCollection();
			items["C_PARTICIPATION"] = (uint)participations;
			if (given > 0)
			{
				items["C_PARTICIPATION_REWARDS"] = (uint)given;
			}
			game.Await(done => belvinia.AddItemsToMyInventory(items, done));
			Dictionary<string, uint> before = new Dictionary<string, uint>(belvinia.CurrentInventory);
			TournamentStaticData.ParticipationReward awarded = null;
			data.TournamentParticipationRewardAwarded += reward => awarded = reward;

			data.CheckParticipationReward();
			game.RunUntil(() => awarded != null, 50);
			Assert.Equal(item != null, awarded != null);
			foreach (KeyValuePair<string, uint> count in belvinia.CurrentInventory.Where(c => c.Key != "C_PARTICIPATION_REWARDS"))
			{
				Assert.Equal((before.ContainsKey(count.Key) ? before[count.Key] : 0) + (count.Key == item ? (uint)amount : 0), count.Value);
			}
			Assert.Equal((uint)(given + (item != null ? 1 : 0)), belvinia.CurrentInventory.ContainsKey("C_PARTICIPATION_REWARDS") ? belvinia.CurrentInventory["C_PARTICIPATION_REWARDS"] : 0);
		}
	}

	/// <summary>
	/// The ended tournament's prize is the one whose rank range holds the final rank: a card for the first,
	/// then gems, gachas, coins, nothing past the last range; who has no score took no part. It is given
	/// when the popup's button is pressed, once: the lobby opened again gives nothing more.
	/// </summary>
	[Theory]
	[InlineData(0, true, "card 79")]
	[InlineData(1, true, "C_GEM 100")]
	[InlineData(9, true, "C_GACHA_HYPER 1")]
	[InlineData(10, true, "C_GOLD 1000")]
	[InlineData(100, true, null)]
	[InlineData(0, false, null)]
	public void ThePrizeIsTheOneOfTheFinalRankAndIsClaimedOnce(int rivalsAbove, bool scored, string prize)
	{
		using (GameHarness game = GameHarness.StartAtHub(DuringTheAutumnCup))
		{
			AddMultiplayerScreens(game);
			GameDataManager data = Singleton<GameDataManager>.Instance;
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			Dictionary<string, uint> before = new Dictionary<string, uint>(belvinia.CurrentInventory);
			string[] given = (prize ?? "none 0").Split(' ');
			MenuPopup_TournamentReward popup = AutumnCupEnded(game, rivalsAbove, scored);
			Assert.Equal(prize != null, popup.RewardText.gameObject.activeSelf);
			Assert.Equal(prize == null, popup.ResultText.gameObject.activeSelf);
			Assert.Equal(prize == null ? (scored ? "Autumn Cup is over.\nFinal rank: 101\n\nNo prize this time. Keep racing!" : "Autumn Cup is over.\n\nYou did not take part.") : popup.ResultText.text, popup.ResultText.text);
			if (prize != null && given[0] != "card")
			{
				Assert.Equal(given[1] + "x", popup.RewardCountText.text);
			}

			popup.OkClicked();
			Assert.True(game.RunUntil(() => !popup.gameObject.activeSelf && !MenusPopupsManager.Instance.IsInTransition()));
			Assert.True(game.RunUntil(() => (string)belvinia.CurrentProfile.properties["OldTournamentTag"] == ""));
			Assert.True(game.RunUntil(() => ServerProperty(game, belvinia.CurrentProfile.ID, "OldTournamentTag") == "", 50));
			if (given[0] == "card")
			{
				Assert.True(game.RunUntil(() => data.PlayerData.CardCollection.Any(c => c.StaticData.serialNumber == 79)));
			}
			Action prizeGiven = () =>
			{
				foreach (KeyValuePair<string, uint> count in belvinia.CurrentInventory)
				{
					Assert.Equal((before.ContainsKey(count.Key) ? before[count.Key] : 0) + (count.Key == given[0] ? uint.Parse(given[1]) : 0), count.Value);
				}
			};
			prizeGiven();

			MultiplayerButton(game);
			Assert.True(game.Shown(MenuScreenType.MultiMode));
			game.Frames(50);
			Assert.False(popup.gameObject.activeSelf);
			prizeGiven();
		}
	}

	/// <summary>
	/// In the quarter of an hour after an end, the popup says the prize comes later (as CheckOldTournament
	/// sets it); on a popup that had shown a prize before, its button then only closes it: nothing is
	/// claimed and the ended tournament is kept.
	/// </summary>
	[Fact]
	public void ThePrizeLaterPopupClaimsNothing()
	{
		using (GameHarness game = GameHarness.StartAtHub(DuringTheAutumnCup))
		{
			AddMultiplayerScreens(game);
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			MenuPopup_TournamentReward popup = AutumnCupEnded(game, 1, true);
			Dictionary<string, uint> before = new Dictionary<string, uint>(belvinia.CurrentInventory);

			popup.SetReward(null, false, false);
			popup.OkClicked();
			Assert.True(game.RunUntil(() => !popup.gameObject.activeSelf && !MenusPopupsManager.Instance.IsInTransition()));
			game.Frames(50);
			Assert.Equal(before, belvinia.CurrentInventory);
			Assert.Equal("AUTUMN_CUP", (string)belvinia.CurrentProfile.properties["OldTournamentTag"]);
		}
	}
}
