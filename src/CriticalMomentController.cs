using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Easing;

public class CriticalMomentController : MonoBehaviour {


	public TouchGestureRecognizer gestureRecognizer;
	public GameObject sprintCamera;
	CriticalMomentSprintCamera cameraController;
	TrialBattleRoadController RC;
	/// <summary>
	/// Prefab of a default grid rider, to be overriden when gameplay starts.
	/// </summary>
	public GameObject sprintRiderPrefab;
	/// <summary>
	/// Prefab that will instantiate with CriticalMomentView as higher one. Contains all graphs, bonuses, etc.
	/// </summary>
	public GameObject sprintViewPrefab;
	/// <summary>
	/// Invisible prefab that will represent a grid element. This invisible object should force UI graphs to scroll left, and be overriden when gameplay starts.
	/// </summary>
	public GameObject gridElementPrefab;

	[Header("Effects")]
	/// <summary>
	/// Prefab of an explosion effect that will happen when player wins. 
	/// </summary>
	public GameObject WinExplosionEffect;

	public CriticalMomentEnemyBonusUI enemyBonusUI;
	public CriticalMomentPlayerBonusUI playerGaugeUI;

	/// <summary>
	/// A view.
	/// </summary>
	CriticalMomentSprintView _view;
	public CriticalMomentSprintView view {
		get { return _view; }
	}

	/// <summary>
	/// All variables below should be overriden by CriticalMomentPreset before minigames start.
	/// </summary>
	public CriticalMomentPreset gameplayPreset;
	/// <summary>
	/// Grid including player and enemies (opponents).
	/// </summary>
	/// <value>The grid.</value>
	public CriticalMomentGridWrapper grid { get; private set; }
	/// <summary>
	/// Player rider itself.
	/// </summary>
	/// <value>The player rider.</value>
	public CriticalMomentRider playerRider { get; set; }
	float baseSpeed;

	/// <summary>
	/// This is a ratio. 1 = all time is preserved for minigames, less = time needs to be increased. Never more than 1.
	/// </summary>
	/// <value>The critical moment time scale.</value>
	public float criticalMomentTimeScale { get; private set; }

	bool bSequenceFinished = false;

	SprintGameplayState _gameplayState;
	public SprintGameplayState gameplayState {
		get {
			return _gameplayState;
		} set {
			if (value != _gameplayState) {
				var prevState = _gameplayState;
				_gameplayState = value;
				OnGameplayStateChanged (value, prevState);
			}
		}
	}

	List<CriticalMomentMinigameBase> LMinigames = new List<CriticalMomentMinigameBase> ();
	int currentMinigameIndex = -1;
	CriticalMomentMinigameBase _currentMinigame;
	CriticalMomentMinigameBase CurrentMinigame {
		set {
			// Stops and hides the previous minigame before activating the next one. Assigning null
			// only stops it, so that Update no longer runs it.
			if (_currentMinigame) {
				_currentMinigame.OnStop ();
				_currentMinigame.gameObject.SetActive (false);
			}
			_currentMinigame = value;
			if (value) {
				_currentMinigame.gameObject.SetActive (true);
				_currentMinigame.OnStart ();
			}
		}
	}

    bool bInitialized = false;
	public void Initialize() {
		// The sprint camera and minigames need the road controller, so it is fetched before
		// anything is constructed.
		RC = CardBattleController.Instance.trialBattleRoadController;

		GameObject cameraObj = Camera.main.gameObject;
		cameraController = sprintCamera.GetComponent<CriticalMomentSprintCamera> ();
		cameraController.InitCamera(RC, cameraObj);

		// The coroutine first waits until the end of the frame, so the grid built below already
		// exists when it reads grid.
		StartCoroutine(SprintGameplaySetup_Coroutine());

		GameObject viewObj = GameObject.Instantiate (sprintViewPrefab);
		_view = viewObj.GetComponent<CriticalMomentSprintView> ();
		_view.transform.SetParent (MenusScreensManager.Instance.screensLayer, false);
		_view.transform.SetAsFirstSibling ();

		LMinigames.Clear ();
		foreach (var minigameDescr in gameplayPreset.Minigames) {
			var minigame = minigameDescr.Construct (RC, cameraController, this);
			// Descriptions that construct nothing are skipped, so LMinigames can be shorter than
			// the preset list.
			if (minigame) {
				minigame.gameObject.SetActive (false);
				LMinigames.Add (minigame);
			}
		}

		this.baseSpeed = RC.GetBaseSpeedForSprintCriticalMoment ();

		float gridBaseX = gameplayPreset.BaseGridX;
		if (!gameplayPreset.RemoveOldPeleton) {
			TrialBattleRoadEntity riderToFollow = RC.GetFirstEntity ();
			// When the old peloton stays, the grid starts relative to the leading rider instead of
			// the road origin.
			gridBaseX += riderToFollow.coords.x;
		}
		grid = new CriticalMomentGridWrapper (gameplayPreset.GridLength, gridBaseX, gameplayPreset.DistanceBetweenGridLines, RC, gridElementPrefab, baseSpeed);

        bInitialized = true;
    }

