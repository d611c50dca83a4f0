using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;
using static TrialScenes;

public class SoloJobsTests
{
	// ---------------------------------------------------------------- the player, the server, the screens

	/// <summary>
	/// A logged-in player at the hub who has gone through the tutorial (the game's own end of it: the
	/// progress saved, the reward card and gems), with the solo screens' loaders in "Main".
	/// </summary>
	private static GameHarness StartSolo()
	{
		GameHarness game = GameHarness.StartAtHub();
		PlayerData player = Singleton<GameDataManager>.Instance.PlayerData;
		player.TutorialProgression = (int)PlayerData.TutorialState.Done;
		Assert.True(game.RunUntil(() => player.GetGemsCount() == 50 && MenusPopupsManager.Instance.CurrentMenuPopup() == null && !MenusPopupsManager.Instance.IsInTransition()));
		SoloScenes.AddLoaders(game.Screens);
		return game;
	}

	/// <summary>
	/// The end of a test: the requests still in flight answered (so that none reaches the next test's
	/// game), and no exception thrown by the game's code.
	/// </summary>
	private static void Settle(GameHarness game)
	{
		game.Frames(30);
		Assert.Empty(game.Exceptions);
	}

	/// <summary>The player's profile properties and inventory as the server keeps them.</summary>
	private static JsonNode Saved(GameHarness game, string what)
	{
		using (HttpClient http = new HttpClient { BaseAddress = new Uri(game.Server.BaseUrl) })
		{
			string app = Belvinia.Settings.ApplicationID;
			string id = Singleton<BelviniaManager>.Instance.CurrentProfile.id;
			http.DefaultRequestHeaders.Add("X-Application-Id", app);
			http.DefaultRequestHeaders.Add("X-Session-Token", Belvinia.Services.SessionsService.Instance.CurrentSession.token);
			if (what == "inventory")
			{
				return JsonNode.Parse(http.GetStringAsync("profiles/" + app + "/" + id + "/inventory").Result)["items"];
			}
			string criteria = Uri.EscapeDataString("{\"filters\":{\"id\":{\"value\":[\"" + id + "\"]}}}");
			return JsonNode.Parse(http.GetStringAsync("profiles/" + app + "?criteria=" + criteria).Result)[0]["properties"][what];
		}
	}

	private static int SavedCount(GameHarness game, string item)
	{
		JsonNode count = Saved(game, "inventory")[item];
		return count == null ? 0 : (int)count;
	}

	/// <summary>
	/// The player's race progression as the game saves it: the farthest race reached, and when its
	/// unlocking started (daysAgo), or none.
	/// </summary>
	private static void SaveRaceProgression(GameHarness game, int maxRaceId, double? daysAgo)
	{
		PlayerData player = Singleton<GameDataManager>.Instance.PlayerData;
		player.MaxRaceId = maxRaceId;
		player.StartUnlockDate = daysAgo.HasValue ? ServerTime.Now.AddDays(-daysAgo.Value) : DateTime.MinValue;
		string saved = player.RaceProgressionToServerString();
		Singleton<BelviniaManager>.Instance.UpdatePlayerRaceProgression();
		Assert.True(game.RunUntil(() => player.GetCurrentServerRaceProgressionString() == saved));
	}

	/// <summary>The player's scores on a stage as the game saves them (best and progression score).</summary>
	private static void SaveStageScore(GameHarness game, int stageId, int score)
	{
		PlayerData player = Singleton<GameDataManager>.Instance.PlayerData;
		player.SetBestScoreForStage(score, stageId);
		player.SetProgressionScoreForStage(score, stageId);
		string saved = player.StageProgressionToServerString();
		Singleton<BelviniaManager>.Instance.UpdatePlayerStageProgression();
		Assert.True(game.RunUntil(() => player.GetCurrentServerStageProgressionString() == saved));
	}

	/// <summary>The player puts that card of the album at that place of the deck.</summary>
	private static void PutInDeck(int serial, int index)
	{
		GameDataManager data = Singleton<GameDataManager>.Instance;
		CardData card = new CardData(data.GetCardStaticDataFromSerialNumber(serial));
		data.PlayerData.CardCollection.Add(card);
		data.SetCardAtIndexInDeck(card, index);
	}

	/// <summary>The lane that the race carousel shows for the race at that index.</summary>
	private static RaceSelectionLane Lane(RaceSelectionController races, int index)
	{
		return races.carousel.carouselArray[index].GetComponent<RaceSelectionLane>();
	}

	private static StageSelectionLane StageLane(StageSelectionController stages, int index)
	{
		return stages.carousel.carouselArray[index].GetComponent<StageSelectionLane>();
	}

	/// <summary>The player's swipe on a carousel: a drag of that speed, then the release.</summary>
	private static void Swipe(GameHarness game, Carousel carousel, float speed)
	{
		carousel.OnDragBeginEvent();
		carousel.OnDrag(new UnityEngine.EventSystems.PointerEventData { delta = new Vector2(0f, speed) });
		game.Frames(1);
		carousel.OnDragEndEvent();
		game.Frames(30);
	}

	// ---------------------------------------------------------------- the trial, as the player plays it

	/// <summary>
	/// The stage selection's Play on the stage where the carousel stands, then the race's start (see
	/// TrialScenes.Intro) and Play on the intro.
	/// </summary>
	private static TrialController PlayStage(GameHarness game)
	{
		game.OpenScreen(MenuScreenType.SoloModeStageSelection);
		UnityEngine.Object.FindObjectOfType<StageSelectionController>().PlayButtonClicked();
		Assert.True(game.Shown(MenuScreenType.TrialGameplay));
		Intro<GameplayIntroScreen>(game).PlayButtonClicked();
		return TrialController.Instance;
	}

	/// <summary>The opponent's card that the battle used (the one whose result is set).</summary>
	private static CardData FoePlayed(TrialController trial)
	{
		return trial.foeCardsDataParent.GetComponentsInChildren<CardDataForTrial>().Select(c => c.GetCardData()).Single(c => c.CardBattleResult != CardBattleController.CardBattleResultType.NONE);
	}

	/// <summary>
	/// The trial's end as MenuScreen_TrialGameplay.OnTrialEnd hands it to the results (the scores, the
	/// team's final and starting rank), on the stage and with the friend picked before; then the
	/// results until their rewards are synchronised with the server.
	/// </summary>
	private static GameplayTrialEndScreen Results(GameHarness game, int race, int stage, int total, float rank)
	{
		GameDataManager data = Singleton<GameDataManager>.Instance;
		data.SelectedRace = data.Races[race];
		data.SelectedStage = data.Races[race].Stages[stage];
		data.PlayerData.SelectedFriend = data.PlayerData.GetAvailableFriends().Last();
		data.ScoreBattle = total;
		data.ScoreActions = data.ScoreRank = data.ScoreFinal = 0;
		data.ScoreTotal = total;
		data.TeamRank = rank;
		data.InitialTeamRank = 50f;
		game.OpenScreen(MenuScreenType.SoloResult);
		GameplayTrialEndScreen results = UnityEngine.Object.FindObjectOfType<GameplayTrialEndScreen>();
		Assert.True(game.RunUntil(() => !TrialScenes.Field<bool>(results, "synchronizingReward")));
		return results;
	}

