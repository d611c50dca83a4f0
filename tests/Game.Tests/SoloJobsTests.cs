using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SoloJobsTests
{
	// ---------------------------------------------------------------- the player and the screens

	/// <summary>
	/// A logged-in player at the hub who has gone through the tutorial (the game's own end of it: the
	/// progress saved, the reward card and gems), with the solo screens' loaders in "Main".
	/// </summary>
	private static readonly List<string> exceptions = new List<string>();

	private static GameHarness StartSolo()
	{
		GameHarness game = GameHarness.StartAtHub();
		exceptions.Clear();
		EngineLoop.LogHook = (type, message) =>
		{
			if (Environment.GetEnvironmentVariable("SOLO_LOG") != null && (type != "Log" || Environment.GetEnvironmentVariable("SOLO_LOG") == "all")) System.IO.File.AppendAllText("/tmp/solo.log", type + ": " + message + "\n");
			if (type == "Exception")
			{
				exceptions.Add(message);
			}
		};
		PlayerData player = Singleton<GameDataManager>.Instance.PlayerData;
		player.TutorialProgression = (int)PlayerData.TutorialState.Done;
		Assert.True(game.RunUntil(() => player.GetGemsCount() == 50 && MenusPopupsManager.Instance.CurrentMenuPopup() == null && !MenusPopupsManager.Instance.IsInTransition()));
		SoloScenes.AddLoaders(game.Screens);
		return game;
	}

	/// <summary>The lane that the race carousel shows for the race at that index.</summary>
	private static RaceSelectionLane Lane(RaceSelectionController races, int index)
	{
		return races.carousel.carouselArray[index].GetComponent<RaceSelectionLane>();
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

	/// <summary>
	/// The end of a test: the requests still in flight answered (so that none reaches the next test's
	/// game), and no exception thrown by the game's code.
	/// </summary>
	private static void Settle(GameHarness game)
	{
		game.Frames(30);
		Assert.Empty(exceptions);
	}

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
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.SoloModeStageSelection && !game.Screens.IsInTransition()));
			Assert.Same(data.Races[0], data.SelectedRace);
			game.Frames(100);
			Settle(game);
		}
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
			Assert.True(game.RunUntil(() => (string)Saved(game, "RacesProgression") == "1_00010101000000", 50));
			Assert.False(data.Races[1].Locked);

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

	private static StageSelectionLane StageLane(StageSelectionController stages, int index)
	{
		return stages.carousel.carouselArray[index].GetComponent<StageSelectionLane>();
	}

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
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.TrialGameplay && !game.Screens.IsInTransition()));
			Assert.Same(data.Races[0].Stages[1], data.SelectedStage);
			Assert.Equal(25u, data.PlayerData.GetEnergyCount());
			Assert.Equal(25, (int)Saved(game, "inventory")["C_ENERGY"]);
			Settle(game);
		}
	}

	[Fact]
	public void PlayWithoutEnoughEnergyOffersEnergyForGemsThenOpensTheTrial()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			data.PlayerData.SpendEnergy(26, null, null);
			Assert.True(game.RunUntil(() => data.PlayerData.GetEnergyCount() == 4 && MenusPopupsManager.Instance.CurrentMenuPopup() == null));
			uint gems = data.PlayerData.GetGemsCount();
			game.OpenScreen(MenuScreenType.SoloModeStageSelection);
			UnityEngine.Object.FindObjectOfType<StageSelectionController>().PlayButtonClicked();

			// The offer fills the energy up in packs of five, a gem a pack: (30 - 4) / 5 = 5 packs.
			Assert.True(game.RunUntil(() => BootScene.Notification.gameObject.activeSelf));
			Assert.Equal("Not enough energy", BootScene.Notification.Title.text);
			Assert.Equal("Buy 25 energy for 5 gems?", BootScene.Notification.Message.text);
			Assert.Equal(MenuScreenType.SoloModeStageSelection, game.Screens.ActualScreen);

			BootScene.Notification.YesButtonClick();
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.TrialGameplay && !game.Screens.IsInTransition()));
			Assert.Equal(gems - 5, data.PlayerData.GetGemsCount());
			Assert.Equal(24u, data.PlayerData.GetEnergyCount());
			Assert.Equal(24, (int)Saved(game, "inventory")["C_ENERGY"]);
			Settle(game);
		}
	}

	[Fact]
	public void AWholeSoloTrialRunsFromTheStageSelectionToTheSavedResults()
	{
		using (GameHarness game = StartSolo())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			game.OpenScreen(MenuScreenType.SoloModeStageSelection);
			StageSelectionController stages = UnityEngine.Object.FindObjectOfType<StageSelectionController>();
			stages.PlayButtonClicked();
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.TrialGameplay && !game.Screens.IsInTransition()));
			FriendView friend = null;
			Assert.True(game.RunUntil(() => (friend = UnityEngine.Object.FindObjectOfType<FriendView>()) != null));
			friend.ActionButtonClicked();
			GameplayIntroScreen intro = null;
			Assert.True(game.RunUntil(() => (intro = UnityEngine.Object.FindObjectOfType<GameplayIntroScreen>()) != null && intro.PlayButton.interactable));
			intro.PlayButtonClicked();
			TrialController trial = TrialController.Instance;
			int battles = trial.GetCardBattleConfigurationsCount();
			for (int i = 0; i < battles; i++)
			{
				CardBattleController battle = null;
				Assert.True(game.RunUntil(() => (battle = CardBattleController.Instance) != null && BattleState(battle) == CardBattleController.BattleState.WAITING_FOR_CARD_CHOICE), "battle " + i);
				CardRepresentationForBattle card = new[] { trial.playerCard1_Leader, trial.playerCard2, trial.playerCard3, trial.playerCard4, trial.playerCard5_Friend }.First(c => c.cardDataForTrial.IsUsable());
				card.OnPointerClick(null);
				Assert.True(game.RunUntil(() => BattleState(battle) == CardBattleController.BattleState.BATTLE_END || CriticalMoment() != null), "battle end " + i);
				CriticalMomentController moment = CriticalMoment();
				if (moment != null)
				{
					Assert.True(game.RunUntil(() => moment.IsSequenceDone(), 5000), "sprint " + i);
				}
			}
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.SoloResult && !game.Screens.IsInTransition(), 5000));
			GameplayTrialEndScreen results = UnityEngine.Object.FindObjectOfType<GameplayTrialEndScreen>();
			System.IO.File.AppendAllText("/tmp/solo.log", string.Format("DBG battle {0} actions {1} rank {2} final {3} total {4} teamRank {5} initial {6} stars {7} progression {8} coins {9} gachas {10} {11}\n",
				data.ScoreBattle, data.ScoreActions, data.ScoreRank, data.ScoreFinal, data.ScoreTotal, data.TeamRank, data.InitialTeamRank, data.PlayerData.StarsForStage(0), data.PlayerData.GetCurrentServerStageProgressionString(),
				results.subScreen2_coinsRewardLabel.text, results.subScreen2_gatchaRewardLabel.text, string.Join(",", trial.LCriticalMomentResult)));
			Assert.True(game.RunUntil(() => results.ContinueButtonTween.gameObject.activeSelf));
			results.FirstContinueButtonClicked();
			game.Frames(100);
			results.ContinueButtonClicked();
			Assert.True(game.RunUntil(() => !game.Screens.IsInTransition() && game.Screens.ActualScreen != MenuScreenType.SoloResult));
			System.IO.File.AppendAllText("/tmp/solo.log", "DBG " + game.Screens.ActualScreen + " " + data.PlayerData.GetCoinsCount() + " " + data.PlayerData.GetGachaCount(GachaType.NORMAL_GACHA) + "\n");
			Settle(game);
		}
	}

	private static CardBattleController.BattleState BattleState(CardBattleController battle)
	{
		return (CardBattleController.BattleState)typeof(CardBattleController).GetField("battleState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(battle);
	}

	private static CriticalMomentController CriticalMoment()
	{
		return UnityEngine.Object.FindObjectOfType<CriticalMomentController>();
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
	}

	public static T Add<T>(string name, Transform parent) where T : Component
	{
		return BootScene.Add<T>(name, parent);
	}

	public static RectTransform Rect(string name, Transform parent)
	{
		return Add<RectTransform>(name, parent);
	}

	/// <summary>A UI object that its code animates with a TweenForUi.</summary>
	public static TweenForUi Tween(string name, Transform parent)
	{
		return Rect(name, parent).gameObject.AddComponent<TweenForUi>();
	}

	/// <summary>A Text under its own parent (the code hides the parent).</summary>
	public static Text Label(string name, Transform parent)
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
		screen.worldGlobe = new GameObject("Globe");
		screen.worldGlobe.transform.SetParent(root, false);
		controller.earth = Add<CameraEarthViewRotation>("Globe camera", screen.worldGlobe.transform);
		controller.earth.earthCamera = controller.earth.gameObject.AddComponent<Camera>();
		screen.selectionTrail = new GameObject("Selection trail");
		screen.raceNameDisplay = Label("Race name", root);
		screen.lineStartingPoint = new GameObject("Line start").transform;
		screen.lineEndingPoint = new GameObject("Line end").transform;

		GameObject lane = EngineLoop.Prefab("Race lane");
		lane.AddComponent<RectTransform>();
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
		raceLane.locker = Tween("Locker", lane.transform).gameObject;
		raceLane.lockedItems = Tween("Locked items", lane.transform).gameObject;
		raceLane.centerElement = new GameObject("Center");
		raceLane.centerElement.transform.SetParent(lane.transform, false);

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
		controller.topBar.TrophyBar = Tween("Trophy bar", controller.topBar.transform).gameObject;
		controller.topBar.UnlockBar = Tween("Unlock bar", controller.topBar.transform).gameObject;
		controller.topBar.LockedBar = Tween("Locked bar", controller.topBar.transform).gameObject;
		RaceSelectionBotBarController bottom = controller.botBar = Add<RaceSelectionBotBarController>("Bottom bar", root);
		bottom.LockedButtonTween = Tween("Locked buttons", bottom.transform);
		bottom.lockedButtons = bottom.LockedButtonTween.gameObject;
		bottom.SelectButtonTween = Tween("Select button", bottom.transform);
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
		screen.MapObjects = new GameObject("Map objects");
		screen.MapObjects.transform.SetParent(root, false);
		screen.MapPlane = Add<Renderer>("Map", screen.MapObjects.transform).gameObject;
		screen.MapCamera = new GameObject("Map camera");
		screen.MapCamera.transform.SetParent(screen.MapObjects.transform, false);
		Add<Camera>("Camera", screen.MapCamera.transform);
		screen.lineStartingPoint = new GameObject("Line start").transform;
		screen.lineEndingPoint = new GameObject("Line end").transform;

		GameObject lane = EngineLoop.Prefab("Stage lane");
		lane.AddComponent<RectTransform>();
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
		screen.subScreen1_TweenAnimation.tweens.Add(Tween("Scores panel", scores));
		screen.starsImageFiller = Add<MultipleImageFiller>("Stars", root);
		for (int i = 0; i < 5; i++)
		{
			screen.starsImageFiller.images.Add(Add<Image>("Star " + (i + 1), screen.starsImageFiller.transform));
		}
		screen.ContinueButtonTween = Tween("Continue tween", root);

		RectTransform rewards = Rect("Sub-screen 2", root);
		screen.subScreen2_TweenAnimation = rewards.gameObject.AddComponent<TweenParallel>();
		screen.subScreen2_TweenAnimation.tweens.Add(Tween("Rewards panel", rewards));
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
		GameObject line = TrialScenes.UiPrefab("Leaderboard line");
		GameplayTrialEndLeaderboardLine row = line.AddComponent<GameplayTrialEndLeaderboardLine>();
		row.rankLabel = Add<Text>("Rank", line.transform);
		row.playerNameLabel = Add<Text>("Name", line.transform);
		row.playerScoreLabel = Add<Text>("Score", line.transform);
		screen.leaderboardEntryPrefab = line;
	}
}