	//time in seconds before the first minigame starts
	public float timeBeforeFirstMinigame = 1.0f;

	//camera properties when critical moment starts
	[Header("Camera initial transition")]
	public Vector3 initialCameraLeg = new Vector3(2.0f, 2.0f, 2.0f);

	//times of win animation, including current gear zoom in, gear change and zoom out phases
	[Header("Win animation parameters")]
	public float timeOfGearZoom = 1.0f;
	public float timeOfGearZoomOut = 1.0f;
	//the length of the whole win animation (including gear change and zoom) should not exceed this value. 
	public float timeOfWinAnim = 5.0f;

	void CalculateSprintParameters(bool allowRidersAdjustment = true) {
		// Road length left for the sprint: path length minus the grid span, minus the leader's
		// progress when the peloton is kept.
		float availableDistance = RC.normalizedPath_Left.processedLength - gameplayPreset.PeletonLength;

		TrialBattleRoadEntity riderToFollow = RC.GetFirstEntity ();
		if (!gameplayPreset.RemoveOldPeleton) {
			availableDistance -= riderToFollow.coords.x;
		}

		//calculate maximum time of all gameplay sequences, defined in preset
		float maxTime = timeBeforeFirstMinigame;
		foreach (var m in LMinigames) {
			maxTime += m.GetMaxTotalDuration();
		}
		// Adds only the longer of the win and lose endings, since only one of them ever plays.
		maxTime += Mathf.Max (timeOfGearZoom + timeOfGearZoomOut + timeOfWinAnim, timeOfLooseSequence);

		//fit the gameplay into available street length (increase game speed accordingly)
		float maxDistance = maxTime * baseSpeed;
        
		//add additional distances needed by minigames
		foreach (var m in LMinigames) {
			maxDistance += m.GetMaxAdditionalDistance();
			
		}

		// Speeds the game up only when the road is too short. For example, 40 units available
		// against 80 needed gives 0.5, which means double speed.
		criticalMomentTimeScale = Mathf.Min (1.0f, availableDistance / maxDistance);
		// Below half speed, riders are pulled back to 80% of the leader's x and the calculation
		// runs once more. The false argument stops this from recursing a second time.
		if (criticalMomentTimeScale < 0.5f && allowRidersAdjustment && !gameplayPreset.RemoveOldPeleton) {
			//try to distribute riders closer to each other
			RC.AdjustRidersPositionsForCriticalMoment (riderToFollow.coords.x * 0.8f);
			//recalculate
			CalculateSprintParameters (false);
		}
	}

	/// <summary>
	/// Sets up all variables when gameplay starts (it's a coroutine, wait for a second)
	/// </summary>
	IEnumerator SprintGameplaySetup_Coroutine () {
		yield return new WaitForEndOfFrame();
		// Proceed with initialization of road
		{
			playerRider = RC.InitForCriticalMoment (gameplayPreset, sprintRiderPrefab, grid);

			CalculateSprintParameters ();

			//get width of player mesh to fit into camera
			var riderMesh = playerRider.transform.Find ("CHARACTER_01/Coureur_01").gameObject;
			var meshRenderer = riderMesh.GetComponent<SkinnedMeshRenderer> ();
			// Camera height is taken from the rider mesh's full height, which is twice its bounds
			// extent.
			cameraController.CameraHeight = meshRenderer.bounds.extents.y * 2.0f;
			cameraController.LookAtCoords = playerRider.coords;
			sprintCamera.transform.SetParent (playerRider.transform);//all camera offsets are based on local machine coordinate system
			cameraController.CameraLeg = initialCameraLeg;
			cameraController.CameraLegSpeed = 1.0f;
			cameraController.MoveInstantly ();

            RC.TimeScaleRatio = criticalMomentTimeScale;

		}

		// Setting the state starts the first minigame straight away; the wait after it does not
		// delay that start.
		gameplayState = SprintGameplayState.Minigames;

		yield return new WaitForSeconds (timeBeforeFirstMinigame);		
	}
	// maximum camera leg offset when it reaches the end, right before win animation
	public Vector3 gearChangeZoomCameraLeg = new Vector3 (-1.0f, 1.0f, 0.50f);
	//camera leg during the win animation
	public Vector3 winAnimationCameraLeg = new Vector3 (-1.5f, 2.0f, 3.5f);