	/// <summary>
	/// A trial's controller as the gameplay screen's UI holds it, with a stage of the first race loaded
	/// as the screen loads it (its file read, its battles chosen).
	/// </summary>
	private static TrialController LoadedTrial(int stage)
	{
		GameDataManager data = Singleton<GameDataManager>.Instance;
		data.SelectedStage = data.Races[0].Stages[stage];
		TrialController trial = UnityEngine.Object.Instantiate(TrialScenes.TrialUiPrefab()).GetComponentInChildren<TrialController>();
		trial.LoadStage(data.SelectedStage);
		return trial;
	}

	// ---------------------------------------------------------------- race selection

	[Fact]
	public void RaceSelectionShowsTheReachedRaceOpenAndGoesToTheStagesOfTheChosenOne()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			game.OpenScreen(MenuScreenType.SoloMode);
			RaceSelectionController races = UnityEngine.Object.FindObjectOfType<RaceSelectionController>();

			// A new player has reached the first race only: it is open, the next one locked.
			Text raceName = UnityEngine.Object.FindObjectOfType<MenuScreen_SoloMode>().raceNameDisplay;
			Assert.True(Lane(races, 0).centerElement.activeSelf);
			Assert.False(Lane(races, 0).locker.activeSelf);
			Assert.Equal("0", Lane(races, 0).score.text);
			Assert.Equal("/15", Lane(races, 0).maxScore.text);
			Assert.True(Lane(races, 1).locker.activeSelf);
			Assert.False(Lane(races, 1).centerElement.activeSelf);
			Assert.Equal("Coast Classic", raceName.text);

			// The locked race can be looked at, not chosen.
			Swipe(game, races.carousel, -30f);
			Assert.Equal("Valley Tour", raceName.text);
			races.OnSelectButtonClick();
			game.Frames(10);
			Assert.Equal(MenuScreenType.SoloMode, game.Screens.ActualScreen);

