using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

/// <summary>
/// What the trial's scenes hold for the code that runs on them (scenes are not written), shared by the
/// solo and the multiplayer trials: the gameplay screen with its UI, intro and friend-selection prefabs
/// (Gameplay), the geographical view (GeographicalView), the card battle with its loader, road, riders
/// and controller prefab (CardBattle), the critical-moment sprint (Sprint), and the Downloading popup
/// that their loads show in "Main". Each builder sets only what the code looks up or dereferences.
/// Its helpers (UI objects, prefabs, children) serve the other tests' scenes too.
/// </summary>
public static class TrialScenes
{
	public const string GeographicalViewSceneName = "GeographicalView_Additive";
	public const string CardBattleSceneName = "CardBattle";
	public const string SprintSceneName = "CriticalMomentSprint_Additive";

	/// <summary>
	/// The solo trial's screen (its loader in "Main"), the scenes its trial loads, and the Downloading
	/// popup.
	/// </summary>
	public static void AddTrialGameplay(MenusScreensManager screens)
	{
		BootScene.AddScreenLoader(screens, MenuScreenType.TrialGameplay, "TrialGameplay_Additive",
			() => Gameplay<MenuScreen_TrialGameplay>(MenuScreenType.TrialGameplay, IntroPrefab<GameplayIntroScreen>()));
		RegisterTrialScenes();
	}

	/// <summary>The scenes a trial loads by name, and the Downloading popup those loads show.</summary>
	public static void RegisterTrialScenes()
	{
		EngineLoop.RegisterScene(GeographicalViewSceneName, GeographicalView);
		EngineLoop.RegisterScene(CardBattleSceneName, CardBattle);
		EngineLoop.RegisterScene(SprintSceneName, Sprint);
		MenuPopup_Downloading downloading = BootScene.AddPopup<MenuPopup_Downloading>(MenusPopupsManager.Instance, PopupType.Downloading);
		downloading.LoadingText = Add<Text>("Progress", downloading.transform);
	}

	// ---------------------------------------------------------------- helpers

	public static RectTransform Rect(string name, Transform parent)
	{
		return Add<RectTransform>(name, parent);
	}

	/// <summary>A UI object (with a RectTransform) holding a T.</summary>
	public static T Ui<T>(string name, Transform parent) where T : Component
	{
		return Rect(name, parent).gameObject.AddComponent<T>();
	}

	public static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>A prefab asset whose root is a UI object.</summary>
	public static GameObject UiPrefab(string name)
	{
		GameObject prefab = EngineLoop.Prefab(name);
		prefab.AddComponent<RectTransform>();
		return prefab;
	}

	/// <summary>A bezier road from (0,0,0) to (length,0,side), its arc-length table made as the editor makes it.</summary>
	private static BezierSpline Road(string name, Transform parent, float length, float side)
	{
		BezierSpline spline = Add<BezierSpline>(name, parent);
		for (int i = 0; i < 4; i++)
		{
			spline.SetControlPoint(i, new Vector3(length * i / 3f, 0f, side));
		}
		BezierSplineNormalizedPath path = spline.gameObject.AddComponent<BezierSplineNormalizedPath>();
		path.bezierSpline = spline;
		path.dStepForProcessing = length / 10000f;
		path.SplineProcessing();
		return spline;
	}

	/// <summary>A blank effect (particles and animations are not drawn).</summary>
	private static GameObject Effect()
	{
		return UiPrefab("Effect");
	}

	// ---------------------------------------------------------------- cards and riders

	/// <summary>
	/// A card as the trial shows it (CardRepresentationForBattle): its four stats, the player's and
	/// the opponent's evolution slots, the dark overlay and the wait animation's tween.
	/// </summary>
	public static GameObject CardPrefab()
	{
		GameObject prefab = UiPrefab("Card");
		prefab.AddComponent<TweenForUi>();
		CardRepresentationForBattle card = prefab.AddComponent<CardRepresentationForBattle>();
		card.cardNameDisplay = Add<Text>("Name", prefab.transform);
		card.CardImage = Add<Image>("Image", prefab.transform);
		card.darkOverlay = Add<Image>("Dark overlay", prefab.transform);
		card.cardStatsParent = Rect("Stats", prefab.transform);
		card.statSprinter = Stat(card.cardStatsParent, CardData.StatType.SPRINTER);
		card.statClimber = Stat(card.cardStatsParent, CardData.StatType.CLIMBER);
		card.statBaroudeur = Stat(card.cardStatsParent, CardData.StatType.BAROUDEUR);
		card.statRouleur = Stat(card.cardStatsParent, CardData.StatType.ROULEUR);
		card.PlayerGao = EvoSlots("Player", prefab.transform);
		card.OpponentGao = EvoSlots("Opponent", prefab.transform);
		return prefab;
	}