	/// <summary>
	/// Sprints the gameplay win sequence (it's a coroutine, wait for a second).
	/// </summary>
	IEnumerator SprintGameplayWin_Coroutine () {
		cameraController.CameraLeg = gearChangeZoomCameraLeg;
		cameraController.CameraLegSpeed = 15.0f;
		yield return new WaitForSeconds (timeOfGearZoom);
		
		//gear change
		cameraController.CameraLeg = winAnimationCameraLeg;
		if (WinExplosionEffect != null) {
			GameObject boomEffect = GameObject.Instantiate(WinExplosionEffect);
			ParticleSystem particle = boomEffect.GetComponent<ParticleSystem>();
			boomEffect.transform.parent = playerRider.transform.Find("BICYCLE_01/Back_Wheel_Locator");
			particle.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			particle.Play();
			GameObject.Destroy(boomEffect, particle.duration);
		}
		playerRider.AnimationMgr.StartSprint();
		playerRider.DetachFromGrid ();
		playerRider.detachedSpeedFactor = 1.1f;
		
		//gear change zoom out
		yield return new WaitForSeconds (timeOfGearZoomOut);


		// Only the last card battle configuration plays the victory pose; the others keep
		// sprinting.
		if (TrialController.Instance.GetCardBattleConfigurationsCount() - 1 == TrialController.Instance.CurrentCardBattleConfigurationIndex) {
			playerRider.PlayWin ();
		}
		else {
			playerRider.AnimationMgr.StartSprint ();
		}
		
		playerRider.SprintBlend = 1.0f;
		
		//finally, wait for control return
		yield return new WaitForSeconds (timeOfWinAnim);
		
		// The finished flag is raised before the fade, so anything polling IsSequenceDone sees
		// completion about 0.5 seconds before time is fully stopped.
		bSequenceFinished = true;

		/* fade out */ {
			float animTime = 0.5f;
			const float fades = 2f;

			while (animTime >= 0f) {
				yield return null;
				animTime -= Time.deltaTime;
				// Because of the factor of 2, the lerp reaches 0 after 0.5 s of the loop;
				// Mathf.Lerp clamps t, so the value stays at zero from then on.
				RC.TimeScaleRatio = Mathf.Lerp(criticalMomentTimeScale, 0f, 1f - animTime * fades);
			}
			RC.TimeScaleRatio = 0f;
			// Runs one last entity update at a time ratio of 0, before self updating is stopped.
			RC.EntityUpdate (); //needed for particular level (Qinghai)
		}
		
		RC.StopSelfUpdating(); //needed for particular level (Qinghai)
	}
	// maximal camera leg offset before loose animation
	public Vector3 looseAnimationCameraLeg = new Vector3(-1.5f, 2.0f, 3.5f);
	[Header("Loose animation parameters")]
	public float timeOfLooseSequence = 5.0f;

	public float enemyDistancePenalty = -1.0f;//1 gridCell
	public float playerDistancePenalty = -1.0f;//1 gridCell

	/// <summary>
	/// Sprints the gameplay lose sequence (it's a coroutine, wait for a second).
	/// </summary>
	IEnumerator SprintGameplayLose_Coroutine () {
		cameraController.CameraLeg = looseAnimationCameraLeg;
		// The camera reaches its lose framing at 75% of the sequence, e.g. 3.75 s of 5.
		cameraController.TimeToGetCameraLeg = timeOfLooseSequence * 0.75f;
		playerRider.AnimationMgr.StartSprint();
		playerRider.SprintBlend = 0.0f;
		playerRider.DetachFromGrid();
		playerRider.detachedSpeedFactor = 0.6f;
		
		yield return new WaitForSeconds (timeOfLooseSequence);

		bSequenceFinished = true;

		/* fade out */ {
			float animTime = 0.5f;
			float fades = 2f;

			while (animTime >= 0f) {
				yield return null;
				animTime -= Time.deltaTime;
				RC.TimeScaleRatio = Mathf.Lerp(criticalMomentTimeScale, 0f, 1f - animTime * fades);
			}
			RC.TimeScaleRatio = 0f;
			RC.EntityUpdate (); //needed for particular level (Qinghai)
		}

		
		RC.StopSelfUpdating(); //needed for particular level (Qinghai)
	}