			Swipe(game, races.carousel, 30f);
			Assert.Equal("Coast Classic", raceName.text);
			races.OnSelectButtonClick();
			Assert.True(game.Shown(MenuScreenType.SoloModeStageSelection));
			Assert.Same(data.Races[0], data.SelectedRace);
			Settle(game);
		}
	}

	[Fact]
	public void TheReachedRaceWaitsItsDaysAndItsFirstUnlockIsFree()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			SaveRaceProgression(game, 1, 1.0);
			game.OpenScreen(MenuScreenType.SoloMode);
			RaceSelectionController races = UnityEngine.Object.FindObjectOfType<RaceSelectionController>();

			// The race reached a day ago waits one day more (raceUnlockWaitDays 2): the carousel shows it.
			Assert.Equal("Valley Tour", UnityEngine.Object.FindObjectOfType<MenuScreen_SoloMode>().raceNameDisplay.text);
			Assert.True(data.Races[1].Locked);
			Assert.True(Lane(races, 1).lockedItems.activeSelf);
			Assert.Equal("1d", Lane(races, 1).ClockTimer.text);
			Assert.Equal("Wait 1 days or invite friends", races.unlockBar.waitTime.text);
			Assert.True(races.topBar.UnlockBar.activeSelf);
			Assert.Equal("Unlock now: free", races.botBar.IapUnlockButtonText.text);
			Assert.True(races.botBar.PointingHand.activeSelf);

			// The first unlock is offered: the race opens at once and the server keeps it.
			UnityEngine.Object.FindObjectOfType<MenuScreen_SoloMode>().UnlockWithIAPClicked();
			Assert.True(game.RunUntil(() => data.PlayerData.GetCurrentServerRaceProgressionString() == "1_00010101000000" && MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			Assert.False(data.Races[1].Locked);
			Assert.True(Lane(races, 1).centerElement.activeSelf);
			Assert.Equal("1_00010101000000", (string)Saved(game, "RacesProgression"));
			Settle(game);
		}
	}

	[Fact]
	public void AReachedRaceOpensWhenItsWaitIsOverOrWithAnUnlockToken()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			SaveRaceProgression(game, 1, 2.1);
			game.OpenScreen(MenuScreenType.SoloMode);
			// Two days have passed since the race was reached: it opens as it is shown.
			Assert.True(game.RunUntil(() => data.PlayerData.GetCurrentServerRaceProgressionString() == "1_00010101000000"));
			Assert.False(data.Races[1].Locked);
			Assert.Equal("1_00010101000000", (string)Saved(game, "RacesProgression"));

			// The next race reached an hour ago, and a race unlock token bought earlier: showing the
			// race selection uses the token up.
			game.OpenScreen(MenuScreenType.HubMain);
			SaveRaceProgression(game, 2, 1.0 / 24);
			Belvinia.Entities.Inventory.ItemsCollection token = new Belvinia.Entities.Inventory.ItemsCollection();
			token["C_RACE_UNLOCK_TOKEN"] = 1;
			Singleton<BelviniaManager>.Instance.AddItemsToMyInventory(token);
			Assert.True(game.RunUntil(() => Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("C_RACE_UNLOCK_TOKEN")));
			Assert.True(data.Races[2].Locked);
			game.OpenScreen(MenuScreenType.SoloMode);
			Assert.True(game.RunUntil(() => !data.Races[2].Locked && MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			Assert.Equal(0u, Singleton<BelviniaManager>.Instance.CurrentInventory["C_RACE_UNLOCK_TOKEN"]);
			Assert.Equal("2_00010101000000", (string)Saved(game, "RacesProgression"));
			Settle(game);
		}
	}

	[Fact]
	public void AnUnlockByPurchaseStaysUnpaid()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			SaveRaceProgression(game, 2, 1.0);
			string saved = data.PlayerData.RaceProgressionToServerString();
			game.OpenScreen(MenuScreenType.SoloMode);
			RaceSelectionController races = UnityEngine.Object.FindObjectOfType<RaceSelectionController>();
			Assert.False(races.botBar.PointingHand.activeSelf);

			UnityEngine.Object.FindObjectOfType<MenuScreen_SoloMode>().UnlockWithIAPClicked();
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal(Localization.Get("IAP_FAILED_TITLE"), BootScene.Notification.Title.text);
			Assert.True(data.Races[2].Locked);
			Assert.Equal(saved, (string)Saved(game, "RacesProgression"));
			Assert.Null(Saved(game, "inventory")["C_RACE_UNLOCK_TOKEN"]);
			Settle(game);
		}
	}

	// ---------------------------------------------------------------- stage selection

	[Fact]
	public void StageSelectionOpensTheStagesWhoseStarsAreReachedAndPlaySpendsTheEnergyForTheTrial()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			SaveStageScore(game, 0, 50000);
			game.OpenScreen(MenuScreenType.SoloModeStageSelection);
			StageSelectionController stages = UnityEngine.Object.FindObjectOfType<StageSelectionController>();

			// Two stars on the first stage open the second (1 star needed), not the third (3 needed).
			Assert.Equal("x2", stages.stars.text);
			Assert.Equal(new[] { 1f, 1f, 0f, 0f, 0f }, StageLane(stages, 0).Stars.images.Select(i => i.fillAmount));
			Assert.False(StageLane(stages, 1).lockedItems.activeSelf);
			Assert.True(StageLane(stages, 2).lockedItems.activeSelf);
			Assert.Equal("x3", StageLane(stages, 2).starsToUnlockText.text);
			// The carousel stands on the first stage not played yet.
			Assert.Equal("Lighthouse Climb", stages.StageNameToDisplay.text);
			Assert.True(stages.PlayButton.activeSelf);
			Swipe(game, stages.carousel, -60f);
			Assert.Equal("Dune Road", stages.StageNameToDisplay.text);
			Assert.False(stages.PlayButton.activeSelf);
			Swipe(game, stages.carousel, 30f);
			Assert.Equal("Lighthouse Climb", stages.StageNameToDisplay.text);

			Assert.Equal(30u, data.PlayerData.GetEnergyCount());
			stages.PlayButtonClicked();
			Assert.True(game.Shown(MenuScreenType.TrialGameplay));
			Assert.Same(data.Races[0].Stages[1], data.SelectedStage);
			Assert.Equal(25u, data.PlayerData.GetEnergyCount());
			Assert.Equal(25, (int)Saved(game, "inventory")["C_ENERGY"]);
			Settle(game);
		}
	}

	// ---------------------------------------------------------------- the trial

	[Fact]
	public void AWholeSoloTrialRunsFromTheStageSelectionToTheSavedResults()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			TrialController trial = PlayStage(game);

			// The stage's file: 40 km, five battles, of which a player with no star plays three, the
			// mandatory ones, in km order.
			Assert.Equal(40f, trial.TrialKmLength);
			Assert.Equal(5, trial.CardBattleConfigurations.Length);
			Assert.Equal(new[] { 8f, 16f, 38f }, trial.ChallengeToBePlayer.Select(c => c.kmPosition));
			// The player's four deck cards, the leader first, and the friend's leader card.
			CardRepresentationForBattle[] cards = PlayerCards(trial);
			Assert.Equal(data.PlayerData.Deck.Cards.Take(4), cards.Take(4).Select(c => c.cardDataForTrial.GetCardData()));
			Assert.True(cards[0].cardDataForTrial.IsLeader());
			Assert.Same(data.PlayerData.SelectedFriend.GetLeaderCard(), cards[4].cardDataForTrial.GetCardData());
			Assert.Equal(PlayerData.FriendRelation.NPC, data.PlayerData.SelectedFriend.FriendStatus);

			TrialGeographical3dView map = UnityEngine.Object.FindObjectOfType<TrialGeographical3dView>();
			Assert.Equal(new[] { 8f, 16f, 24f, 32f, 38f, 40f }, map.LMarker.Select(m => m.CompletionToAppear * 40f).Select(km => (float)Math.Round(km, 3)));
			for (int i = 0; i < 3; i++)
			{
				CardBattleController battle = CardChoice(game);
				// The race has come to the battle's km, its marker reached on the map.
				Assert.Equal(trial.ChallengeToBePlayer[i].kmPosition, trial.GetKmDone());
				Assert.True(map.LMarker[Array.IndexOf(trial.CardBattleConfigurations, trial.ChallengeToBePlayer[i])].IsActivated);
				float rank = trial.teamRank;
				CardRepresentationForBattle card = cards.Where(c => c.cardDataForTrial.IsUsable()).OrderByDescending(c => c.GetSingleStatBattleValue(battle.GetBattleStat())).First();
				PlayCard(game, battle, card, "GGG");
				// The team's rank moves by the step the battle shows, except on a draw.
				int step = int.Parse(TrialScenes.Field<RectTransform>(battle, "endTextNewRankTransform").Find("End Text - NewRank Value").GetComponent<Text>().text);
				bool draw = card.cardDataForTrial.GetCardData().CardBattleResult == CardBattleController.CardBattleResultType.DRAW;
				Assert.Equal(draw ? rank : Mathf.Max(1, Mathf.RoundToInt(rank) - step), trial.teamRank);
				Assert.Equal(Mathf.RoundToInt(trial.teamRank).ToString(), trial.uiRankLabel.text);
				Assert.False(card.cardDataForTrial.IsUsable());
			}

			// The trial's end at the arrival, the avatar at the end of the map's road; its scores handed
			// to the results, which add them up.
			Assert.True(game.Shown(MenuScreenType.SoloResult, 5000));
			Assert.Equal(40f, trial.GetKmDone());
			Assert.True(map.LMarker.All(m => m.IsActivated));
			Assert.Equal(map.GetPointFromCompletion(1f), map.PlayerAvatar.localPosition);
			int total = trial.GetTotalScoreForBattles() + trial.GetTotalScoreForCriticalMoment() + trial.GetScoreForRank(Mathf.RoundToInt(trial.teamRank));
			Assert.Equal(trial.GetTotalScoreForBattles(), data.ScoreBattle);
			Assert.Equal(trial.GetTotalScoreForCriticalMoment(), data.ScoreActions);
			Assert.Equal(total, data.ScoreTotal);
			GameplayTrialEndScreen results = UnityEngine.Object.FindObjectOfType<GameplayTrialEndScreen>();
			Assert.Equal(total.ToString("### ### ##0"), results.subScreen1_scoreTotalLabel.text);
			Assert.Equal(data.GetStageStarsForScore(total), data.PlayerData.StarsForStage(0));

			// Past the two sub-screens, back to the stage selection with the rewards and the
			// stage's score saved on the server.
			Assert.True(game.RunUntil(() => results.ContinueButtonTween.gameObject.activeSelf));
			results.FirstContinueButtonClicked();
			Assert.True(game.RunUntil(() => !results.ResultText.gameObject.activeSelf));
			Assert.True(results.ContinueButton.activeSelf);
			results.ContinueButtonClicked();
			MenuScreenType next = results.subScreen2_gatchaRewardLabel.text.Trim() == "0 x" ? MenuScreenType.SoloModeStageSelection : MenuScreenType.Gacha;
			Assert.True(game.Shown(next));
			Assert.Equal("0_" + total + "_" + total, (string)Saved(game, "StagesProgression"));
			Assert.Equal(total, data.PlayerData.BestScoreForStage(0));
			Assert.Equal((int)data.PlayerData.GetCoinsCount(), (int)Saved(game, "inventory")["C_GOLD"]);
			Settle(game);
		}
	}

	[Fact]
	public void ACardBattleAppliesTheLeadersSkillAndIsWonOnTheMarginOfItsStat()
	{
		using (GameHarness game = StartSolo())
		{
			// The leader sprints 95 and lends the other riders 8 in the sprint (its leader skill).
			PutInDeck(76, 0);
			TrialController trial = PlayStage(game);
			CardBattleController battle = CardChoice(game);
			Assert.Equal(CardData.StatType.SPRINTER, battle.GetBattleStat());
			CardRepresentationForBattle[] cards = PlayerCards(trial);
			// (A friend's passive skill may add to all the stats: SkillBonus_AllStats.)
			int leader = 95 + (int)cards[0].cardDataForTrial.SkillBonus_AllStats;
			Assert.Equal(leader, cards[0].GetSingleStatBattleValue(CardData.StatType.SPRINTER));
			Assert.Equal(0f, cards[0].cardDataForTrial.SkillBonus_Sprint);
			foreach (CardRepresentationForBattle card in cards.Skip(1))
			{
				CardDataForTrial rider = card.cardDataForTrial;
				Assert.Equal(8f, rider.SkillBonus_Sprint);
				Assert.Equal(rider.GetCardData().GetTrueStat(CardData.StatType.SPRINTER) + (int)rider.SkillBonus_AllStats + 8, card.GetSingleStatBattleValue(CardData.StatType.SPRINTER));
			}

			// The riders on the road, the camera following the first along its spline.
			TrialBattleRoadController road = battle.trialBattleRoadController;
			Assert.True(road.GetFirstEntity().coords.x > 20f);
			Assert.Equal(road.GetFirstEntity().coords.x / road.roadLength, road.GameplayCamera.GetComponent<MoveAndLookAtSpline>().Progress, 3);
			PlayCard(game, battle, cards[0], "");
			// No opponent card (46, 29, 29, 31, 32) can beat 95: the AI throws its best or its worst.
			CardData foe = FoePlayed(trial);
			int margin = leader - foe.GetTrueStat(CardData.StatType.SPRINTER);
			Assert.Contains(foe.StaticData.serialNumber, new[] { 1, 2 });
			Assert.Equal(CardBattleController.CardBattleResultType.WIN, cards[0].cardDataForTrial.GetCardData().CardBattleResult);
			Assert.Equal(CardBattleController.CardBattleResultType.LOSE, foe.CardBattleResult);
			Assert.Equal(new[] { 0 }, trial.LCriticalMomentResult);
			// A victory's 10000 and the margin; the rank climbs by a full step: 50 / 3 battles, rounded up.
			Assert.Equal(10000 + margin, trial.GetTotalScoreForBattles());
			Assert.Equal(33f, trial.teamRank);
			Assert.False(cards[0].cardDataForTrial.IsUsable());
			// On the road, the player's team sprints away and the opponents tire.
			foreach (TrialBattleRoadCyclist cyclist in road.Peloton.LCyclist)
			{
				Assert.Equal(cyclist.RiderType == TrialBattleRoadCyclist.RiderTypeEnum.Opponent ? TrialBattleRoadCyclist.CyclistBehaviourType.EXHAUSTED : TrialBattleRoadCyclist.CyclistBehaviourType.WINNER, cyclist.cyclistBehaviourType);
			}
			Settle(game);
		}
	}

	/// <summary>
	/// A margin within 20 goes to the sprint. Each round, a tap in the green scores 3 and 1 more a
	/// green in a row, in the orange 2, elsewhere nothing and the run of greens ends; a round let go
	/// scores nothing but keeps the run. The foe (the scene's tuning) scores 2 after each round it is
	/// behind. The points change the margin, the result and the battle's score.
	/// </summary>
	[Theory]
	[InlineData("GGG", 12)]
	[InlineData("GOG", 9)]
	[InlineData("GMG", 6)]
	[InlineData("GTG", 7)]
	[InlineData("MTM", 0)]
	public void AMarginWithinTwentyGoesToTheSprintWhosePointsChangeTheBattle(string taps, int points)
	{
		using (GameHarness game = StartSolo())
		{
			// The deck's best sprinter (54) makes the AI throw its best (46) or its worst (29); the
			// card played sprints 38, within 20 of both.
			PutInDeck(1, 0);
			PutInDeck(5, 1);
			TrialController trial = PlayStage(game);
			CardBattleController battle = CardChoice(game);
			CardRepresentationForBattle card = PlayerCards(trial)[1];
			int played = card.GetSingleStatBattleValue(CardData.StatType.SPRINTER);
			CriticalMomentController moment = PlayCard(game, battle, card, taps);
			Assert.NotNull(moment);

			int margin = played - FoePlayed(trial).GetTrueStat(CardData.StatType.SPRINTER);
			Assert.Equal(margin, moment.skillDifference);
			// The player's points after each round (greens in a row: 3, 4, 5...), and the foe's answer.
			int foe = 0;
			int sum = 0;
			int run = 0;
			foreach (char tap in taps)
			{
				sum += tap == 'G' ? 3 + run : tap == 'O' ? 2 : 0;
				run = tap == 'G' ? run + 1 : tap == 'M' ? 0 : run;
				foe += margin + sum - foe >= 1 ? 2 : 0;
			}
			Assert.Equal(points, sum);
			Assert.Equal(points, moment.GetPlayerBonus());
			Assert.Equal(foe, moment.GetEnemyBonus());
			int final = margin + points - foe;
			CardBattleController.CardBattleResultType result = final > 0 ? CardBattleController.CardBattleResultType.WIN : final < 0 ? CardBattleController.CardBattleResultType.LOSE : CardBattleController.CardBattleResultType.DRAW;
			Assert.Equal(result, card.cardDataForTrial.GetCardData().CardBattleResult);
			if (result == CardBattleController.CardBattleResultType.LOSE)
			{
				Assert.Empty(trial.LCriticalMomentResult);
				Assert.Equal(0, trial.GetTotalScoreForBattles());
			}
			else
			{
				Assert.Equal(new[] { points }, trial.LCriticalMomentResult);
				Assert.Equal(10000 + Math.Max(0, final) + 100 * points, trial.GetTotalScoreForBattles());
			}
			Settle(game);
		}
	}

	/// <summary>
	/// A battle won without a sprint, after one won in a sprint, scores its victory and the margins so
	/// far, and no sprint points: the sprinter (38) is within 20 of the foe's card and wins the sprint
	/// with 12 points, the climber (93) wins the climb by more than 20.
	/// </summary>
	[Fact]
	public void AWinWithoutASprintAfterOneWithASprintScoresNoSprintPoints()
	{
		using (GameHarness game = StartSolo())
		{
			PutInDeck(1, 0);
			PutInDeck(5, 1);
			PutInDeck(77, 2);
			TrialController trial = PlayStage(game);
			CardRepresentationForBattle[] cards = PlayerCards(trial);
			Assert.NotNull(PlayCard(game, CardChoice(game), cards[1], "GGG"));
			Assert.Equal(new[] { 12 }, trial.LCriticalMomentResult);
			CardData sprinted = FoePlayed(trial);
			int firstMargin = trial.GetTotalScoreForBattles() - 10000 - 1200;

			CardBattleController battle = CardChoice(game);
			// Read while the battle's skills apply (a friend's passive skill may add to all the stats).
			int climber = cards[2].GetSingleStatBattleValue(CardData.StatType.CLIMBER);
			Assert.Null(PlayCard(game, battle, cards[2], ""));
			CardData climbed = trial.foeCardsDataParent.GetComponentsInChildren<CardDataForTrial>().Select(c => c.GetCardData()).Single(c => c.CardBattleResult != CardBattleController.CardBattleResultType.NONE && c != sprinted);
			int margin = climber - climbed.GetTrueStat(CardData.StatType.CLIMBER);
			Assert.Equal(CardBattleController.CardBattleResultType.WIN, cards[2].cardDataForTrial.GetCardData().CardBattleResult);
			Text points = TrialScenes.Field<RectTransform>(battle, "endTextBattlePointsTransform").Find("End Text - BattlePoints Score").GetComponent<Text>();
			Assert.Equal((10000 + firstMargin + margin).ToString(), points.text);
			Settle(game);
		}
	}

	/// <summary>
	/// The finish is decided on two stats, sprint and rouleur, and so is the rank's step: a card that
	/// outsprints every foe card but loses on the two (in a sprint let go) moves the rank back; one
	/// that is outsprinted but wins on the two by more than 20 moves it forward.
	/// </summary>
	[Theory]
	[InlineData(48, 1, CardBattleController.CardBattleResultType.LOSE)]
	[InlineData(10, 95, CardBattleController.CardBattleResultType.WIN)]
	public void TheFinishMovesTheRankOnItsTwoStats(int sprint, int rouleur, CardBattleController.CardBattleResultType result)
	{
		using (GameHarness game = StartSolo())
		{
			CardData finisher = Singleton<GameDataManager>.Instance.PlayerData.Deck.Cards[1];
			finisher.minStatSprinter = sprint;
			finisher.minStatRouleur = rouleur;
			TrialController trial = PlayStage(game);
			CardRepresentationForBattle[] cards = PlayerCards(trial);
			PlayCard(game, CardChoice(game), cards[2], "GGG");
			PlayCard(game, CardChoice(game), cards[3], "GGG");
			CardBattleController battle = CardChoice(game);
			Assert.Equal(38f, trial.GetKmDone());
			float rank = trial.teamRank;
			PlayCard(game, battle, cards[1], "TTT");
			Assert.Equal(result, finisher.CardBattleResult);
			Assert.True(result == CardBattleController.CardBattleResultType.WIN ? trial.teamRank <= rank : trial.teamRank >= rank);
			Settle(game);
		}
	}

	// ---------------------------------------------------------------- the results

	/// <summary>
	/// The results of a first race on a stage: its stars for the total score; coins and normal gachas
	/// by the player's place among the three NPCs (120000, 80000, 40000): 300 and 1, 200 and 1, 150,
	/// 100; nothing when the team ends behind its starting rank; a super gacha in place of the
	/// normal ones the first time the stage reaches five stars. All of it saved on the server.
	/// </summary>
	[Theory]
	[InlineData(130000, 40f, "Victory", 4, 300, "C_GACHA_NORMAL", 1)]
	[InlineData(100000, 40f, "Victory", 3, 200, "C_GACHA_NORMAL", 1)]
	[InlineData(60000, 40f, "Victory", 2, 150, "C_GACHA_NORMAL", 0)]
	[InlineData(30000, 50f, "Victory", 1, 100, "C_GACHA_NORMAL", 0)]
	[InlineData(60000, 51f, "Defeat", 2, 0, "C_GACHA_NORMAL", 0)]
	[InlineData(150000, 10f, "Victory", 5, 300, "C_GACHA_SUPER", 1)]
	public void TheResultsGiveTheStarsAndTheRewardsOfTheScoreAndSaveThem(int total, float rank, string result, int stars, int coins, string gacha, int gachas)
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			int gold = SavedCount(game, "C_GOLD");
			int boxes = SavedCount(game, gacha);
			GameplayTrialEndScreen results = Results(game, 0, 0, total, rank);

			Assert.Equal(result, results.ResultText.text);
			Assert.Equal(total.ToString("### ### ##0"), results.subScreen1_scoreTotalLabel.text);
			Assert.Equal(stars, data.PlayerData.StarsForStage(0));
			Assert.Equal(coins.ToString("### ### ##0") + " x", results.subScreen2_coinsRewardLabel.text);
			Assert.Equal(gachas.ToString("### ### ##0") + " x", results.subScreen2_gatchaRewardLabel.text);
			Assert.Equal(gold + coins, SavedCount(game, "C_GOLD"));
			Assert.Equal(boxes + gachas, SavedCount(game, gacha));
			Assert.Equal("0_" + total + "_" + total, (string)Saved(game, "StagesProgression"));
			Settle(game);
		}
	}

	/// <summary>
	/// The last stage of the race, played for the first time to five stars when the other stages
	/// have theirs: the race is finished (two hyper gachas), the stage keeps its best score and adds
	/// up its progression, and the next race starts unlocking (its wait saved). Past the results, the
	/// gacha screen opens, to lead back to the race selection.
	/// </summary>
	[Fact]
	public void FinishingTheLastStageOfARaceRewardsItAndStartsUnlockingTheNextRace()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			SaveStageScore(game, 0, 140000);
			SaveStageScore(game, 1, 140000);
			SaveStageScore(game, 2, 80000);
			Assert.False(data.Races[0].Stages[2].Locked);
			int hyper = SavedCount(game, "C_GACHA_HYPER");
			GameplayTrialEndScreen results = Results(game, 0, 2, 65000, 30f);

			Assert.Equal(5, data.PlayerData.StarsForStage(2));
			Assert.Equal("2 x", results.subScreen2_gatchaRewardLabel.text.Trim());
			Assert.Equal(hyper + 2, SavedCount(game, "C_GACHA_HYPER"));
			Assert.Equal(80000, data.PlayerData.BestScoreForStage(2));
			Assert.Contains("2_80000_145000", (string)Saved(game, "StagesProgression"));
			Assert.Equal(1, data.PlayerData.MaxRaceId);
			Assert.True(data.Races[1].Locked);
			Assert.Equal(data.PlayerData.RaceProgressionToServerString(), (string)Saved(game, "RacesProgression"));
			Assert.InRange(data.Races[1].TimeLeftToUnlock().TotalDays, 1.99, 2.0);

			Assert.True(game.RunUntil(() => results.ContinueButtonTween.gameObject.activeSelf));
			results.FirstContinueButtonClicked();
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal("Race finished", BootScene.Notification.Title.text);
			BootScene.Notification.YesButtonClick();
			results.ContinueButtonClicked();
			Assert.True(game.Shown(MenuScreenType.Gacha));
			Assert.Equal(MenuScreenType.SoloMode, MenuScreen_Gacha.nextScreen);
			Settle(game);
		}
	}

	// ---------------------------------------------------------------- the rules the trial rests on

	[Fact]
	public void ABattleScoresTheVictoryTheMarginsSoFarTheSprintCappedAndTheRunOfWins()
	{
		using (GameHarness game = StartSolo())
		{
			TrialController trial = LoadedTrial(0);
			CardData player = new CardData();
			CardData foe = new CardData();

			trial.CardStatBattleResultNotification(30, CardBattleController.CardBattleResultType.WIN, player, foe);
			Assert.Equal(10030, trial.GetBattleScore());
			Assert.Equal(0, trial.GetChainBonusForCurrentBattle());
			trial.AddCurrentBattleScoreToTotal();

			// A second win in a row, after a sprint of 12 points (100 each): the margins add up, and
			// the run of two wins is worth a fifth of a victory.
			trial.LCriticalMomentResult.Add(12);
			trial.CardStatBattleResultNotification(10, CardBattleController.CardBattleResultType.WIN, player, foe);
			Assert.Equal(10000 + 40 + 1200, trial.GetBattleScore());
			Assert.Equal(2000, trial.GetChainBonusForCurrentBattle());
			trial.AddCurrentBattleScoreToTotal();
			Assert.Equal(10030 + 13240, trial.GetTotalScoreForBattles());

			// A loss ends the run and adds no margin; a sprint's points count at most 5000.
			trial.CardStatBattleResultNotification(-5, CardBattleController.CardBattleResultType.LOSE, player, foe);
			trial.LCriticalMomentResult.Add(80);
			trial.CardStatBattleResultNotification(0, CardBattleController.CardBattleResultType.DRAW, player, foe);
			Assert.Equal(10000 + 40 + 5000, trial.GetBattleScore());
			Assert.Equal(0, trial.GetChainBonusForCurrentBattle());
			Assert.Equal(1200 + 5000, trial.GetTotalScoreForCriticalMoment());
			Assert.Equal(2, trial.GetNumberOfVictiories());
			Settle(game);
		}
	}

	/// <summary>
	/// The rank step of a battle: the starting rank shared over the battles (50 / 3), scaled by the
	/// strength gap over 0.6 of the opponent's strength, at most one share either way, never taking
	/// the rank below 1; then the rank moves by the step shown, and stays at 1 or more.
	/// </summary>
	[Theory]
	[InlineData(80, 50, 50f, 16.6667f, 17, 33f)]
	[InlineData(55, 50, 50f, 2.7778f, 3, 47f)]
	[InlineData(50, 50, 50f, 0f, 0, 50f)]
	[InlineData(40, 50, 50f, -5.5556f, -6, 56f)]
	[InlineData(20, 60, 50f, -16.6667f, -17, 67f)]
	[InlineData(80, 50, 3f, 2f, 5, 1f)]
	public void TheRankMovesByAStepOfTheStrengthGap(int player, int foe, float rank, float step, int shown, float newRank)
	{
		using (GameHarness game = StartSolo())
		{
			TrialController trial = LoadedTrial(0);
			Assert.Equal(3, trial.GetCardBattleConfigurationsCount());
			trial.teamRank = rank;
			trial.LastPlayerCardStrength = player;
			trial.LastOpponentCardStrength = foe;
			Assert.Equal(step, trial.ComputeRankStep(), 3);
			trial.UpdateRank(shown);
			Assert.Equal(newRank, trial.teamRank);
			Settle(game);
		}
	}

	/// <summary>The rank's score: tenths of 100000 for the first five, then down from 50000 at 6th to 0 at 100th.</summary>
	[Theory]
	[InlineData(1, 100000)]
	[InlineData(5, 60000)]
	[InlineData(6, 50000)]
	[InlineData(53, 25000)]
	[InlineData(100, 0)]
	[InlineData(101, 0)]
	[InlineData(0, 0)]
	public void TheFinalRankScores(int rank, int score)
	{
		using (GameHarness game = StartSolo())
		{
			Assert.Equal(score, LoadedTrial(0).GetScoreForRank(rank));
			Settle(game);
		}
	}

	/// <summary>Stars by the thresholds scoreStar1..5 (20000, 50000, 80000, 110000, 140000), in whole and in part.</summary>
	[Theory]
	[InlineData(0, 0, 0f)]
	[InlineData(10000, 0, 0.5f)]
	[InlineData(20000, 1, 1f)]
	[InlineData(35000, 1, 1.5f)]
	[InlineData(125000, 4, 4.5f)]
	[InlineData(140000, 5, 5f)]
	[InlineData(500000, 5, 5f)]
	public void AScoreGivesItsStars(int score, int stars, float part)
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			Assert.Equal(stars, data.GetStageStarsForScore(score));
			Assert.Equal(part, data.GetStageStarsForScore_Float(score), 4);
			Settle(game);
		}
	}

	/// <summary>
	/// The battles a stage plays by its stars: from numberOfTrial0star (3) to numberOfTrial5star (5),
	/// the mandatory ones first, the others drawn, in km order; and the team starts 10 places higher
	/// a star, not above 10th.
	/// </summary>
	[Theory]
	[InlineData(0, 3, 50f)]
	[InlineData(80000, 4, 20f)]
	[InlineData(140000, 5, 10f)]
	public void AStagePlaysMoreBattlesFromAHigherRankWithItsStars(int score, int battles, float startingRank)
	{
		using (GameHarness game = StartSolo())
		{
			Singleton<GameDataManager>.Instance.PlayerData.SetProgressionScoreForStage(score, 0);
			TrialController trial = LoadedTrial(0);
			List<CardBattleConfiguration> played = trial.ChallengeToBePlayer;
			Assert.Equal(battles, played.Count);
			Assert.Subset(new HashSet<CardBattleConfiguration>(played), new HashSet<CardBattleConfiguration>(trial.CardBattleConfigurations.Where(c => c.isMandatory)));
			Assert.Equal(played.Select(c => c.kmPosition).OrderBy(km => km), played.Select(c => c.kmPosition));
			Assert.Equal(startingRank, trial.initialTeamRank);
			Settle(game);
		}
	}
}

