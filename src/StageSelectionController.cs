/*
 * Drives the stage selection screen, where a carousel of the selected race's stages sits over a
 * textured map. Whenever the carousel stops, the map camera flies to the focused stage's GPS
 * position and a 3D line points at it. Start loads the map and its GPS bounds through InitMap,
 * fills the carousel, jumps to the first unplayed stage and runs CarouselStopped once so the map,
 * play button and name match it. CarouselStarted hides the line and the name panel, and
 * CarouselStopped starts the camera move and has Update show them again after transitionDuration
 * seconds. MoveMapToGPSPosition only sets the endpoints and a LeanTween-driven timer; Update turns
 * that timer into the camera position each frame, and LateUpdate redraws the line. The play, back
 * and race buttons each write the focused stage into GameDataManager.SelectedStage before changing
 * screen.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

/// <summary>
/// Controls the stage selection screen.
/// Binds the stages GameData with graphical interfaces.
/// </summary>
public class StageSelectionController : MenuScreen
{
	public Carousel carousel;

	public StageSelectionCarouselFiller carouselFiller;

	public Text bronze;

	public Text silver;

	public Text gold;

	public Text stars;

	public GameObject PlayButton;

	public GameObject MapPlane;

	public GameObject MapObjects;

	/// <summary>
	/// World units per GPS unit on each axis, computed in InitMap and used by both conversions in
	/// MoveMapToGPSPosition.
	/// </summary>
	Vector2 gpsToWorldSpaceRatio;

	/// <summary>
	/// These are inspector defaults; InitMap replaces both with the selected race's TopLeftMap and
	/// BotRightMap before any conversion.
	/// </summary>
	public Vector2 topLeftGPS = new Vector2(-53.3478f, -6.2597f);

	public Vector2 botRightGPS = new Vector2(-41.238377f, 11.7877f);

	/// <summary>
	/// The world-space rectangle that the GPS bounds map onto; the defaults span 1100 units in x
	/// and 1600 in y.
	/// </summary>
	public Vector2 topLeftWorldSpace = new Vector2(-550, 300);

	public Vector2 botRightWorldSpace = new Vector2(550, -1300);

	/// <summary>
	/// The midpoint of the two GPS corners; stages are converted as offsets from it, so a stage at
	/// gpsCenter lands at camera-local x and y of zero.
	/// </summary>
	Vector2 gpsCenter;


	public GameObject MapCamera;

	public Transform lineStartingPoint;

	/// <summary>
	/// MoveMapToGPSPosition moves its local position onto each stage, and LateUpdate copies its
	/// world position into the line every frame.
	/// </summary>
	public Transform lineEndingPoint;
	VectorLine line3D;

	public float transitionDuration = 0.5f;

	/// <summary>
	/// Camera local z at the peak of a move (DistantZ) and at rest (CloseZ); Update blends between
	/// them.
	/// </summary>
	public float DistantZ = 2000;

	public float CloseZ = 250;

	public Text StageNameToDisplay;

	/// <summary>
	/// Time.time of the last carousel stop, which Update compares against to restore the line and
	/// the name panel.
	/// </summary>
	float whenDeactivated;

	/// <summary>
	/// Set at the end of InitMap; it guards the uses of line3D in CarouselStarted, Update and
	/// LateUpdate.
	/// </summary>
	bool initDone = false;
	/// <summary>
	/// Start and end camera positions of the current move; Update rewrites their z every frame.
	/// </summary>
	Vector3 from, to;
	
	/// <summary>
	/// Elapsed move time from 0 to transitionDuration, written by the LeanTween value tween through
	/// OnLTUpdate.
	/// </summary>
	float timer = 0;

	bool shouldReactivate = false;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start ()
	{

		// Must run before the carousel is synced, because CarouselStopped converts stage positions
		// with the ratio and center computed here.
		InitMap();

		if (carousel != null)
		{
			if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
			{
				carouselFiller.PopulateWithData(new ArrayList(Singleton<GameDataManager>.Instance.SelectedRace.Stages));

				// Returns the first stage whose progression score is 0, or the last stage if every
				// stage has a score; with scores 3, 0, 0 it returns 1.
				int indexUnplayed = carouselFiller.GetIndexOfLastStageUnplayed();

				if (indexUnplayed > -1) {
					carousel.SetCarouselToIndex(indexUnplayed);
				}
				else{
					carousel.SetCarouselToIndex(0);
				}
				// The handlers are only subscribed below, so the jump above reaches
				// CarouselStopped only through this call, which syncs the map, play button and
				// name to the starting stage.
				CarouselStopped();
			}

			carousel.OnCarouselStop += CarouselStopped;
			carousel.OnCarouselStart += CarouselStarted;
		}


		RaceData race = Singleton<GameDataManager>.Instance.SelectedRace;

		if (race == null)
		{
			Debug.LogError("StageSelectionController : Last Selected Race in GameDataManager.PlayerDate == null");
		}
		else
		{
			if (bronze != null)
			{
				bronze.text = "x" + race.BronzeTrophies.ToString();
			}

			if (silver != null)
			{
				silver.text = "x" + race.SilverTrophies.ToString();
			}

			if (gold != null)
			{
				gold.text = "x" + race.GoldTrophies.ToString();
			}
			if (stars != null)
			{
				stars.text = "x" + race.EarnedStars.ToString();
			}
		}
		
		// The line runs from a fixed start point to lineEndingPoint, which MoveMapToGPSPosition
		// places over the focused stage.
		Vector3[] points = new Vector3[2] { lineStartingPoint.position, lineEndingPoint.position };

		VectorLine.SetCamera3D(MapCamera.GetComponentInChildren<Camera>());

		line3D = new VectorLine("3DLine", points, null, 5.0f);
		line3D.SetColor(new Color(1, 0.35F, 0.35F));
		VectorLine.canvas3D.gameObject.layer = 0;

		Singleton<AudioManager>.Instance.PlayMusic(AudioManager.MusicKey.Menu_Default, true);




	}

	protected override IEnumerator InternalAnimationToDisplay()
	{
		// Detached from this screen while it is shown; InternalAnimationFromDisplay parents it
		// back before the screen leaves.
		MapObjects.transform.SetParent(null);
		
		return base.InternalAnimationToDisplay();
	}
	
	protected override IEnumerator InternalAnimationFromDisplay()
	{
		MapObjects.transform.SetParent(this.transform);
		
		// Every Animation under the map objects is stopped and stripped of all of its clips.
		var AllAnimation = MapObjects.GetComponentsInChildren<Animation>();

		for (int i = 0; i < AllAnimation.Length; i++) {
			AllAnimation[i].Stop();

			// The clip names are collected first because removing clips while enumerating the same
			// Animation's states would change the collection during the loop.
			List<string> tobeRemoved = new List<string>();
			foreach (AnimationState state in AllAnimation[i]){
				tobeRemoved.Add(state.clip.name);
			}
			foreach (string clipName in tobeRemoved)
			{
				AllAnimation[i].RemoveClip(clipName);
			}

		}
		
		return base.InternalAnimationFromDisplay();
	}
	
	
	void OnDestroy()
	{
		if (carousel != null)
		{
			carousel.OnCarouselStop -= CarouselStopped;
			carousel.OnCarouselStart -= CarouselStarted;
		}

		VectorLine.Destroy(ref line3D);

	}



	/// <summary>
	/// Raises the carousel stopped event.
	/// </summary>
	void CarouselStopped()
	{

		int i = carousel.GetActualElementIndex();
		StageData info = carouselFiller.GetStageSelectionInfoAtIndex(i);
		

		
		StageSelectionLane slane = null;

		if (carousel.carouselArray[i] != null)
		{
			slane = carousel.carouselArray[i].GetComponent<StageSelectionLane>();
		}

		if (slane != null) {
			slane.PlayFocusAnimation();
		}
		Debug.Log("(x,y) : (" + info.StageStaticData.PosX + "," + info.StageStaticData.PosY + ")");

		MoveMapToGPSPosition(info.StageStaticData.PosX, info.StageStaticData.PosY);

		// Locked stages hide the play button.
		PlayButton.SetActive(!info.Locked);

		StageNameToDisplay.text = carouselFiller.GetStageSelectionInfoAtIndex(carousel.GetActualElementIndex()).StageStaticData.StageName;

		// The line and name panel that CarouselStarted hid come back in Update once
		// transitionDuration seconds have passed since this moment.
		shouldReactivate = true;
		whenDeactivated = Time.time;



	}

	/// <summary>
	/// Raises the carousel started event.
	/// </summary>
	void CarouselStarted()
	{
		if (initDone)
		{
			// The line stays hidden while the carousel moves, and Update reactivates it after the
			// next stop.
			line3D.active = false;
		}
		int i = carousel.GetActualElementIndex();
		StageSelectionLane slane = carousel.carouselArray[i].GetComponent<StageSelectionLane>();
		if (slane != null) {
			slane.PlayLosingFocusAnimation();
		}
		StageNameToDisplay.transform.parent.gameObject.SetActive(false);
	}
	
	
	#region MAP

	/// <summary>
	/// Inits the map.
	/// </summary>
	void InitMap()
	{

		string MapName =  Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.MapName;
		Debug.Log(MapName);
		string mapPath = "StageMap/" + MapName;
		Material mapTexture = Resources.Load(mapPath) as Material;

		if (mapTexture != null)
		{
			MapPlane.GetComponent<Renderer>().material = mapTexture;
		}
		else
		{
			Debug.LogError("mapTexture not found at : " + mapPath);
		}
		topLeftGPS = Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.TopLeftMap;
		botRightGPS = Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.BotRightMap;
		
		gpsToWorldSpaceRatio.x = (botRightWorldSpace.x - topLeftWorldSpace.x) / (botRightGPS.x - topLeftGPS.x);
		gpsToWorldSpaceRatio.y = (topLeftWorldSpace.y - botRightWorldSpace.y) / (topLeftGPS.y - botRightGPS.y);
		
		gpsCenter = (topLeftGPS + botRightGPS) * .5f;
		initDone = true;
	}
	
	void MoveMapToGPSPosition(float x, float y, bool instant = false)
	{
		// The offset from the GPS center is scaled to world units: with a GPS box 10 wide and the
		// default 1100-unit world width, ratio.x is 110, so a stage 2 east of center gives x =
		// 220.
		float convertedX = (x - gpsCenter.x) * gpsToWorldSpaceRatio.x;
		float convertedY = (y - gpsCenter.y) * gpsToWorldSpaceRatio.y;


		from = MapCamera.transform.localPosition;
		to = new Vector3(convertedX, convertedY,MapCamera.transform.localPosition.z);
		
		lineEndingPoint.localPosition = new Vector3(convertedX,convertedY, -3600);

		// A normal move restarts the timer at 0, while an instant move snaps the camera and sets
		// the timer to its end, so the tween below has zero duration.
		timer = 0;
		
		if (instant)
		{
			from = to;
			MapCamera.transform.localPosition = to;
			timer = transitionDuration;
		}
		
		// Cancelling first stops an earlier tween from still writing timer; the new tween runs
		// timer from its current value up to transitionDuration over the time that remains.
		LeanTween.cancel(MapCamera);
		LeanTween.value(MapCamera, OnLTUpdate, timer, transitionDuration, transitionDuration - timer);
	}

	void OnLTUpdate(float update)
	{
		timer = update;
	}

	/// <summary>
	/// Places the camera at destination in its own local x and y, keeping z, then yields one frame;
	/// destination is used as is, with no GPS conversion.
	/// </summary>
	IEnumerator MoveMapToGPSPosition_Coroutine(Vector2 destination)
	{
		Debug.Log("move map");

		Vector3 destinationV3 = MapCamera.transform.localPosition;
		destinationV3.x = destination.x;
		destinationV3.y = destination.y;

		
		MapCamera.transform.localPosition = destinationV3;

		Debug.Log(destination);
		Debug.Log(destinationV3);
		Debug.Log(MapCamera.transform.position);
		yield return null;


	}

	void LateUpdate()
	{
		// LateUpdate runs after Update, so the line uses the endpoint positions from this frame's
		// camera move.
		if (initDone)
		{
			line3D.points3[0] = lineStartingPoint.position;
			line3D.points3[1] = lineEndingPoint.position;
			line3D.Draw3D();
		}
	}

	protected void Update()
	{
		base.Update();

		if (shouldReactivate && Time.time - whenDeactivated > transitionDuration)
		{
			if (initDone)
			{
				line3D.active = true;
			}
			StageNameToDisplay.transform.parent.gameObject.SetActive(true);
			shouldReactivate = false;
		}

		// The z targets swap halfway so the camera pulls back and then closes in: with CloseZ 250
		// and DistantZ 2000, z is 250 at t=0, 687.5 at t=0.25, 1125 at t=0.5 from both sides, and
		// 250 at t=1.
		if (timer < transitionDuration * .5f)
		{
			from.z = CloseZ;
			to.z = DistantZ;
		}
		else
		{
			from.z = DistantZ;
			to.z = CloseZ;
		}

		// This runs every frame, so once timer reaches transitionDuration the camera is held at
		// to, and it overrides any other write to the camera's local position.
		MapCamera.transform.localPosition = Vector3.Lerp(from, to, timer / transitionDuration);
	}
	#endregion

	/// <summary>
	/// Backs to the main menu screen (Overring of MenuScreen.BackButtonClicked).
	/// </summary>
	public override void BackButtonClicked()
	{
		if (!MenusPopupsManager.Instance.CanComputeMenuBackButton())
		{
			return;
		}

		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

		Debug.Log("OnLeavingScreen() index = " + carousel.GetActualElementIndex());

		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
		{
			Singleton<GameDataManager>.Instance.SelectedStage = Singleton<GameDataManager>.Instance.SelectedRace.Stages[carousel.GetActualElementIndex()];
		}

		// Coming from Gacha returns to HubMain and coming from Shop returns to SoloMode; any other
		// origin goes to PreviousScreenForBackButton.
		if (MenusScreensManager.Instance.PreviousScreen == MenuScreenType.Gacha)
		{
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
		}
		else if (MenusScreensManager.Instance.PreviousScreen == MenuScreenType.Shop)
		{
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
		}
		else
		{
			MenusScreensManager.Instance.OpenScreenWithName(MenusScreensManager.Instance.PreviousScreenForBackButton,false);
		}


	}

	/// <summary>
	/// Valids the stage selection.
	/// </summary>
	public void PlayButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

		// Tutorial
		if(Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 || Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2){
			// Tutorial progress is advanced only at the GamePlay_1 or GamePlay_2 step.
			HelpManager.Instance.TutoClicked();
		}

		// Stage selection and the switch to TrialGameplay happen only inside the first callback
		// passed to SpendEnergy; the second callback does nothing.
		Singleton<GameDataManager>.Instance.PlayerData.SpendEnergy(Singleton<GameDataManager>.Instance.EconomyData.SoloPlayEnergyCost, () =>
		{

			if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
				{
				Singleton<GameDataManager>.Instance.SelectedStage = Singleton<GameDataManager>.Instance.SelectedRace.Stages[carousel.GetActualElementIndex()];
			}
				
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.TrialGameplay, false);
		}, () =>
		{

		});
	}
	
	public void RaceSelectionButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
		// Stores the focused stage the same way the back button does, then always opens SoloMode.
		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
		{
			Singleton<GameDataManager>.Instance.SelectedStage = Singleton<GameDataManager>.Instance.SelectedRace.Stages[carousel.GetActualElementIndex()];
		}
		MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
	}
}
