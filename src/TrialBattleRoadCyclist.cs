/*
 * Moves one rider along the road in a 2D space where x is distance travelled and y is lateral
 * offset, with y bounded by the controller's road half-width. Awake builds the visible rider from
 * a prefab. Each call to UpdateOnRoad works out a speed ceiling from the behaviour and the riding
 * state. It then pushes the rider away from nearby entities, steers speed by behaviour type, adds
 * a slowly drifting random disturbance, and moves and clamps the coordinates. UpdateAnimations
 * ends the update: it compares the transform's orientation with the road spline to choose the
 * riding state used by the next update, and plays the matching animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrialBattleRoadCyclist:TrialBattleRoadEntity {

	public enum TrackRidingState
	{
		Flat, 
		Climbing, 
		Descending, 
		Turning
	};

	public enum CyclistBehaviourType
	{
		CONSTANT_SPEED, ACCELERATION_BREAKAWAY, FOLLOW_OTHER_GUY, STAY_IN_GROUP, OVERTAKE_OTHER_GUY, STAY_IN_FRONT, EXHAUSTED, WINNER
	};

	public enum RiderTypeEnum
	{
		Neutral,
		Player,
		Team,
		Opponent
	};
	
	/// <summary>
	/// Written by UpdateAnimations at the end of one update and read at the start of the next, so
	/// the speed ceiling reacts to slopes and curves one update late.
	/// </summary>
	private TrackRidingState ridingState = TrackRidingState.Flat;
	
	[Header("Graphic Data")]
	public TrialBattleRoadCyclist.RiderTypeEnum RiderType;
	public GameObject RiderPrefab;
	private GameObject riderGao = null;
	private GameObject riderInst = null;
	private RiderFxLoader fxLoader;

	/// <summary>
	/// The ceiling used by the clamps in UpdateOnRoad. Descending and Turning replace only its x
	/// component, so y keeps the value set by the last Flat or Climbing update.
	/// </summary>
	private Vector2 realSpeedMax;

	/// <summary>
	/// Starts at zero, so the first update picks a disturbance target straight away.
	/// </summary>
	private float disturbanceDurationLeft = 0f; 
	
	[Header("Behaviour Data")]
	public CyclistBehaviourType cyclistBehaviourType = CyclistBehaviourType.CONSTANT_SPEED;
	/// <summary>
	/// Only read by FOLLOW_OTHER_GUY. When it is null, that behaviour turns into CONSTANT_SPEED.
	/// </summary>
	public TrialBattleRoadCyclist otherGuy = null;

	private Vector3 splineDir = Vector3.zero;
	private Vector3 forwardDir = Vector3.zero;




	/// <summary>
	/// Both limits are in degrees and are compared with angles between directions in
	/// UpdateAnimations.
	/// </summary>
	private float slopeLimitAngle = 10f;
	private float curveLimitAngle = 45f;

	public Vector2 StartPosition = Vector2.zero;

	[Header("Speed Data")]
	public Vector2 speed = Vector2.right; //coords variation rate per second
	public Vector2 speedMin = new Vector2(1f, 0); //minimum speed. Player cannot go any slower than that
	public Vector2 speedCruising = new Vector2(3f, 0f); //base cruising speed (speed changes in front of other cyclists or obstacles from there)
	public Vector2 speedExhausted = new Vector2(1f, 0f);
	public Vector2 speedMax = new Vector2(5, 2); //maximum speed
	public float speedWinnerRatio = 1.2f;
	public float speedExhaustedRatio = 0.666f;
	public float speedChangeFactor = 5f;
	public float exhaustedSpeedChangeFactor = 1.0f;
	public float linearAcceleration_MaxDuration = 5f;
	public float headingPlaceMaxDuration = 15f;
	
	public float ClimbSpeedModifier = .6f;
	public float DescendSpeedModifier = 1.5f;
	public float TurningSpeedModifier = 0.8f;

	[Header("Speed Random Disturbances")]
	public Vector2 speedRandomStep = new Vector2(0.05f, 0.1f);
	public float disturbanceDurationMin = 1f;
	public float disturbanceDurationMax = 5f;
	public float disturbanceChangeFactor = 30;
	private Vector2 disturbanceTargetSpeed = Vector2.zero;
	private Vector2 disturbanceSpeed = Vector2.zero; 

	[Header("Group Behaviour")]
	public float groupLinearDistanceTolerance = 3f; //if peers distance is under this, then they are in the same group
	public int groupNumberLimit = 5; //if peers number in the same group is greater than this, then you must change speed

	[Header("Collision Data")]
	public float distanceOfInterest = 5f; //help performance, we don't need to check all context, only what is near
	public float proximityToleranceRelativeToColliderSize = 1.5f;
	public float proximityRepulseFactor = 5f;
	public Vector2 colliderSize = Vector2.one;




	/// <summary>
	/// The controller's RiderPrefab takes priority over this cyclist's own field. If neither is
	/// set, the method returns before riderInst, the material or fxLoader are set up.
	/// </summary>
	public void Awake () {
		
		GameObject prefab = null;
		if (TrialController.Instance != null) {
			prefab = TrialController.Instance.RiderPrefab;
		}
		
		if (prefab == null) {
			prefab = RiderPrefab;
		}
		
		if (prefab == null) {
			Debug.LogWarning ("please assign a rider prefab");
			return;
		}
		
		this.riderInst = (GameObject)Object.Instantiate (prefab);
		this.riderInst.transform.parent = transform;
		this.riderInst.transform.localPosition = Vector3.zero;
        this.riderInst.transform.localRotation = Quaternion.identity;

        // The prefab must contain this child path. Transform.Find returns null otherwise, and
        // reading .gameObject from it throws.
        this.riderGao = this.riderInst.transform.Find("CHARACTER_01/Coureur_01").gameObject;

		SkinnedMeshRenderer renderer = riderGao.GetComponent<SkinnedMeshRenderer> ();
		
		// The material name comes from the enum name, for example "Materials/RiderOpponent" for an
		// Opponent rider.
		Material mat = UnityEngine.Resources.Load<Material> ("Materials/Rider" + RiderType.ToString());
		renderer.material = mat;
		
		// setup rider animation mgr
		if( this.AnimationMgr == null )
			this.AnimationMgr = this.GetComponentInChildren<RiderAnimationManager>();
		
		// Once the real rider exists, the placeholder child named "Dummy" is hidden; this line
		// throws if that child is missing.
		Transform t2 = transform.Find ("Dummy");
		t2.gameObject.SetActive (false);
		
		fxLoader = this.riderInst.GetComponent<RiderFxLoader> ();
		
	}


	/// <summary>
	/// Unity calls this when a renderer becomes visible. Raycast placement is only enabled when the
	/// performance level is not low, while becoming invisible always disables it.
	/// </summary>
	public void OnBecameVisible() {
		if (!Singleton<PerformanceManager>.Instance.HasLowPerfLevel()) {
			allowPlacementWithRaycast = true;
		}
	}

	public void OnBecameInvisible() {
		allowPlacementWithRaycast = false;
	}

	public void Start ()
	{		
		PlayAnimFromCurrentBehavior();
	}
	

	public void SetWinnerBehaviour()
	{
		cyclistBehaviourType = CyclistBehaviourType.WINNER;
		// Depends on fxLoader having been found in Awake.
		fxLoader.InstantiateWinnerFx (RiderType);
	}
	

	public void SetDefeatedBehaviour()
	{
		cyclistBehaviourType = CyclistBehaviourType.EXHAUSTED;
		
	}
	public override void UpdateOnRoad (float deltaTime, float timeScale = 1.0f)
	{
		base.UpdateOnRoad (deltaTime, timeScale);
		

		// This local shadows the field and holds only the behaviour scaling. For example, speedMax
		// (5,2) becomes (6,2.4) for WINNER. The switch below applies the riding-state modifier on
		// top when writing the field.
		Vector2 realSpeedMax = this.speedMax;

		if (cyclistBehaviourType == CyclistBehaviourType.WINNER) {
			realSpeedMax = this.speedMax * speedWinnerRatio;
		} 
		else if (cyclistBehaviourType == CyclistBehaviourType.EXHAUSTED) {
			realSpeedMax = this.speedMax * speedExhaustedRatio;
		}

		switch (ridingState) {
			case TrackRidingState.Flat:
				this.realSpeedMax = realSpeedMax;
				break;
			
			case TrackRidingState.Climbing:
				this.realSpeedMax = realSpeedMax * ClimbSpeedModifier;
				break;
			
			case TrackRidingState.Descending:
				this.realSpeedMax.x = realSpeedMax.x * DescendSpeedModifier;
				break;
			
			case TrackRidingState.Turning:
				this.realSpeedMax.x = realSpeedMax.x * TurningSpeedModifier;
				break;
			
			default:
				this.realSpeedMax = realSpeedMax;
				break;
		}

		// Animation playback rate follows the simulation's time scale.
		this.AnimationMgr.PlaySpeedRatio = timeScale;
		
		Vector2 newCoords = this.coords;
		
		// proximity check
		List<TrialBattleRoadEntity> entitiesOfInterest = ctrl.GetEntitiesWithinDistance(distanceOfInterest, this);
		Vector2 proximityRepulseVector = Vector2.zero;
		// Each nearby entity within the tolerance box adds a push away from itself. The pushes add
		// up, so several close riders push harder.
		for (int i = 0; i < entitiesOfInterest.Count; i++) 
		{
			TrialBattleRoadEntity e = entitiesOfInterest[i];
			Vector2 diff = this.coords - e.coords;
			
			// Only entities inside colliderSize × tolerance on both axes count; with the defaults
			// that is 1.5 units on each axis.
			if (Mathf.Abs(diff.y) < colliderSize.y * proximityToleranceRelativeToColliderSize
				&& Mathf.Abs(diff.x) < colliderSize.x * proximityToleranceRelativeToColliderSize) 
			{
				//linearInfluence
				float xChange = 1.0f;
				if (proximityToleranceRelativeToColliderSize > 1.0f) {
					// Falls linearly from 1 at the collider edge to 0 at the tolerance edge. With
					// colliderSize.x 1, tolerance 1.5 and |diff.x| 1.25, the result is
					// (1.5−1.25)/0.5 = 0.5.
					xChange = (colliderSize.x * proximityToleranceRelativeToColliderSize - Mathf.Abs(diff.x)) / (colliderSize.x * (proximityToleranceRelativeToColliderSize - 1.0f));
				}
				
				if (Mathf.Abs(diff.x) < colliderSize.x) {
					// Inside the collider itself the value is above 1 and gets squared, so overlap
					// pushes much harder. For example, |diff.x| 0.5 gives 2, which becomes 4.
					xChange *= xChange;
				}
				
				float yChange = 1.0f;
				if (proximityToleranceRelativeToColliderSize > 1.0f) {
					yChange = (colliderSize.y * proximityToleranceRelativeToColliderSize - Mathf.Abs(diff.y)) / (colliderSize.y * (proximityToleranceRelativeToColliderSize - 1.0f));
				}
				
				if (Mathf.Abs(diff.y) < colliderSize.y) {
					yChange *= yChange;
				}
				
				// Mathf.Sign returns 1 for zero, so an entity at exactly the same x or y pushes
				// towards positive values.
				Vector2 repulseDir = new Vector2(Mathf.Sign(diff.x) * xChange, Mathf.Sign(diff.y) * yChange);
				proximityRepulseVector += repulseDir;
			}
		}
		
		this.speed += proximityRepulseVector * proximityRepulseFactor * speedChangeFactor * deltaTime;
		
		// Lateral speed only relaxes back to cruising when nothing pushed sideways this update.
		if (proximityRepulseVector.y == 0f) {
			this.speed.y = Mathf.MoveTowards(this.speed.y, speedCruising.y, speedChangeFactor * deltaTime);
		}
		
		switch (cyclistBehaviourType) {
		case CyclistBehaviourType.CONSTANT_SPEED:
			// Relaxing only when there was no longitudinal push stops the return to cruising from
			// cancelling the repulsion in the same update.
			if (proximityRepulseVector.x == 0f) {
				this.speed.x = Mathf.MoveTowards(this.speed.x, speedCruising.x, speedChangeFactor * deltaTime);
			}
			break;
		case CyclistBehaviourType.EXHAUSTED:
			if (proximityRepulseVector.x == 0f) {
				this.speed.x = Mathf.MoveTowards(this.speed.x, speedExhausted.x, exhaustedSpeedChangeFactor * deltaTime);
			}
			break;
			
		case CyclistBehaviourType.ACCELERATION_BREAKAWAY:
			// Targets the behaviour-only ceiling in the local variable; the clamp further down
			// still limits the result to the riding-state ceiling in the field.
			this.speed.x = Mathf.MoveTowards(this.speed.x, realSpeedMax.x, speedChangeFactor * deltaTime);
			break;
			
		case CyclistBehaviourType.WINNER:
			// Accelerates 1.5 times faster than the other behaviours.
			this.speed.x = Mathf.MoveTowards(this.speed.x, realSpeedMax.x, speedChangeFactor * 1.5f * deltaTime);
			break;
		
		case CyclistBehaviourType.FOLLOW_OTHER_GUY:
			if (this.otherGuy == null) {
				cyclistBehaviourType = CyclistBehaviourType.CONSTANT_SPEED;
				AnimationMgr.StartRunning();
			} else {
				// The target spot is one tolerance box behind the followed rider; a positive diff
				// means this rider is still behind that spot.
				float minDistance = this.otherGuy.coords.x - colliderSize.x * proximityToleranceRelativeToColliderSize;
				float diff = minDistance - this.coords.x;
				
				float newSpeedX = speedCruising.x;
				if (diff >= 0f) {
					// A diff of 1 or more gives the ceiling. With cruising 3 and ceiling 5, a diff
					// of 0.5 gives 4. A diff between −1 and 0 blends from speedMin up to cruising.
					newSpeedX = Mathf.Lerp(newSpeedX, realSpeedMax.x, Mathf.InverseLerp(0f, 1f, diff));
				} else {
					newSpeedX = Mathf.Lerp(speedMin.x, newSpeedX, Mathf.InverseLerp(-1f, 0f, diff));
				}
				
				this.speed.x = Mathf.MoveTowards(this.speed.x, newSpeedX, speedChangeFactor * deltaTime);
				// A y gap of −1 to 1 maps onto −ceiling.y to +ceiling.y. For example, a gap of 0.5
				// with ceiling.y 2 gives InverseLerp 0.75, which maps to a target of 1.
				this.speed.y = Mathf.MoveTowards(
					this.speed.y, 
					Mathf.Lerp(-realSpeedMax.y, realSpeedMax.y, Mathf.InverseLerp(-1f, 1f, this.otherGuy.coords.y - this.coords.y)),
					speedChangeFactor * deltaTime);
			}
			break;
		
		case CyclistBehaviourType.STAY_IN_GROUP:
			int numInGroup = 0;
			int numInGroupLeft = 0;
			int numInGroupRight = 0;
			for (int i = 0; i < entitiesOfInterest.Count; i++) 
			{
				TrialBattleRoadEntity e = entitiesOfInterest[i];
				Vector2 diff = this.coords - e.coords;
				
				// Because diff is this minus other, the Left count gathers entities ahead by at
				// least the tolerance and the Right count those behind. The one exception is
				// diff.x exactly equal to +tolerance, which also lands in Left.
				if (Mathf.Abs(diff.x) < groupLinearDistanceTolerance) {
					numInGroup++;
				} else if (diff.x <= groupLinearDistanceTolerance) {
					numInGroupLeft++;
				} else if (diff.x >= groupLinearDistanceTolerance) {
					numInGroupRight++;
				}
			}
			
			// When the group is too crowded the rider returns to cruising. Otherwise it speeds up
			// if too many are ahead and slows down if too many are behind. Failing both, it chases
			// the larger side, and a tie (including 0 and 0) slows it down.
			if (numInGroup > groupNumberLimit) {
				this.speed.x = Mathf.MoveTowards(this.speed.x, speedCruising.x, speedChangeFactor * deltaTime);
			} 
			else {
				float newSpeedX = speedCruising.x;
				if (numInGroupLeft + numInGroup > groupNumberLimit) {
					newSpeedX = realSpeedMax.x;
				} else if (numInGroupRight + numInGroup > groupNumberLimit) {
					newSpeedX = speedMin.x;
				} else if (numInGroupLeft > numInGroupRight) {
					newSpeedX = realSpeedMax.x;
				} else {
					newSpeedX = speedMin.x;
				}
				
				this.speed.x = Mathf.MoveTowards(this.speed.x, newSpeedX, speedChangeFactor * deltaTime);
			}
			
			break;
		
		// OVERTAKE_OTHER_GUY and STAY_IN_FRONT have no case here, so they are turned into
		// CONSTANT_SPEED on the first update.
		default:
			cyclistBehaviourType = CyclistBehaviourType.CONSTANT_SPEED;
			AnimationMgr.StartRunning();
			break;
		}

		
		// Both clamps use the field, so the riding-state modifiers limit every behaviour.
		this.speed.x = Mathf.Clamp (this.speed.x, speedMin.x, this.realSpeedMax.x);
		this.speed.y = Mathf.Clamp (this.speed.y, -this.realSpeedMax.y, this.realSpeedMax.y);
		
		//add some random perturbation:
		this.disturbanceDurationLeft  -= deltaTime;
		// A new random target is picked every 1 to 5 seconds (by default), within ±speedRandomStep
		// on each axis.
		if (disturbanceDurationLeft <= 0f) {
			disturbanceDurationLeft = Random.Range (disturbanceDurationMin, disturbanceDurationMax);
			this.disturbanceTargetSpeed = new Vector2(Random.Range(-speedRandomStep.x, speedRandomStep.x), 
			                                 Random.Range(-speedRandomStep.y, speedRandomStep.y));
		}
		
		// Vector2.Lerp clamps t to 1. With a factor of 30, t is 0.5 at 60 fps, and any frame of
		// 1/30 s or longer jumps straight to the target.
		disturbanceSpeed = Vector2.Lerp (disturbanceSpeed, disturbanceTargetSpeed, disturbanceChangeFactor * deltaTime);
		// The noise goes into a separate total and is not stored in speed, so it never builds up
		// across updates.
		Vector2 totalSpeed = this.speed + disturbanceSpeed;
		totalSpeed.x = Mathf.Clamp (totalSpeed.x, speedMin.x, this.realSpeedMax.x);
		totalSpeed.y = Mathf.Clamp (totalSpeed.y, -this.realSpeedMax.y, this.realSpeedMax.y);
		
		newCoords += totalSpeed * deltaTime;
		
		// Called with the new distance before roadHalfWidth is read on the next line.
		this.ctrl.CalculateDataForDistance (newCoords.x);
		
		float roadHalfWidth = this.ctrl.roadHalfWidth;
		// The lateral position, already moved by totalSpeed, is kept within the road width.
		newCoords.y = Mathf.Clamp (newCoords.y, -roadHalfWidth, roadHalfWidth);
		// At a road edge only the outward lateral speed is zeroed, so the rider can still steer
		// back inward.
		if (newCoords.y >= roadHalfWidth) {
			if (this.speed.y > 0f) {
				this.speed.y = 0f;
			}
		} else if (newCoords.y <= -roadHalfWidth) {
			if (this.speed.y < 0f) {
				this.speed.y = 0f;
			}
		}
		
		this.coords = newCoords;

		UpdateAnimations ();
	}


	private BezierSpline GetSpline()
	{
		// Positive y uses the right spline; zero or negative y uses the left one.
		return this.coords.y > 0 ? this.ctrl.Spline_Right : this.ctrl.Spline_Left;
	}

	private void UpdateAnimations()
	{
		// coords.x keeps growing lap after lap, so it is wrapped into one lap. With roadLength
		// 100, x 250 becomes 50, which is spline position 0.5.
		float loopingOffset = Mathf.Repeat (this.coords.x, ctrl.roadLength);
		
		BezierSpline spline = GetSpline();
		splineDir = spline.GetDirection (loopingOffset / ctrl.roadLength);


		// The flattened forward vector is compared with the real one: the angle between them is
		// the pitch. Its dot with transform.up is negative when the nose points up, which means
		// climbing.
		forwardDir = this.transform.forward;
		forwardDir.y = 0f;

		float slopeAngle = Vector3.Angle (forwardDir, this.transform.forward);
		float climbDot = Vector3.Dot (forwardDir, this.transform.up);
		// The angle to the spline tangent measures how sharply the road turns relative to the
		// rider. The sign of its dot with transform.right picks the side, with negative meaning
		// left.
		float curveAngle = Vector3.Angle (this.transform.forward, splineDir);
		float curveDot = Vector3.Dot (this.transform.right, splineDir);

		// Slope is checked first, so a steep turn counts as climbing or descending, not turning.
		if (slopeAngle > slopeLimitAngle) {
			if (climbDot < 0f) {
				if( !AnimationMgr.IsPlayingClimbing() )
				{
					// climbing
					ridingState = TrackRidingState.Climbing;
					AnimationMgr.StartClimbing ();
				}
			} else {
				
				if( !AnimationMgr.IsPlayingDescend() )
				{
					// descending
					ridingState = TrackRidingState.Descending;
					AnimationMgr.StartDescend ();
				}
			}
		} else if (curveAngle >= curveLimitAngle)   {
			// Turning is set every time, whereas the climb and descend states are only written
			// when their animation is not already playing.
			ridingState = TrackRidingState.Turning;
			
			if (curveDot < 0f) {
				if( !AnimationMgr.IsPlayingTurnLeft() )
				{
					// left turn
					AnimationMgr.StartTurnLeft();
				}
			} else {
				if( !AnimationMgr.IsPlayingTurnRight() )
				{
					// right turn
					AnimationMgr.StartTurnRight();
				}
			}
		} else {
			
			// Only on flat, straight road does the behaviour pick the animation.
			ridingState = TrackRidingState.Flat;

			PlayAnimFromCurrentBehavior();
		}

	}
	private void PlayAnimFromCurrentBehavior()
	{
		int animHash = GetAnimIdFromCurrentBehavior();
		
		// then perform only if different, that way we don't reset animation to frame 0...
		if( !AnimationMgr.IsPlayingAnim( animHash ))
		{
			AnimationMgr.SetAnim( animHash );
		}
	}

	private int GetAnimIdFromCurrentBehavior()
	{
		// Running is the fallback for any behaviour without its own case.
		int animHash = this.AnimationMgr.HashIDs.runningBool;
		switch (cyclistBehaviourType) {
		case CyclistBehaviourType.CONSTANT_SPEED:
			animHash = this.AnimationMgr.HashIDs.runningBool;
			break;
		case CyclistBehaviourType.EXHAUSTED:
			animHash = this.AnimationMgr.HashIDs.runningBool;
			break;
		case CyclistBehaviourType.ACCELERATION_BREAKAWAY:
        case CyclistBehaviourType.WINNER:
			animHash = this.AnimationMgr.HashIDs.accelerateBool;
            break;

		case CyclistBehaviourType.STAY_IN_FRONT:
			animHash = this.AnimationMgr.HashIDs.sprintBool;
			break;
		case CyclistBehaviourType.OVERTAKE_OTHER_GUY:
			animHash = this.AnimationMgr.HashIDs.accelerateBool;;
			break;
		default:
			animHash = this.AnimationMgr.HashIDs.runningBool;
			break;
		}
		return animHash;
	}
}