/// <summary>
/// What the solo screens' additive scenes hold for the code that runs on them (scenes are not written):
/// the race selection, the stage selection and the results, each in its own scene with its loader in
/// "Main"; the trial's screen and scenes are TrialScenes'.
/// </summary>
public static class SoloScenes
{
	public static void AddLoaders(MenusScreensManager screens)
	{
		BootScene.AddScreenLoader(screens, MenuScreenType.SoloMode, "SoloMode_Additive", BuildRaceSelection);
		BootScene.AddScreenLoader(screens, MenuScreenType.SoloModeStageSelection, "SoloModeStageSelection_Additive", BuildStageSelection);
		TrialScenes.AddTrialGameplay(screens);
		BootScene.AddScreenLoader(screens, MenuScreenType.SoloResult, "SoloResult_Additive", BuildResults);
		BootScene.AddScreenLoader(screens, MenuScreenType.Gacha, "Gacha_Additive");
	}

	/// <summary>A Text under its own parent (the code hides the parent).</summary>
	private static Text Label(string name, Transform parent)
	{
		return Add<Text>(name, Rect(name + " box", parent));
	}

	/// <summary>The race selection: the globe, the carousel of races, its bars and buttons.</summary>
	private static void BuildRaceSelection()
	{
		RectTransform root = Rect("Solo mode", null);
		MenuScreen_SoloMode screen = root.gameObject.AddComponent<MenuScreen_SoloMode>();
		RaceSelectionController controller = root.gameObject.AddComponent<RaceSelectionController>();
		screen.screenName = MenuScreenType.SoloMode;
		screen.worldGlobe = Child("Globe", root);
		controller.earth = Add<CameraEarthViewRotation>("Globe camera", screen.worldGlobe.transform);
		controller.earth.earthCamera = controller.earth.gameObject.AddComponent<Camera>();
		screen.selectionTrail = new GameObject("Selection trail");
		screen.raceNameDisplay = Label("Race name", root);
		screen.lineStartingPoint = new GameObject("Line start").transform;
		screen.lineEndingPoint = new GameObject("Line end").transform;

		GameObject lane = UiPrefab("Race lane");
		RaceSelectionLane raceLane = lane.AddComponent<RaceSelectionLane>();
		raceLane.raceName = Add<Text>("Name", lane.transform);
		raceLane.maxScore = Add<Text>("Max score", lane.transform);
		raceLane.score = Add<Text>("Score", lane.transform);
		raceLane.ClockTimer = Add<Text>("Clock", lane.transform);
		raceLane.progressBar = Add<Image>("Progress", lane.transform);
		raceLane.friendProfilePicture = Add<Image>("Friend", lane.transform);
		raceLane.FriendProfilePictureDownloadable = raceLane.friendProfilePicture.gameObject.AddComponent<ImageDownloadable>();
		raceLane.shiningEffect = Add<Image>("Shine", lane.transform);
		raceLane.shiningEffect.gameObject.AddComponent<TweenForUi>();
		raceLane.locker = Ui<TweenForUi>("Locker", lane.transform).gameObject;
		raceLane.lockedItems = Ui<TweenForUi>("Locked items", lane.transform).gameObject;
		raceLane.centerElement = Child("Center", lane.transform);

		RectTransform carouselRoot = Rect("Carousel", root);
		screen.carousel = controller.carousel = carouselRoot.gameObject.AddComponent<Carousel>();
		screen.filler = controller.carouselFiller = carouselRoot.gameObject.AddComponent<RaceCarouselFiller>();
		screen.carousel.carouselFiller = screen.filler;
		screen.filler.carousel = screen.carousel;
		screen.filler.LanePrefab = lane;

		controller.trophies = Add<RaceSelectionTrophyBar>("Trophies", root);
		controller.trophies.bronze = Add<Text>("Bronze", controller.trophies.transform);
		controller.trophies.silver = Add<Text>("Silver", controller.trophies.transform);
		controller.trophies.gold = Add<Text>("Gold", controller.trophies.transform);
		controller.unlockBar = Add<RaceSelectionTopBarUnlock>("Unlock bar", root);
		controller.unlockBar.waitTime = Add<Text>("Wait", controller.unlockBar.transform);
		controller.unlockBar.friendToInvite = Add<Text>("Invite", controller.unlockBar.transform);
		controller.topBar = Add<RaceSelectionTopBarController>("Top bar", root);
		controller.topBar.TrophyBar = Ui<TweenForUi>("Trophy bar", controller.topBar.transform).gameObject;
		controller.topBar.UnlockBar = Ui<TweenForUi>("Unlock bar", controller.topBar.transform).gameObject;
		controller.topBar.LockedBar = Ui<TweenForUi>("Locked bar", controller.topBar.transform).gameObject;
		RaceSelectionBotBarController bottom = controller.botBar = Add<RaceSelectionBotBarController>("Bottom bar", root);
		bottom.LockedButtonTween = Ui<TweenForUi>("Locked buttons", bottom.transform);
		bottom.lockedButtons = bottom.LockedButtonTween.gameObject;
		bottom.SelectButtonTween = Ui<TweenForUi>("Select button", bottom.transform);
		bottom.selectButton = bottom.SelectButtonTween.gameObject;
		bottom.inviteButton = Rect("Invite button", bottom.lockedButtons.transform).gameObject;
		bottom.payButton = Rect("Pay button", bottom.lockedButtons.transform).gameObject;
		bottom.IapUnlockButtonText = Add<Text>("Unlock price", bottom.payButton.transform);
		bottom.PointingHand = Rect("Hand", bottom.payButton.transform).gameObject;
		bottom.PointingHand.SetActive(false);
	}