	private static CardRepresentationForBattle_Stat Stat(Transform parent, CardData.StatType type)
	{
		CardRepresentationForBattle_Stat stat = Rect(type.ToString(), parent).gameObject.AddComponent<CardRepresentationForBattle_Stat>();
		stat.stat = type;
		stat.statTransform = (RectTransform)stat.transform;
		stat.statLabel = Add<Text>("Value", stat.transform);
		return stat;
	}

	private static GameObject EvoSlots(string name, Transform parent)
	{
		GameObject side = Rect(name, parent).gameObject;
		for (int i = 1; i <= 4; i++)
		{
			Add<Image>("EvoSlot_" + i, side.transform);
		}
		return side;
	}

	/// <summary>A card of the collection's kind: its name, image and four stats.</summary>
	private static T CollectionCardPrefab<T>(string name) where T : BaseCollectionCard
	{
		GameObject prefab = UiPrefab(name);
		T card = prefab.AddComponent<T>();
		card.CardName = Add<Text>("Name", prefab.transform);
		card.CardImage = Add<Image>("Image", prefab.transform);
		card.SprinterStat = Add<Text>("Sprint", prefab.transform);
		card.ClimberStat = Add<Text>("Climb", prefab.transform);
		card.RouleurStat = Add<Text>("Ride", prefab.transform);
		card.BaroudeurStat = Add<Text>("Stunt", prefab.transform);
		return card;
	}

	/// <summary>The big card a battle turns the chosen cards into (DetailCollectionCard), a panel per rarity.</summary>
	private static GameObject DetailedCardPrefab()
	{
		DetailCollectionCard card = CollectionCardPrefab<DetailCollectionCard>("Detailed card");
		card.Size = BaseCollectionCard.CardSize.S;
		card.FamilyIcon = Add<Image>("Family", card.transform);
		card.FamilyOffroadImage = card.FamilyPolyvalentImage = card.FamilySpecialistImage = card.FamilyTechnicImage = new Sprite[7];
		foreach (string rarity in new[] { "C", "UC", "R", "SR", "UR", "L", "E" })
		{
			GameObject panel = Rect(rarity, card.transform).gameObject;
			GameObject bottom = Rect(rarity + " bottom", card.transform).gameObject;
			Text name = Add<Text>("Name", bottom.transform);
			typeof(DetailCollectionCard).GetField("Specific_" + rarity).SetValue(card, panel);
			typeof(DetailCollectionCard).GetField("Specific_" + rarity + "_BottomPanel").SetValue(card, bottom);
			typeof(DetailCollectionCard).GetField("Specific_" + rarity + "_NameText").SetValue(card, name);
		}
		return card.gameObject;
	}

	/// <summary>
	/// A rider's model: the character and bicycle with their animators, the locator the sprint's win
	/// effect sits on, and the winner effects.
	/// </summary>
	public static GameObject RiderPrefab()
	{
		GameObject prefab = EngineLoop.Prefab("Rider");
		RiderAnimationManager animation = prefab.AddComponent<RiderAnimationManager>();
		prefab.AddComponent<AnimHashIDs>();
		GameObject character = Child("CHARACTER_01", prefab.transform);
		animation.riderAnimator = character.AddComponent<Animator>();
		Child("Coureur_01", character.transform).AddComponent<SkinnedMeshRenderer>();
		GameObject bicycle = Child("BICYCLE_01", prefab.transform);
		animation.bicycleAnimator = bicycle.AddComponent<Animator>();
		Child("Back_Wheel_Locator", bicycle.transform);
		RiderFxLoader effects = prefab.AddComponent<RiderFxLoader>();
		effects.WinnerFxPrefab = effects.PlayerWinnerFxPrefab = effects.PlayerWinnerFxPrefabNoParticles = EngineLoop.Prefab("Winner effect");
		return prefab;
	}

