/*
 * Runs the sprint critical moment as a timed tap gauge against one enemy rider. OnStart places
 * both riders and starts the Init countdown. MinigameUpdate then sweeps the cursor each frame, and
 * OnAcceleratePressed scores a tap by the gauge part under it. Each tap or timeout starts
 * PostAccelerate_Coroutine, which adds the player's points, may add random enemy points, resets
 * the cursor and re-arms the next moment until all moments are played. The two running bonuses
 * plus the controller's skill difference set each rider's travel, the camera zoom and the win
 * check.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sprint Phase : C'est lors de cette phase que la complexité du système de points se révèle.
/// Un appui dans la zone verte ajoute à la suite du combo.
/// Le combo permet une progressivité des points obtenus : zone verte niveau 2 = 4 points, zone verte niveau 3 = 5 points, etc.
/// Rater l’appui fait ralentir la vitesse du coureur.
/// Entre chaque tour il y a un bref 'break' permettant de comprendre que chaque tour terminé rapporte bien des points de poursuite ou pas.
/// </summary>
public class CriticalMomentSprintMinigame : CriticalMomentMinigameBase
{
    [Serializable]
    public struct IntRange
    {
        public int from;
        public int to;
        
        public IntRange(int from, int to)
        {
            this.from = from;
            this.to = to;
        }

        public bool IsInRange(int val)
        {
            return val >= from && val <= to;
        }
    }

    [Serializable]
    public struct AccelerateConfig
    {
        public float time;
        public int easeCurveIndex;
        public int cursorResetCurveIndex;
    }

    enum AccelerateState
    {
        Init,
        Idle,
        WaitForPress,
        PressedOrange,
        PressedGreen,
        Missed,
        TutoPause
    }

    int sprintEnemyIndex;

    CriticalMomentRider player;
    CriticalMomentRider enemy;

    float accelerateTimer;

    /// <summary>
    /// Picks the active config: a scoring tap raises it and a miss lowers it, floored at 0.
    /// currentAcceleration instead counts the moments played, and currentCombo counts consecutive
    /// greens, which only a mistapped miss resets.
    /// </summary>
    int currentAccelerationIndex;
    int currentAcceleration;
    int currentCombo;

    public bool forceTutorial;

    public float timeOfPostAccelerateBreak = 0.1f;
    public float timeOfPostAccelerateEffects = 1f;

    public AccelerateConfig[] accelerateMoments;

    public Vector2 orangeArea = new Vector2(0.5f, 0.9f);
    public Vector2 greenArea = new Vector2(0.6f, 0.8f);
    public Vector3 initialCameraLeg = new Vector3(5, 5, 5);

    /// <summary>
    /// With these defaults, green taps score 3, then 4, 5 and so on while the combo holds, and
    /// orange taps score 2.
    /// </summary>
    public int accelerateGreenBonus = 3;
    public int accelerateOrangeBonus = 2;
	public int comboBonus = 1;
	
	public float accelerateGreenCameraZoomForce = 1.5f;
	public float accelerateOrangeCameraZoomForce = 1.3f;
	
	public float travelProgressPerSkillPoint = 0.1f;

	public float initAnimationTimer = 3f;

    public AnimationCurve[] easingCurves = new AnimationCurve[1];

    bool bFinished;

    int playerBonus;
    int enemyBonus;
   
    float baseRidersDistance;

    AccelerateState accelerateState = AccelerateState.Init;

    /// <summary>
    /// The first row whose inclusive range holds the skill difference applies: probability is the
    /// per-tap chance that the enemy scores, and score bounds its points.
    /// </summary>
    [Serializable]
    public struct EnemySprintChance
    {
        public IntRange range;
        public IntRange score;
        public float probability;
    }

    public EnemySprintChance[] enemyBonusProbabilities;
    
    bool bWaitingForTutorial;
    float timeScaleBeforeTutorial;

    float distanceBetweenRiders;

    /// <summary>
    /// Clamped because scoring taps can push the index past the last config.
    /// </summary>
    AccelerateConfig currentAccelerateMoment { get { return accelerateMoments[Mathf.Min(accelerateMoments.Length - 1, currentAccelerationIndex)]; } }

    float tutoDisplayedTime = -1;
    bool isTutoDisplayed = false;

    public override void Initialize(CriticalMomentMinigameDescription desc, TrialBattleRoadController rc, CriticalMomentSprintCamera cam, CriticalMomentController criticalMomentController)
    {
        base.Initialize(desc, rc, cam, criticalMomentController);
        sprintEnemyIndex = desc.sprintEnemyIndex;

        bWaitingForTutorial = forceTutorial || Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1;
    }

    public override void MinigameUpdate()
    {
        UpdateCamera();

        // Shows the hand 1.5 s after the tutorial popup, timed on real time. Clearing
        // bWaitingForTutorial here is also what lets OnAcceleratePressed accept the tap that
        // resumes play.
        if (isTutoDisplayed && bWaitingForTutorial)
        {
            if (Time.realtimeSinceStartup - tutoDisplayedTime >= 1.5f)
            {
                bWaitingForTutorial = false;
                CMCtrl.view.ShowTutorialHand();
            }
        }

        if (accelerateState == AccelerateState.WaitForPress)
        {
            float circleProgress = GetAccelerateCircleProgress();

            CMCtrl.view.SetGaugePosition(circleProgress, true);

            accelerateTimer += Time.deltaTime;

            // Only the first moment pauses, when the cursor enters green. The road controller's
            // time scale is saved and set to 0, EntityUpdate runs once and self-updating stops,
            // and OnAcceleratePressed undoes this. TutoPause skips this whole branch, so
            // accelerateTimer stops growing.
            if (currentAcceleration == 0 && bWaitingForTutorial)
            {
                if (CMCtrl.view.GetGaugePart(circleProgress) == CriticalMomentSprintView.GaugePart.Green && !isTutoDisplayed)
                {
                    accelerateState = AccelerateState.TutoPause;

                    CMCtrl.view.ShowTutorial();
                    timeScaleBeforeTutorial = RC.TimeScaleRatio;
                    RC.TimeScaleRatio = 0;
                    RC.EntityUpdate();
                    RC.StopSelfUpdating();

                    SaveLoadManager.Instance.SetBool(SaveLoadManager.SaveDataKey.CriticalMomentTutorialDone, true);

                    isTutoDisplayed = true;
                    tutoDisplayedTime = Time.realtimeSinceStartup;
                }
            }

            // Running out the sweep is a zero-point miss. Setting Missed first keeps this check
            // from firing again while the coroutine runs.
            if (accelerateTimer >= currentAccelerateMoment.time)
            {
                accelerateState = AccelerateState.Missed;

                StartCoroutine(PostAccelerate_Coroutine(0));

                CMCtrl.playerGaugeUI.SetCongratzText(Localization.Get("CM_MISSED"), 0);

                player.SprintBlend -= 0.2f;
				
				Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.LosePoint, false);

				CMCtrl.StopSpeedFX();
            }
        }
        else if (accelerateState == AccelerateState.Init)
        {
            initAnimationTimer -= Time.deltaTime;

            if (initAnimationTimer <= 0)
            {
                CMCtrl.view.SetGaugeVisible(true);

                cameraController.CameraLegSpeed = 4;
                accelerateState = AccelerateState.WaitForPress;
                CMCtrl.gestureRecognizer.OnTap += OnAcceleratePressed;
            }
        }

        // The camera pulls back only while the player leads on x. With initialCameraLeg (5,5,5)
        // and a gap twice the base, about 1.15 is added per axis. With the 3 s default intro, the
        // 0.5 s base sample is taken before this runs.
        if (accelerateState != AccelerateState.Idle && accelerateState != AccelerateState.Init)
        {
            if (player.coords.x > enemy.coords.x)
            {
                distanceBetweenRiders = Vector3.Distance(enemy.transform.position, player.transform.position);

                if (distanceBetweenRiders > baseRidersDistance)
                    cameraController.CameraLeg = initialCameraLeg + initialCameraLeg.normalized * (distanceBetweenRiders / baseRidersDistance);
            }
        }
    }
    
    /// <summary>
    /// With 5 moments, the integer term 5×4/2 = 10 adds to 20, giving 30 × 0.1 = 3 line spacings at
    /// the default points factor.
    /// </summary>
    public override float GetMaxAdditionalDistance()
    {
        return CMCtrl.grid.distanceBetweenLines * (20 + (accelerateMoments.Length * (accelerateMoments.Length - 1) / 2)) * travelProgressPerSkillPoint;
    }

    public override float GetMaxTotalDuration()
    {
        // Counts every moment at the first one's length: 4 moments of 2 s give 8 s.
        return accelerateMoments.Length * accelerateMoments[0].time;
    }

    public override bool IsFinished()
    {
        return bFinished;
    }

    public override bool WasFulfilled()
    {
        // Only a positive total after the last moment wins; a total of 0 loses.
        return bFinished && (CMCtrl.skillDifference + playerBonus - enemyBonus) > 0;
    }

    public override void OnStop()
    {
        CMCtrl.gestureRecognizer.OnTap -= OnAcceleratePressed;
        CMCtrl.view.HideAccelerateUI();
    }

    public override void OnStart()
    {
        cameraController.CameraLeg = initialCameraLeg;
        cameraController.TimeToGetCameraLeg = initAnimationTimer / 2;

        player = CMCtrl.playerRider;

        LODSwitcher[] playerLODSwitchers = player.GetComponentsInChildren<LODSwitcher>();
        foreach (LODSwitcher lodSwitcher in playerLODSwitchers) {
            lodSwitcher.SetFixedLODLevel(0);
        }

        enemy = RC.LCMRiders[sprintEnemyIndex];

        LODSwitcher[] enemyLODSwitchers = enemy.GetComponentsInChildren<LODSwitcher>();
        foreach (LODSwitcher lodSwitcher in enemyLODSwitchers) {
            lodSwitcher.SetFixedLODLevel(0);
        }

        enemy.targetTravelGridElement = CMCtrl.grid.Get(enemy.gridParent.x + 1, enemy.gridParent.y);
        player.targetTravelGridElement = CMCtrl.grid.Get(enemy.gridParent.x + 1, player.gridParent.y);

        UpdateTravelProgressEnemy();
        UpdateTravelProgressPlayer();

        player.travelTime = enemy.travelTime = initAnimationTimer;

        StartCoroutine(CalculateBaseRidersDistanceAtEndOfFrame());

        accelerateState = AccelerateState.Init;
        
        player.AnimationMgr.StartSprint();
        enemy.AnimationMgr.StartSprint();
    }

    /// <summary>
    /// Only a negative skill difference moves the enemy: −3 with enemyBonus 2 at 0.1 per point
    /// gives 0.3 + 0.2 = 0.5. The player version mirrors this for positive differences.
    /// </summary>
    void UpdateTravelProgressEnemy()
    {
        enemy.travelProgress = 0;

        if (CMCtrl.skillDifference < 0)
            enemy.travelProgress = (-CMCtrl.skillDifference * travelProgressPerSkillPoint);

        enemy.travelProgress += enemyBonus * travelProgressPerSkillPoint;
    }

    void UpdateTravelProgressPlayer()
    {
        player.travelProgress = 0;

        if (CMCtrl.skillDifference > 0)
            player.travelProgress = (CMCtrl.skillDifference * travelProgressPerSkillPoint);

        player.travelProgress += playerBonus * travelProgressPerSkillPoint;
    }

    IEnumerator CalculateBaseRidersDistanceAtEndOfFrame()
    {
        yield return new WaitForSeconds(0.5f);

        baseRidersDistance = Vector3.Distance(enemy.transform.position, player.transform.position);
    }

    void UpdateCamera()
    {
        Vector2 look_at = new Vector2(player.coords.x, player.coords.y * 0.5f);
        cameraController.LookAtCoords = look_at;
    }

    #region Gauge computing

    /// <summary>
    /// Elapsed over the moment's time, reshaped by its ease curve: 1 s into a 2 s moment evaluates
    /// the curve at 0.5.
    /// </summary>
    float GetAccelerateCircleProgress()
    {
        float linearProgress = accelerateTimer / currentAccelerateMoment.time;
        return easingCurves[currentAccelerateMoment.easeCurveIndex].Evaluate(linearProgress);
    }

    int CalculateGreenScore()
    {
        return accelerateGreenBonus + currentCombo * comboBonus;
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// A tap during TutoPause first hides the tutorial and restores the saved time scale, then
    /// scores like any other.
    /// </summary>
    void OnAcceleratePressed(Vector2 tapPosition)
    {
        if (accelerateState != AccelerateState.WaitForPress && accelerateState != AccelerateState.TutoPause)
            return;

        if (bWaitingForTutorial)
            return;
            
        float circleProgress = GetAccelerateCircleProgress();

        CriticalMomentSprintView.GaugePart part = CMCtrl.view.GetGaugePart(circleProgress);
        CMCtrl.view.SetGaugePosition(circleProgress, true);

        if (accelerateState == AccelerateState.TutoPause)
        {
            CMCtrl.view.HideTutorial();
            RC.StartSelfUpdating();
            RC.TimeScaleRatio = timeScaleBeforeTutorial;
        }

        // Both yellow parts count as orange and keep the combo. Green computes its score before
        // the combo grows, so the coroutine and the text agree. The coroutine runs synchronously
        // up to its first yield, so the bonus is applied before StartCoroutine returns.
        switch (part)
        {
            case CriticalMomentSprintView.GaugePart.Yellow1:
            case CriticalMomentSprintView.GaugePart.Yellow2:
                accelerateState = AccelerateState.PressedOrange;

                StartCoroutine(PostAccelerate_Coroutine(accelerateOrangeBonus));

                cameraController.ApplyZoomEffect(timeOfPostAccelerateEffects, accelerateOrangeCameraZoomForce * GetZoomOutEffectScale());

                CMCtrl.playerGaugeUI.SetCongratzText(Localization.Get("CM_GOOD"), accelerateOrangeBonus);

                player.SprintBlend += 0.35f;

                Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Point, false);

                CMCtrl.PlaySpeedFX();
                break;
            case CriticalMomentSprintView.GaugePart.Green:
                accelerateState = AccelerateState.PressedGreen;

                StartCoroutine(PostAccelerate_Coroutine(CalculateGreenScore()));

                cameraController.ApplyZoomEffect(timeOfPostAccelerateEffects, accelerateGreenCameraZoomForce * GetZoomOutEffectScale());

                CMCtrl.playerGaugeUI.SetCongratzText(Localization.Get("CM_AWESOME"), CalculateGreenScore());
                currentCombo++;

                player.SprintBlend += 0.1f;
			
				Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.CMGood, false);

				CMCtrl.PlaySpeedFX();
                break;
            default:
                accelerateState = AccelerateState.Missed;
                currentCombo = 0;

                StartCoroutine(PostAccelerate_Coroutine(0));

                cameraController.ApplyShake();

                CMCtrl.playerGaugeUI.SetCongratzText(Localization.Get("CM_MISSED"), 0);

                player.SprintBlend -= 0.2f;
			
				Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.LosePoint, false);

				CMCtrl.StopSpeedFX();
                break;
        }
    }

    /// <summary>
    /// For a positive total d the result is Mathf.Min(0.1, 1 − d/20): d = 4 gives 0.1, d = 24 gives
    /// −0.2, and zero or negative totals give 1.
    /// </summary>
    float GetZoomOutEffectScale()
    {
        int skillDifference = (CMCtrl.skillDifference + playerBonus - enemyBonus);
        if (skillDifference > 0)
        {
            return Mathf.Min(0.1f, 1 - skillDifference / 20f);
        }
        else
        {
             return 1;
        }
    }

    #endregion

    #region Post Accelerate

    /// <summary>
    /// A positive bonus raises the player's total and the config index and halves the player's
    /// travel time; zero lowers the index.
    /// </summary>
    IEnumerator PostAccelerate_Coroutine(int bonus)
    {
        if (bonus > 0)
        {
            playerBonus += bonus;
            UpdateTravelProgressPlayer();
            player.travelTime = timeOfPostAccelerateEffects * 0.5f;
            CMCtrl.view.ApplyPlayerBonus(playerBonus);

            currentAccelerationIndex++;
        }
        else if(currentAccelerationIndex > 0)
        {
            currentAccelerationIndex--;
        }

        int skillDifference = (CMCtrl.skillDifference + playerBonus - enemyBonus);
        // With no matching row, FirstOrDefault gives a zero struct whose probability never beats
        // the roll. The integer draw below excludes score.to, so 1..3 yields 1 or 2.
        EnemySprintChance enemyChance = enemyBonusProbabilities.FirstOrDefault(chance => chance.range.IsInRange(skillDifference));

        if (UnityEngine.Random.Range(0.0f, 1.0f) < enemyChance.probability)
        {
            int newBonus = UnityEngine.Random.Range(enemyChance.score.from, enemyChance.score.to);
            enemyBonus += newBonus;
            CMCtrl.view.ApplyFoeBonus(enemyBonus);
            UpdateTravelProgressEnemy();

            enemy.travelTime = timeOfPostAccelerateEffects * 0.5f;
            enemy.SprintBlend += 0.2f;
        }
		

        // Combined with the +0.2 above, the enemy's blend nets +0.1 when it scores and −0.1
        // otherwise.
        enemy.SprintBlend -= 0.1f;

        float timer = 0;
        float startingGaugePosition = GetAccelerateCircleProgress();
        // Each frame adds deltaTime over the break length, so the reset takes about
        // timeOfPostAccelerateBreak seconds. It uses the config chosen after the index change
        // above.
        while (timer <= 1)
        {
            timer += Time.deltaTime / timeOfPostAccelerateBreak;

            float easedTimer = easingCurves[currentAccelerateMoment.cursorResetCurveIndex].Evaluate(timer);
            float gaugeProgress = Mathf.Lerp(startingGaugePosition, 0, easedTimer);

            CMCtrl.view.SetGaugePosition(gaugeProgress, false);
            
            yield return null;
        }

        // After the last moment, Idle replaces WaitForPress in the same step, so no further sweep
        // starts.
        accelerateState = AccelerateState.WaitForPress;
        accelerateTimer = 0;
        currentAcceleration++;

        if (currentAcceleration >= accelerateMoments.Length)
        {
            bFinished = true;
			CMCtrl.StopSpeedFX();
            
            accelerateState = AccelerateState.Idle;
            CMCtrl.view.SetGaugeVisible(false);
        }
    }

    #endregion

    #region Complement Data
    
    public override int GetPlayerBonus()
    {
        return playerBonus;
    }

    public override int GetEnemyBonus()
    {
        return enemyBonus;
    }

    #endregion
}