	/// <summary>The stage selection: the race's map, the carousel of stages, the trophies and Play.</summary>
	private static void BuildStageSelection()
	{
		RectTransform root = Rect("Stage selection", null);
		StageSelectionController screen = root.gameObject.AddComponent<StageSelectionController>();
		screen.screenName = MenuScreenType.SoloModeStageSelection;
		screen.bronze = Add<Text>("Bronze", root);
		screen.silver = Add<Text>("Silver", root);
		screen.gold = Add<Text>("Gold", root);
		screen.stars = Add<Text>("Stars", root);
		screen.PlayButton = Rect("Play", root).gameObject;
		screen.StageNameToDisplay = Label("Stage name", root);
		screen.MapObjects = Child("Map objects", root);
		screen.MapPlane = Add<Renderer>("Map", screen.MapObjects.transform).gameObject;
		screen.MapCamera = Child("Map camera", screen.MapObjects.transform);
		Add<Camera>("Camera", screen.MapCamera.transform);
		screen.lineStartingPoint = new GameObject("Line start").transform;
		screen.lineEndingPoint = new GameObject("Line end").transform;

		GameObject lane = UiPrefab("Stage lane");
		StageSelectionLane stageLane = lane.AddComponent<StageSelectionLane>();
		stageLane.stars = Rect("Stars", lane.transform).gameObject;
		stageLane.Stars = stageLane.stars.AddComponent<MultipleImageFiller>();
		for (int i = 0; i < 5; i++)
		{
			stageLane.Stars.images.Add(Add<Image>("Star " + (i + 1), stageLane.stars.transform));
		}
		stageLane.lockedItems = Rect("Locked items", lane.transform).gameObject;
		stageLane.starsToUnlockText = Add<Text>("Stars to unlock", stageLane.lockedItems.transform);
		stageLane.friendImage = Add<Image>("Friend", lane.transform);
		stageLane.FriendImageDownloadable = stageLane.friendImage.gameObject.AddComponent<ImageDownloadable>();
		stageLane.shiningEffect = Add<Image>("Shine", lane.transform);
		stageLane.shiningEffect.gameObject.AddComponent<TweenForUi>();
		stageLane.stageName = Add<Text>("Name", lane.transform);
		stageLane.stageID = Add<Text>("Number", lane.transform);
		stageLane.CupImage = Add<Image>("Cup", lane.transform);

		RectTransform carouselRoot = Rect("Carousel", root);
		screen.carousel = carouselRoot.gameObject.AddComponent<Carousel>();
		screen.carouselFiller = carouselRoot.gameObject.AddComponent<StageSelectionCarouselFiller>();
		screen.carousel.carouselFiller = screen.carouselFiller;
		screen.carouselFiller.carousel = screen.carousel;
		screen.carouselFiller.LanePrefab = lane;
	}