	// ---------------------------------------------------------------- the gameplay screen

	/// <summary>
	/// The trial's screen as its scene holds it: the screen with its three prefabs (the trial's UI with
	/// the TrialController, the intro, the friend selection).
	/// </summary>
	public static T Gameplay<T>(MenuScreenType screenName, GameObject introPrefab) where T : MenuScreen_TrialGameplay
	{
		T screen = Rect(screenName.ToString(), null).gameObject.AddComponent<T>();
		screen.screenName = screenName;
		screen.UiPrefab = TrialUiPrefab();
		screen.UiIntroPRefab = introPrefab;
		screen.FriendSelectionPrefab = FriendSelectionPrefab<FriendSelection>();
		return screen;
	}

	/// <summary>
	/// The trial's UI: the controller at "Trial Data/Trial - Controller" and the named anchors its Awake
	/// looks up, the HUD (km, rank, score, progress marker, itinerary), the step description, the
	/// placeholders of the player's five cards under "Cards Bottom Anchor", the skip button, the
	/// battle's dark layer and the fade.
	/// </summary>
	public static GameObject TrialUiPrefab()
	{
		GameObject prefab = UiPrefab("Trial UI");
		Transform root = prefab.transform;
		Transform data = Child("Trial Data", root).transform;
		TrialController trial = Add<TrialController>("Trial - Controller", data);
		trial.foeCardsDataParent = Child("Foe cards", data).transform;
		trial.RiderPrefab = RiderPrefab();

		RectTransform name = Rect("Card Battle Name Display", Rect("UIs Middle Anchor", root));
		foreach (string placeholder in new[] { "Left", "Center", "Right" })
		{
			Rect("Label - " + placeholder + " Placeholder", name);
		}
		Add<Text>("Label", name);
		Add<Image>("Background", name);
		RectTransform top = Rect("UIs Top Anchor", root);
		Add<Text>("AutoButton", Rect("AutoMode", top));

		trial.HudPanel = Rect("HUD", top).gameObject;
		Transform hud = trial.HudPanel.transform;
		trial.ScoreText = Add<Text>("Score", hud);
		trial.uiKmDoneLabel = Add<Text>("Km done", hud);
		trial.uiKmToDoLabel = Add<Text>("Km to do", hud);
		trial.uiRankNameLabel = Add<Text>("Rank name", hud);
		trial.uiRankLabel = Add<Text>("Rank", hud);
		trial.ProgressMarker = Rect("Progress marker", hud);
		trial.ItinaryPlaceHolder = Rect("Itinerary", hud);
		trial.OptionsButton = Rect("Options", top).gameObject;
		trial.FriendMarker = Rect("Friend marker", top).gameObject;
		Text step = Add<Text>("Step description", root);
		step.gameObject.AddComponent<NicerOutline>();
		trial.StepDescription = step.gameObject;

		RectTransform cards = Rect("Cards Bottom Anchor", root);
		trial.playerCard1Placeholder_Leader = Rect("Card 1 Placeholder", cards);
		trial.playerCard2Placeholder = Rect("Card 2 Placeholder", cards);
		trial.playerCard3Placeholder = Rect("Card 3 Placeholder", cards);
		trial.playerCard4Placeholder = Rect("Card 4 Placeholder", cards);
		trial.playerCard5Placeholder_Friend = Rect("Card 5 Placeholder", cards);

		trial.SkipScreenButton = Rect("Skip", root).gameObject;
		trial.SkipButtonOn = Rect("Skip on", trial.SkipScreenButton.transform).gameObject;
		trial.SkipButtonOff = Rect("Skip off", trial.SkipScreenButton.transform).gameObject;
		trial.BattleDarkLayer = Add<Image>("Battle dark layer", root).gameObject;
		trial.FadeOutLayer = Add<RawImage>("Fade", root).gameObject;
		return prefab;
	}