	public ParticleSystem speedFX;

	public void PlaySpeedFX() {
		if (speedFX != null) {
			if (Singleton<PerformanceManager>.Instance.CanPlayParticleFX ()) {
				speedFX.Play ();
			}
		}
	}

	public void StopSpeedFX() {
		if (speedFX != null) {
			speedFX.Stop ();
		}
	}

	/// <summary>
	/// Various smooth tweens when game state changes.
	/// </summary>
	/// <param name="newState">New state.</param>
	/// <param name="prevState">Previous state.</param>
	void OnGameplayStateChanged(SprintGameplayState newState, SprintGameplayState prevState) {
		// Leaving the minigame state always stops the active minigame, so no minigame keeps
		// running during the win or lose sequence.
		if (prevState == SprintGameplayState.Minigames && _currentMinigame) {
			_currentMinigame.OnStop ();
			_currentMinigame.gameObject.SetActive (false);
		}
		switch (newState) {
		case SprintGameplayState.Minigames:
			NextMinigame ();
			break;
		case SprintGameplayState.Lose:
			StartCoroutine(SprintGameplayLose_Coroutine ());
			break;
		case SprintGameplayState.Win:
			StartCoroutine(SprintGameplayWin_Coroutine ());
			break;
		}

	}

	void NextMinigame() {
		// The index advances before the result is checked, so it is already past the finished
		// minigame when the decision below is made.
		++currentMinigameIndex;
		
		// Any unfulfilled minigame ends the sprint as a loss, and the remaining minigames are
		// skipped.
		if (_currentMinigame != null && !_currentMinigame.WasFulfilled ()) {
			CurrentMinigame = null;
			gameplayState = SprintGameplayState.Lose;
		}
		else if (currentMinigameIndex < LMinigames.Count) {
			CurrentMinigame = LMinigames [currentMinigameIndex];
		}
		else if (_currentMinigame != null) {
			CurrentMinigame = null;
			gameplayState = SprintGameplayState.Win;
		}
		else {
			Debug.LogError ("It looks that there is no minigames?");
		}
	}
	void UpdateCameraFocusOnPlayer() {
		//tween focus on player
		cameraController.LookAtCoords = playerRider.coords;
	}

	void Update() {
        if (!bInitialized)
            return;
        if (!gameplayPreset.RemoveOldPeleton && RC) {
			// Keeps peloton riders behind the first grid column. BaseGridX is subtracted because
			// the grid was placed that far ahead of the leader.
			RC.MakeSureNooneOvertakesPosition (grid.Get (0, 0).coords.x - gameplayPreset.BaseGridX);
		}

		if (_currentMinigame) {
			_currentMinigame.MinigameUpdate ();
			if (_currentMinigame.IsFinished ()) {
				NextMinigame ();
			}
		}

		//singleton game phase state switch
		switch (gameplayState) {
		case SprintGameplayState.Win:
		case SprintGameplayState.Lose:
			UpdateCameraFocusOnPlayer ();
			break;
		}
	}

	[HideInInspector]
	public int skillDifference = 20;

	public bool IsSequenceDone() {
		return bSequenceFinished;
	}

	/// <summary>
	/// Sums the player bonuses of every minigame in the list, including ones that never ran.
	/// </summary>
	public int GetPlayerBonus() {
		int bonus = 0;
		foreach (CriticalMomentMinigameBase cmmb in LMinigames) {
			bonus += cmmb.GetPlayerBonus ();
		}
		return bonus;
	}
	
	public int GetEnemyBonus() {
		int bonus = 0;
		foreach (CriticalMomentMinigameBase cmmb in LMinigames) {
			bonus += cmmb.GetEnemyBonus ();
		}
		return bonus;
	}

	public enum SprintGameplayState {
		Initialization,
		Minigames,
		Win,
		Lose
	}
}