	/// <summary>
	/// The results: the stage's name and images, the scores, the stars, the rewards, the friends'
	/// leaderboard rows, the share / add-as-favourite / continue buttons and the two sub-screens' tweens.
	/// </summary>
	private static void BuildResults()
	{
		RectTransform root = Rect("Results", null);
		GameplayTrialEndScreen screen = root.gameObject.AddComponent<GameplayTrialEndScreen>();
		screen.screenName = MenuScreenType.SoloResult;
		screen.TopImage = Add<Image>("Top image", root);
		screen.BottomImage = Add<Image>("Bottom image", root);
		screen.TrialName = Add<Text>("Stage", root);
		screen.ResultText = Add<Text>("Result", root);
		screen.ScoreContinueButton = Add<Button>("Score continue", root);

		RectTransform scores = Rect("Sub-screen 1", root);
		screen.subScreen1_scoreBattleLabel = Add<Text>("Battles", scores);
		screen.subScreen1_scoreActionsLabel = Add<Text>("Actions", scores);
		screen.subScreen1_scoreRankLabel = Add<Text>("Rank", scores);
		screen.subScreen1_scoreTotalLabel = Add<Text>("Total", scores);
		screen.subScreen1_TweenAnimation = scores.gameObject.AddComponent<TweenParallel>();
		screen.subScreen1_TweenAnimation.tweens.Add(Ui<TweenForUi>("Scores panel", scores));
		screen.starsImageFiller = Add<MultipleImageFiller>("Stars", root);
		for (int i = 0; i < 5; i++)
		{
			screen.starsImageFiller.images.Add(Add<Image>("Star " + (i + 1), screen.starsImageFiller.transform));
		}
		screen.ContinueButtonTween = Ui<TweenForUi>("Continue tween", root);
		screen.ContinueButtonTween.gameObject.SetActive(false);

		RectTransform rewards = Rect("Sub-screen 2", root);
		screen.subScreen2_TweenAnimation = rewards.gameObject.AddComponent<TweenParallel>();
		screen.subScreen2_TweenAnimation.tweens.Add(Ui<TweenForUi>("Rewards panel", rewards));
		screen.subScreen2_scoreAtTopLabel = Add<Text>("Score", rewards);
		screen.subScreen2_coinsRewardLabel = Add<Text>("Coins", rewards);
		screen.subScreen2_gatchaRewardLabel = Add<Text>("Gacha", rewards);
		screen.subScreen2_gachaIcon = Add<Image>("Gacha icon", rewards);
		screen.subScreen2_shareRewardLabel = Add<Text>("Share reward", rewards);
		screen.FriendUsedName = Add<Text>("Friend", rewards);
		screen.FriendUsedProfilPicture = Add<Image>("Friend picture", rewards);
		screen.FriendImageDonwloadable = screen.FriendUsedProfilPicture.gameObject.AddComponent<ImageDownloadable>();
		screen.IgnoreButton = Rect("Ignore", rewards).gameObject;
		screen.ConnectButton = Rect("Connect", rewards).gameObject;
		screen.ShareButton = Rect("Share", rewards).gameObject;
		screen.ShareButtonText = Add<Text>("Share text", screen.ShareButton.transform);
		screen.AddAsFavoriteButtonText = Add<Text>("Favourite text", screen.ShareButton.transform);
		screen.ShareCoinsIcon = Rect("Share coins", rewards).gameObject;
		screen.ContinueButton = Rect("Continue", rewards).gameObject;
		screen.friendLeaderboardContentList = new RectTransform[5];
		for (int i = 0; i < 5; i++)
		{
			screen.friendLeaderboardContentList[i] = Rect("Row " + (i + 1), rewards);
		}
		GameObject line = UiPrefab("Leaderboard line");
		GameplayTrialEndLeaderboardLine row = line.AddComponent<GameplayTrialEndLeaderboardLine>();
		row.rankLabel = Add<Text>("Rank", line.transform);
		row.playerNameLabel = Add<Text>("Name", line.transform);
		row.playerScoreLabel = Add<Text>("Score", line.transform);
		screen.leaderboardEntryPrefab = line;
	}
}