	/// <summary>
	/// The race's intro: the stage, the itinerary, the placeholders of the four deck cards and the
	/// friend's card, the loading bar and Play.
	/// </summary>
	public static GameObject IntroPrefab<T>() where T : GameplayIntroScreen
	{
		GameObject prefab = UiPrefab("Trial intro");
		T intro = prefab.AddComponent<T>();
		Transform root = prefab.transform;
		intro.LevelName = Add<Text>("Stage", root);
		intro.LevelDistance = Add<Text>("Distance", root);
		intro.TopImage = Add<Image>("Top image", root);
		intro.Stars = Add<MultipleImageFiller>("Stars", root);
		for (int i = 1; i <= 5; i++)
		{
			intro.Stars.images.Add(Add<Image>("Star " + i, intro.Stars.transform));
		}
		intro.progressBar = Add<Image>("Loading bar", Rect("Loading", root));
		intro.PlayButton = Add<Button>("Play", root);
		intro.ItinaryParent = Rect("Itinerary", root);
		intro.ItinaryStepPrefab = UiPrefab("Itinerary step");
		intro.ItinaryStepPrefab.AddComponent<ItinaryStep>().StepImage = Add<Image>("Icon", intro.ItinaryStepPrefab.transform);
		intro.cardRepresentationForBattlePrefab = CardPrefab();
		intro.playerCardPlaceholder1_leader = Rect("Card 1", root);
		intro.playerCardPlaceholder2 = Rect("Card 2", root);
		intro.playerCardPlaceholder3 = Rect("Card 3", root);
		intro.playerCardPlaceholder4 = Rect("Card 4", root);
		intro.friendCardPlaceholder = Rect("Friend card", root);
		return prefab;
	}

	/// <summary>The friends offered for the race (T: for a match, FriendSelectionMulti): a horizontal list with a cell per friend.</summary>
	public static GameObject FriendSelectionPrefab<T>() where T : FriendSelection
	{
		GameObject prefab = UiPrefab("Friend selection");
		T selection = prefab.AddComponent<T>();
		RectTransform view = Rect("Friends", prefab.transform);
		view.sizeDelta = new Vector2(800f, 300f);
		FriendsViewPopulator list = Add<FriendsViewPopulator>("List", view);
		selection.friendsViewPopulator = list;
		list.scrollRect = list.gameObject.AddComponent<ScrollRect>();
		list.scrollRect.vertical = false;
		list.ContentPanel = Rect("Content", list.transform).gameObject;
		list.ContentPanel.AddComponent<GridLayoutGroup>().cellSize = new Vector2(200f, 300f);

		list.CellPrefab = UiPrefab("Friend");
		FriendView friend = list.CellPrefab.AddComponent<FriendView>();
		Transform cell = list.CellPrefab.transform;
		friend.PlayerName = Add<Text>("Name", cell);
		friend.LastConnectionDate = Add<Text>("Last connection", cell);
		friend.CardName = Add<Text>("Card name", cell);
		friend.InviteFriendText = Add<Text>("Invite", cell);
		friend.FBImage = Add<Image>("Picture", cell);
		friend.FBDownloableImage = friend.FBImage.gameObject.AddComponent<ImageDownloadable>();
		friend.FriendTypeImage = Add<Image>("Type", cell);
		friend.ActionButton = Rect("Action", cell).gameObject;
		friend.ActionButtonText = Add<Text>("Action text", friend.ActionButton.transform);
		friend.CardPlaceHolder = Rect("Card", cell);
		friend.CardPrefab = CollectionCardPrefab<CollectionDeckCard>("Deck card").gameObject;
		return prefab;
	}

	// ---------------------------------------------------------------- the geographical view

	/// <summary>
	/// The race map: the view on its road, the avatar and the markers it instantiates, and its camera
	/// at the path the view looks up.
	/// </summary>
	public static void GeographicalView()
	{
		TrialGeographical3dView view = new GameObject("Geographical view").AddComponent<TrialGeographical3dView>();
		view.spline = Road("Route", view.transform, 100f, 0f);
		view.splineNormalizer = view.spline.GetComponent<BezierSplineNormalizedPath>();
		// The camera rig: the pivot follows the avatar, the camera looks at it (the view sets both targets).
		Transform pivot = Child("Trial Geographical Camera - Vertical Pivot", view.transform).transform;
		pivot.gameObject.AddComponent<PermaLerpTo>();
		GameObject camera = Child("Trial Geographical Camera", Child("Camera Angle", pivot).transform);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<LookAt>();
		view.PlayerAvatarPrefab = EngineLoop.Prefab("Avatar");
		Child("Board", view.PlayerAvatarPrefab.transform).AddComponent<TrailRenderer>();
		view.PoIMarkerPrefab = EngineLoop.Prefab("Marker");
		PoIMarker marker = view.PoIMarkerPrefab.AddComponent<PoIMarker>();
		marker.label = Child("Label", marker.transform);
		marker.labelText = Add<Text>("Text", marker.label.transform);
		foreach (CardData.StatType stat in Enum.GetValues(typeof(CardData.StatType)))
		{
			marker.battleStatIcons.Add(Child(stat + " icon", marker.transform));
		}
	}

	// ---------------------------------------------------------------- the card battle

	/// <summary>
	/// A card battle's scene: the loader with the controller prefab (Unity's inspector field, so the
	/// Resources fallback is not needed), and the road with its splines (the riders' two sides, the
	/// camera's path and aim), its cameras and its peloton (a player's rider, a team-mate and two
	/// opponents).
	/// </summary>
	public static void CardBattle()
	{
		GameObject loader = new GameObject("Card Battle");
		loader.AddComponent<CardBattleLoader>().cardBattleControllerPrefab = CardBattleControllerPrefab();
		TrialBattleRoadController road = Add<TrialBattleRoadController>("Road", loader.transform);
		Transform splines = Child("Splines_01", road.transform).transform;
		Road("Road Spline Left", splines, 300f, 3f);
		Road("Road Spline Right", splines, 300f, -3f);
		Road("Camera Spline Movement", splines, 300f, 10f);
		Road("Camera Spline LookAt", splines, 300f, 0f);
		// The camera follows its spline along the race (MOVE_AND_LOOK_SPLINES); the leg camera stays.
		road.cameraMode = TrialBattleRoadController.CameraMode.MOVE_AND_LOOK_SPLINES;
		road.GameplayCamera = Add<Camera>("Gameplay Camera", road.transform);
		road.GameplayCamera.gameObject.tag = "MainCamera";
		road.GameplayCamera.gameObject.AddComponent<AudioListener>();
		road.GameplayCamera.gameObject.AddComponent<MoveAndLookAtSpline>();
		road.CameraLeg = Child("Camera Leg", road.transform);
		PermaLerpTo legFollow = road.CameraLeg.AddComponent<PermaLerpTo>();
		LookAt legLook = road.CameraLeg.AddComponent<LookAt>();
		road.Peloton = Add<TrialBattleRoadPelotonSettings>("Peloton", road.transform);
		road.Peloton.Controller = road;
		TrialBattleRoadCyclist.RiderTypeEnum[] riders = {
			TrialBattleRoadCyclist.RiderTypeEnum.Player, TrialBattleRoadCyclist.RiderTypeEnum.Team,
			TrialBattleRoadCyclist.RiderTypeEnum.Opponent, TrialBattleRoadCyclist.RiderTypeEnum.Opponent };
		for (int i = 0; i < riders.Length; i++)
		{
			TrialBattleRoadCyclist cyclist = Add<TrialBattleRoadCyclist>("Cyclist " + i, road.Peloton.transform);
			Child("Dummy", cyclist.transform);
			cyclist.RiderType = riders[i];
			cyclist.StartPosition = new Vector2(20f - 2f * i, i % 2 == 0 ? 1f : -1f);
			road.Peloton.LCyclist.Add(cyclist);
		}
		legFollow.target = legLook.target = road.Peloton.LCyclist[0].transform;
	}

	/// <summary>
	/// "Card Battle - Controller": the CardBattleController with its UI prefab, the card prefabs and
	/// its effects.
	/// </summary>
	private static GameObject CardBattleControllerPrefab()
	{
		GameObject prefab = EngineLoop.Prefab("Card Battle - Controller");
		CardBattleController battle = prefab.AddComponent<CardBattleController>();
		battle.CardBattleUIPrefab = CardBattleUiPrefab();
		battle.foeCardPrefab = battle.playerCardPrefab = CardPrefab();
		battle.DetailedCardPrefab = DetailedCardPrefab();
		GameObject effect = Effect();
		battle.LBattleEffectPrefab = new List<GameObject> { effect, effect, effect, effect };
		battle.battleExplosionPrefab = battle.battleSmokePrefab = battle.victoryEffectPrefab = effect;
		battle.cardMorphEffectPrefab = battle.cardSkillEffectPrefab = battle.criticalMomentEffectPrefab = battle.leaderBoostEffectPrefab = effect;
		return prefab;
	}

	/// <summary>The battle's UI at the paths CardBattleController.InitCardBattleUI looks up.</summary>
	private static GameObject CardBattleUiPrefab()
	{
		GameObject prefab = UiPrefab("Card Battle UI");
		Transform root = prefab.transform;
		Transform top = Rect("UIs Top", root);
		foreach (string placeholder in new[] { "Out Screen", "In Screen", "Leave Screen" })
		{
			Rect("End Text - " + placeholder + " Placeholder", top);
		}
		RectTransform end = Rect("End Text", top);
		foreach (string result in new[] { "Win", "Lose", "Draw" })
		{
			Rect("End Text - " + result, end);
		}
		Add<Text>("End Text - BattlePoints Score", Rect("End Text BattlePoints", top));
		RectTransform chain = Rect("End Text ChainBonus", top);
		Add<Text>("End Text - ChainBonus Label", chain);
		Add<Text>("End Text - ChainBonus Score", chain);
		Add<Text>("End Text - NewRank Value", Rect("End Text NewRank", top));
		Rect("Foe Leader Icon - Placeholder", top);
		Rect("Foe Leader Icon", top);
		Transform effectsTop = Rect("Effects Top", root);
		Rect("Card Battle - Foe Leader Effect Placeholder", effectsTop);
		Add<Text>("Label", Rect("Card Battle Name Display", effectsTop));
		Rect("Card Leader Boost Effect Placeholder", Rect("Effects Bottom", root));
		Rect("Card Battle Effect Placeholder", Rect("Effects Center", root));
		Transform foes = Rect("Cards Top", root);
		Transform center = Rect("UIs Center", root);
		Rect("Player Card Fight Placeholder", center);
		Rect("Foe Card Fight Placeholder", center);
		Rect("Winner Card Fight Placeholder", center);
		Add<Text>("Skill Label", Rect("Skill", center));
		Add<Text>("Skill Label", Rect("Skill Opp", center));
		Transform bottom = Rect("UIs Bottom", root);
		for (int i = 1; i <= 5; i++)
		{
			Rect("Foe Card " + i + " Placeholder", foes);
			Add<Text>("Card " + i + " Skill Label", bottom);
			Add<Text>("Card " + i + " Skill Label", top);
		}
		return prefab;
	}

	// ---------------------------------------------------------------- the critical-moment sprint

	/// <summary>
	/// The sprint's scene: the CriticalMomentController with its tap recogniser, sprint camera, bonus
	/// UIs, grid and rider prefabs, the view prefab (cards, gauge, tutorial), and the preset with one
	/// sprint minigame against the first opponent rider.
	/// </summary>
	public static void Sprint()
	{
		CriticalMomentController moment = new GameObject("Critical moment").AddComponent<CriticalMomentController>();
		moment.gestureRecognizer = moment.gameObject.AddComponent<TouchGestureRecognizer>();
		moment.sprintCamera = Child("Sprint camera", moment.transform);
		moment.sprintCamera.AddComponent<Camera>();
		moment.sprintCamera.AddComponent<CriticalMomentSprintCamera>();
		moment.sprintCamera.SetActive(false);
		moment.sprintRiderPrefab = RiderPrefab();
		moment.gridElementPrefab = EngineLoop.Prefab("Grid element");
		moment.gridElementPrefab.AddComponent<CriticalMomentGridElement>();
		moment.sprintViewPrefab = SprintViewPrefab();
		moment.enemyBonusUI = Add<CriticalMomentEnemyBonusUI>("Foe bonus", moment.transform);
		moment.enemyBonusUI.plusText = Add<Text>("Plus", moment.enemyBonusUI.transform);
		moment.playerGaugeUI = Add<CriticalMomentPlayerBonusUI>("Player bonus", moment.transform);
		moment.playerGaugeUI.PlayerCongratzText = Add<Text>("Congratulations", moment.playerGaugeUI.transform);
		moment.playerGaugeUI.PlusTextHolder = Rect("Plus texts", moment.playerGaugeUI.transform);
		moment.playerGaugeUI.PlayerPlusTextPrefab = UiPrefab("Plus");
		moment.playerGaugeUI.PlayerPlusTextPrefab.AddComponent<Text>();

		CriticalMomentPreset preset = moment.gameplayPreset = Add<CriticalMomentPreset>("Preset", moment.transform);
		preset.GridLength = 4;
		preset.RemoveOldPeleton = true;
		preset.Riders = new[]
		{
			new CriticalMomentPreset.RiderData { type = TrialBattleRoadCyclist.RiderTypeEnum.Player, X = 1, Y = 0 },
			new CriticalMomentPreset.RiderData { type = TrialBattleRoadCyclist.RiderTypeEnum.Opponent, X = 1, Y = 2 },
		};
		preset.Minigames.Add(new CriticalMomentMinigameDescription { name = "Sprint", sprintEnemyIndex = 1, minigamePrefab = SprintMinigamePrefab() });
	}

	/// <summary>
	/// The sprint minigame's tuning as the prefab holds it: three rounds of 1.5 s on a linear gauge;
	/// the foe, ahead or level, does not push, and fights back by 2 after each round it is behind.
	/// </summary>
	private static GameObject SprintMinigamePrefab()
	{
		GameObject prefab = EngineLoop.Prefab("Sprint minigame");
		CriticalMomentSprintMinigame sprint = prefab.AddComponent<CriticalMomentSprintMinigame>();
		CriticalMomentSprintMinigame.AccelerateConfig round = new CriticalMomentSprintMinigame.AccelerateConfig { time = 1.5f };
		sprint.accelerateMoments = new[] { round, round, round };
		sprint.easingCurves = new[] { AnimationCurve.Linear(0f, 0f, 1f, 1f) };
		sprint.enemyBonusProbabilities = new[]
		{
			new CriticalMomentSprintMinigame.EnemySprintChance { range = new CriticalMomentSprintMinigame.IntRange(-100, 0), probability = 0f },
			new CriticalMomentSprintMinigame.EnemySprintChance { range = new CriticalMomentSprintMinigame.IntRange(1, 100), score = new CriticalMomentSprintMinigame.IntRange(2, 2), probability = 1f },
		};
		return prefab;
	}

	/// <summary>The sprint's UI: the two cards' holders, the result title, the five-part gauge and its arrow, the tutorial.</summary>
	private static GameObject SprintViewPrefab()
	{
		GameObject prefab = UiPrefab("Sprint view");
		CriticalMomentSprintView view = prefab.AddComponent<CriticalMomentSprintView>();
		Transform root = prefab.transform;
		view.ResultTitle = Rect("Result", root).gameObject;
		view.ResultTitleText = Add<Text>("Title", view.ResultTitle.transform);
		view.ResultSubtitleText = Add<Text>("Subtitle", view.ResultTitle.transform);
		view.playerCardHolder = Rect("Player card", root);
		view.foeCardHolder = Rect("Foe card", root);
		view.GaugeContainer = Rect("Gauge", root).gameObject;
		Transform gauge = view.GaugeContainer.transform;
		view.SpeedGaugeCenter = Rect("Center", gauge);
		view.SpeedGaugeArrow = Rect("Arrow", gauge);
		view.SpeedGaugeArrow.localPosition = new Vector3(0f, 100f, 0f);
		Sprite lit = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGB24, false), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		foreach (string part in new[] { "WhiteGauge1", "YellowGauge1", "GreenGauge", "YellowGauge2", "WhiteGauge2" })
		{
			ImageSwitcher switcher = Add<Image>(part, gauge).gameObject.AddComponent<ImageSwitcher>();
			switcher.targetImage = switcher.GetComponent<Image>();
			switcher.alternativeSprites = new[] { lit };
			typeof(CriticalMomentSprintView).GetField(part).SetValue(view, switcher);
		}
		view.TutoLayerContainer = Rect("Tutorial", root).gameObject;
		view.TutoHand = Rect("Hand", view.TutoLayerContainer.transform).gameObject;
		return prefab;
	}

	// ---------------------------------------------------------------- the player's input

	/// <summary>
	/// The race's start on the trial's screen: the first friend of the list picked (its button), then the
	/// intro (T) once the map is loaded and its Play can be pressed.
	/// </summary>
	public static T Intro<T>(GameHarness game) where T : GameplayIntroScreen
	{
		FriendView friend = null;
		Xunit.Assert.True(game.RunUntil(() => (friend = UnityEngine.Object.FindObjectOfType<FriendView>()) != null));
		friend.ActionButtonClicked();
		T intro = null;
		Xunit.Assert.True(game.RunUntil(() => (intro = UnityEngine.Object.FindObjectOfType<T>()) != null && intro.PlayButton.interactable));
		return intro;
	}

	/// <summary>The player's cards in the trial: the deck's four, the leader first, and the friend's.</summary>
	public static CardRepresentationForBattle[] PlayerCards(TrialController trial)
	{
		return new[] { trial.playerCard1_Leader, trial.playerCard2, trial.playerCard3, trial.playerCard4, trial.playerCard5_Friend };
	}

	/// <summary>The card battle once it waits for the player's card.</summary>
	public static CardBattleController CardChoice(GameHarness game)
	{
		CardBattleController battle = null;
		Xunit.Assert.True(game.RunUntil(() => (battle = CardBattleController.Instance) != null && State(battle) == CardBattleController.BattleState.WAITING_FOR_CARD_CHOICE));
		return battle;
	}

	/// <summary>
	/// The player's card played (tapped), then the battle to its end; a sprint on the way is played
	/// with the taps given (see PlaySprint). Returns the sprint, or null.
	/// </summary>
	public static CriticalMomentController PlayCard(GameHarness game, CardBattleController battle, CardRepresentationForBattle card, string taps)
	{
		card.OnPointerClick(null);
		CriticalMomentController moment = null;
		Xunit.Assert.True(game.RunUntil(() => State(battle) == CardBattleController.BattleState.BATTLE_END || (moment = UnityEngine.Object.FindObjectOfType<CriticalMomentController>()) != null));
		if (moment != null)
		{
			PlaySprint(game, moment, taps);
			Xunit.Assert.True(game.RunUntil(() => State(battle) == CardBattleController.BattleState.BATTLE_END));
		}
		return moment;
	}

	public static CardBattleController.BattleState State(CardBattleController battle)
	{
		return (CardBattleController.BattleState)typeof(CardBattleController).GetField("battleState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(battle);
	}

	/// <summary>
	/// The player's tap on the screen during the sprint: what the tap recogniser hands to the minigame
	/// that listens to it.
	/// </summary>
	public static void Tap(CriticalMomentController moment)
	{
		Delegate onTap = (Delegate)typeof(TouchGestureRecognizer).GetField("OnTap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(moment.gestureRecognizer);
		if (onTap != null)
		{
			onTap.DynamicInvoke(new Vector2(Screen.width / 2f, Screen.height / 2f));
		}
	}

	/// <summary>A private field of the game's object, read to know what the player sees or when to act.</summary>
	public static T Field<T>(object target, string name)
	{
		object value = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		return value is Enum ? (T)(object)value.ToString() : (T)value;
	}

	/// <summary>
	/// The sprint played round by round, a letter a round: G taps while the gauge's cursor is in the
	/// green, O in the first orange part, M (a miss) in the white at its start, T lets the time run
	/// out. Runs until the minigame is over.
	/// </summary>
	public static void PlaySprint(GameHarness game, CriticalMomentController moment, string taps)
	{
		CriticalMomentSprintMinigame sprint = null;
		Xunit.Assert.True(game.RunUntil(() => (sprint = UnityEngine.Object.FindObjectOfType<CriticalMomentSprintMinigame>()) != null));
		for (int round = 0; round < taps.Length; round++)
		{
			CriticalMomentSprintView.GaugePart part = taps[round] == 'G' ? CriticalMomentSprintView.GaugePart.Green
				: taps[round] == 'O' ? CriticalMomentSprintView.GaugePart.Yellow1 : CriticalMomentSprintView.GaugePart.White1;
			int done = round;
			Xunit.Assert.True(game.RunUntil(() => Field<string>(sprint, "accelerateState") == "WaitForPress" && Field<int>(sprint, "currentAcceleration") == done
				&& moment.view.GetGaugePart(sprint.easingCurves[0].Evaluate(Field<float>(sprint, "accelerateTimer") / sprint.accelerateMoments[0].time)) == part));
			if (taps[round] != 'T')
			{
				Tap(moment);
			}
			Xunit.Assert.True(game.RunUntil(() => Field<int>(sprint, "currentAcceleration") > done));
		}
		Xunit.Assert.True(game.RunUntil(() => sprint.IsFinished()));
	}
}
