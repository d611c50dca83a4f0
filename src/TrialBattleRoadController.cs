using UnityEngine;
using System.Collections.Generic;

public class TrialBattleRoadController : MonoBehaviour
{
	public CameraMode	cameraMode = CameraMode.LEG;		// Self explanatory
	public Camera		GameplayCamera;						// The GameObject of the gameplay camera in the "Road" group
	public GameObject	CameraLeg;							// The gameObject of the LEG camera in the "Road" group
	private MoveAndLookAtSpline	moveAndLookCam;				// In the Road, reference to the LoopingHelper attached to the camera gameObject
	
	public enum CameraMode
	{
		LEG,							// The LEG camera remains static and moves according to the following cyclist
		MOVE_AND_LOOK_SPLINES			// The main camera follows a spline and moves in conjonction with the player cyclist
	};
	
	// Used to store the splines and the Spline Normalized Paths according to the given spline mode
	public BezierSpline 						spline;				// Used for the unique spline mode
	public BezierSplineNormalizedPath			normalizedPath;		// Used for the unique spline mode
	
	public SplineMode splineMode = SplineMode.SIDE_SPLINES;		// Self explanatory
	public float uniqueSplineRoadWidth = 5f;					// The width of the road when using a unique spline ( esthetic only )
	private GameObject splinesSet;								// In the new splines method, the parent gameObject
	private BezierSpline		spline_Left;					// Left spline for side splines mode
	public BezierSplineNormalizedPath 			normalizedPath_Left;// Spline Normalized Path for the left spline in side splines mode
	private BezierSpline		spline_Right;					// Right spline for side splines mode
	private BezierSplineNormalizedPath 			normalizedPath_Right;// Spline Normalized Path for the right spline in side splines mode
	
	public BezierSpline Spline_Left
	{
		get { return spline_Left; }
	}
	
	public BezierSpline Spline_Right
	{
		get { return spline_Right; }
	}
	
	public int SplinesSetId = 1;					// Used to determine which set of splines should be used
	
	// Handles timescale reduction while skipping animations, so that we can call
	// skip and still see the slow motion of the critical moment
	public float TimeScaleRatio
	{
		get { return timeScaleRatio; }
		set { timeScaleRatio = value; }
	}
	
	private float timeScaleRatio = 1f;	// The actual value, do nothing more than calling the setter/getter
	
	private float skippedTimeRatio = 4f;					// Used when skipping the animations, determines the ratio against
															//the normal speed during which time will be sped up, to preview what would happen
	
	// Used to cache the value of the calculations we'll make while executing a loop, 
	// so we skip the calculations if we're calling it with the same distance value
	private float lastDistanceUsedForCalculation = -1f;
	public float roadHalfWidth
	{
		protected set { _roadHalfWidth = value; }
		get { return _roadHalfWidth; }
	}
	public float _roadHalfWidth = .5f;
	public Vector3 roadRightPosition
	{
		protected set { _roadRightPosition = value; }
		get { return _roadRightPosition; }
	}
	public Vector3 _roadRightPosition = Vector3.zero;
	public Vector3 roadTransversalVector
	{
		protected set { _roadTransversalVector = value; }
		get { return _roadTransversalVector; }
	}
	public Vector3 _roadTransversalVector = Vector3.forward;
	public Vector3 roadDirectionalVector
	{
		protected set { _roadDirectionalVector = value; }
		get { return _roadDirectionalVector; }
	}
	public Vector3 _roadDirectionalVector = Vector3.right;
	
	private List<Animation> LAnimationComponent = new List<Animation>();	// Used to store the animations contained in the crowds, to start them and be able to stop them in the angry crow
	
	private List<TrialBattleRoadEntity> LEntities;
	
	public float roadLength
	{
		get
		{	// Only deactivated critical moment are the splines for it
			// Other splineTypes will have much bigger road lengths to avoid
			// cyclists going out of bounds if there is a critical moment while they are going at speed
			float result = 100f;
			switch( splineMode )
			{
			case SplineMode.UNIQUE_SPLINE :			// The processedLength dictates the real road length
				if( spline != null && normalizedPath != null  )
				{
					result = normalizedPath.processedLength;
				}
				break;
			case SplineMode.SIDE_SPLINES :			// We take the smaller ( or default ) one of the two, because alignment can change
				if( spline_Left != null && normalizedPath_Left != null &&
					spline_Right != null && normalizedPath_Right != null )
				{
					// The shorter of the two paths is used so a distance within roadLength is
					// valid on both splines.
					result = Mathf.Min( normalizedPath_Left.processedLength, normalizedPath_Right.processedLength );
				}
				break;
			}
			return result;
		}
	}
	
	// Called in the controller's start() to make sure we'll get all the splines we might need
	private void InitSplines()
	{
		// Get the right splines set
		string id = string.Format("Splines_{0:00}", SplinesSetId);
		Transform Splines = transform.Find( id );
		if( Splines != null )
		{
			splinesSet = Splines.gameObject;
			if( splineMode == SplineMode.SIDE_SPLINES )
			{
				Transform SplineLeft = splinesSet.transform.Find( "Road Spline Left" );
				if( SplineLeft != null )
				{
					spline_Left = SplineLeft.GetComponent<BezierSpline>();
					normalizedPath_Left = SplineLeft.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline Left\"");
				}
				
				Transform SplineRight = splinesSet.transform.Find( "Road Spline Right" );
				if( SplineRight != null )
				{
					spline_Right = SplineRight.GetComponent<BezierSpline>();
					normalizedPath_Right = SplineRight.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline Right\"");
				}
			}
			else
			{
				Transform RoadSpline = splinesSet.transform.Find( "Road Spline" );
				if( RoadSpline != null )
				{
					spline = RoadSpline.GetComponent<BezierSpline>();
					normalizedPath = RoadSpline.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline\"");
				}
			}
		}
		else
		{	// Backup System if spline could not be found
			Debug.LogWarning("Could not find splines set gameObject \"" + id + "\", switching to old system");
			if( splineMode == SplineMode.SIDE_SPLINES )
			{
				Transform SplineLeft = transform.Find( "Road Spline Left" );
				if( SplineLeft != null )
				{
					spline_Left = SplineLeft.GetComponent<BezierSpline>();
					normalizedPath_Left = SplineLeft.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline Left\"");
				}
				
				Transform SplineRight = transform.Find( "Road Spline Right" );
				if( SplineRight != null )
				{
					spline_Right = SplineRight.GetComponent<BezierSpline>();
					normalizedPath_Right = SplineRight.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline Right\"");
				}
			}
			else
			{
				Transform RoadSpline = transform.Find( "Road Spline" );
				if( RoadSpline != null )
				{
					spline = RoadSpline.GetComponent<BezierSpline>();
					normalizedPath = RoadSpline.GetComponent<BezierSplineNormalizedPath>();
				}
				else
				{
					Debug.LogWarning("Could not find gameObject named \"Road Spline\"");
				}
			}
		}
	}
	
	// Call this before any other call to the road controller if you have set inspector attributes to spline mode
	// or spline width for unique spline mode so that all the proper values are taken into account
	// when calculating road values
	public void CalculateDataForDistance( float distance )
	{
		// Make sure we need to calculate values ( cache thing )
		if( lastDistanceUsedForCalculation != distance )
		{
			lastDistanceUsedForCalculation = distance;
			switch( splineMode )
			{
			case SplineMode.SIDE_SPLINES :	
				CalculateDataForPoint_SideSplines( distance );
				break;
			case SplineMode.UNIQUE_SPLINE :
			default :
				CalculateDataForPoint_UniqueSpline( distance );
				break;
			}
		}
	}
	
	// Handles road value calculations for the streetview effect in battle
	private void CalculateDataForPoint_UniqueSpline( float distance )
	{
		if( spline != null && normalizedPath != null )
		{
			// Clamp the distance to avoid overflow
			float clampedDistance = Mathf.Clamp( distance, 0f, normalizedPath.processedLength );
			
			// Extract the values from the spline to calculate road variables
			Vector3 position = spline.GetPoint( normalizedPath.GetValueFromDistance( clampedDistance ) );	// Center position of the spline
			Vector3 normalDirectionVector = (spline.GetVelocity( normalizedPath.GetValueFromDistance( clampedDistance )) ).normalized;		// Signed normalized vector giving us the direction facing
			roadTransversalVector = Vector3.Cross( normalDirectionVector, Vector3.up ).normalized;		// Cross product between our vector and the up vector gives us our prependicular
			
			// The cross product is zero when the spline tangent is vertical or has zero length, so
			// this keeps a usable sideways axis.
			if( roadTransversalVector == Vector3.zero )
			{
				roadTransversalVector = Vector3.forward;
			}
			
			roadHalfWidth = uniqueSplineRoadWidth * .5f;
			// In unique spline mode the transversal vector is scaled to the full road width, so
			// from here on it is no longer a unit vector.
			roadTransversalVector = roadTransversalVector * uniqueSplineRoadWidth;
			// Worked numbers: with width 5, halfWidth is 2.5 and the transversal vector has length
			// 5, so the right edge is placed 2.5 units from the centre;
			// GetPositionForCoords then adds up to 5 more.
			roadRightPosition = position - (roadTransversalVector.normalized * roadHalfWidth);
			roadDirectionalVector = normalDirectionVector;
		}
		else
		{
			roadRightPosition = Vector3.zero;
			roadTransversalVector = Vector3.forward * uniqueSplineRoadWidth;
			roadHalfWidth = uniqueSplineRoadWidth * .5f;
			roadDirectionalVector = Vector3.right;
		}
	}
	
	// Handles road value calculations for the closeup effects in battle
	private void CalculateDataForPoint_SideSplines( float distance )
	{
		if( spline_Left != null && normalizedPath_Left != null
			&& spline_Right != null && normalizedPath_Right != null )
		{
			// We need a clamped distance here too ( here as some values are sent to functions requiring them to not be negative or overflown )
			float clampedDistance = Mathf.Clamp( distance, 0f, Mathf.Min( normalizedPath_Left.processedLength, normalizedPath_Right.processedLength ) );
			
			// Make sure we don't feed negative distances to the GetvalueFromDistance given the spline path we need was normalized
			float PathPosLeft = normalizedPath_Left.GetValueFromDistance( clampedDistance );
			float PathPosRight = normalizedPath_Right.GetValueFromDistance( clampedDistance );
			
			Vector3 positionLeft = spline_Left.GetPoint( PathPosLeft );
			Vector3 positionRight = spline_Right.GetPoint( PathPosRight );
			
			// The velocity is not null ( usually a very big value, unless we're too close to the end )
			// we need to normalize it however ( we'll revert it if we find negative point on the spline )
			Vector3 normalDirectionVectorLeft	= (spline_Left.GetVelocity( PathPosLeft )).normalized;
			Vector3 normalDirectionVectorRight	= (spline_Right.GetVelocity( PathPosRight )).normalized;
			
			roadRightPosition = positionRight;
			// In side splines mode the transversal vector runs from the right spline to the left
			// one, so lerping it 0..1 spans the actual road width.
			roadTransversalVector = (positionLeft - positionRight);
			roadHalfWidth = roadTransversalVector.magnitude * .5f;
			// If the two tangents point in opposite directions their sum is zero and the direction
			// is zero; LookRotation then gives an identity rotation.
			roadDirectionalVector = (normalDirectionVectorLeft + normalDirectionVectorRight).normalized;	// Get the average of both vectors for the direction node (pun intended)
		}
		else
		{	// Return default values to avoid errors (?)
			roadRightPosition = Vector3.zero;
			roadTransversalVector = Vector3.forward;
			roadHalfWidth = .5f;
			roadDirectionalVector = Vector3.right;
		}
	}
	
	// Called by any entity that shouldnt have offset
	public Vector3 GetPositionForDistance( float distance )
	{
		return GetPositionForCoords( new Vector2( distance, 0f ) );
	}
	
	// Called by any entitz that requires offset
	public Vector3 GetPositionForCoords( Vector2 coords )
	{
		// Always optimize this call now that we have calculations made in each of these calls
		CalculateDataForDistance( coords.x );
		
		// InverseLerp maps a lateral offset in [-roadHalfWidth, roadHalfWidth] to 0..1 and clamps
		// it, so an offset of 0 gives the middle of the transversal vector and offsets past the
		// edge stay on the road edge.
		return roadRightPosition + roadTransversalVector * Mathf.InverseLerp( -roadHalfWidth, roadHalfWidth, coords.y );
	}
	
	// Called by any entity that shouldnt have offset
	public Quaternion GetRotationForDistance( float distance )
	{
		return GetRotationForCoords( new Vector2( distance, 0f ) );
	}
	
	// Called by any entity that requires offset
	public Quaternion GetRotationForCoords( Vector2 coords )
	{
		// Always optimize this call now that we have calculations made in each of these calls
		CalculateDataForDistance( coords.x );

		return Quaternion.LookRotation( roadDirectionalVector );
	}
	
	// Called to set the gray in the street view overlay depending on how close we are from finish
	public void SetGrayScaleAmount( float amount )
	{
		if( grayscaleFx != null )
		{
			grayscaleFx.effectAmount = amount;
		}
	}
	
	// If we have a camera, it'll be the one to use to  play for closeup. Called by Peloton Settings.
	public void SetCameraFoV( float fov )
	{
		GameplayCamera.fieldOfView = fov;
	}
	
	// If we ever need to know the FOV we're currently using
	public float GetCameraFoV()
	{
		return GameplayCamera.fieldOfView;
	}
		
	// Called by the controller's start() to initialize depending on the camera mode we're using
	public void InitCameraMode()
	{
		MoveAndLookAtSpline moveAndLook = null;
		if( GameplayCamera == null )
		{
			cameraMode = CameraMode.LEG;
		}
		else
		{	// Do we have the field, then?
			moveAndLook = GameplayCamera.GetComponent<MoveAndLookAtSpline>();
			if( moveAndLook == null )
			{
				cameraMode = CameraMode.LEG;
			}
			
			// We need to make sure we're only using ONLY one listener at a same time
			// so we're disabling the gameplay cam listener for now ( focoused on trials )
			
			if( !startAsStandalone)
			{
				// Only one AudioListener may be active, so the gameplay camera's listener stays
				// off unless this road runs standalone.
				GameplayCamera.GetComponent<AudioListener>().enabled = false; // Listener care of the object
			}
			grayscaleFx = GameplayCamera.GetComponent<GrayscaleEffect>();
			if( grayscaleFx != null )
			{
				grayscaleFx.effectAmount = 0f;
			}
		}
		switch( cameraMode )
		{
		case CameraMode.LEG :
			if( CameraLeg != null )
			{
				CameraLeg.GetComponent<PermaLerpTo>().enabled = true;
				CameraLeg.GetComponent<LookAt>().enabled = true;
			}
			if( GameplayCamera != null && moveAndLook != null )
			{
				GameplayCamera.GetComponent<MoveAndLookAtSpline>().enabled = false;
			}
			break;
		case CameraMode.MOVE_AND_LOOK_SPLINES :
			// The parenting allows the cam to receive alignment from the event, and we also want to make sure we go back to local coords spaces
			GameplayCamera.transform.SetParent( transform, false );
			
			moveAndLookCam = moveAndLook;
			moveAndLookCam.enabled = true;
			moveAndLookCam.Init(SplinesSetId);
			// This branch assumes a MoveAndLookAtSpline exists; without one the mode falls back
			// to LEG above.
			if( CameraLeg != null )
			{
				CameraLeg.GetComponent<PermaLerpTo>().enabled = false;
				CameraLeg.GetComponent<LookAt>().enabled = false;
			}
			break;
		}
	}
	
	// When we're using the MOVE_AND_LOOK_ construct, the cam needs to move to follow the player (!)
	private void UpdateCameraMovement()
	{
		
		
		if(cameraMode == CameraMode.MOVE_AND_LOOK_SPLINES )
		{
			
			// BEWARE You I didn't use the cameraFollowed,  I made sure the cam followed the first position , if we wanna test things and use followed instead of cameraTrialTarget, beward that spline end might not get exact same result
			
			float pos = cameraTrialTarget.coords.x;
			
			if( loopOnRoadLength )
			{
				float prevLoopedPos = LoopedCameraPosOnSpline;
				// Repeat wraps the camera position into [0, roadLength); a drop against the
				// previous value means a wrap, so the camera skips its slerp instead of swinging
				// back across the whole road.
				LoopedCameraPosOnSpline = Mathf.Repeat( pos, roadLength );
				
				if( prevLoopedPos > LoopedCameraPosOnSpline )
				{
					moveAndLookCam.IgnoreNextSlerp = true;
				}
				
				pos = LoopedCameraPosOnSpline;
			}
			
			
			// Progress is the normalised position along the camera spline, 0 at the start and 1 at
			// roadLength.
			moveAndLookCam.Progress = pos / roadLength ;
		}
	}
	private float LoopedCameraPosOnSpline = 0;
	private GrayscaleEffect grayscaleFx;
	
	// must call this init again after having changed animation param
	private void InitAnimatedObjects()
	{
		foreach( Animation an in GetComponentsInChildren<Animation>() )
		{
			LAnimationComponent.Add(an);
		}
	}

	// Used to start/resume and stop/pause all animations of the road
	public void SetAnimatedObjects( bool enabled )
	{
		foreach( Animation an in LAnimationComponent )
		{
			an.enabled = enabled;
		}
	}
	
	#region INIT PELOTON (automatic or manual)
	public float	spaceBetweenEntitiesAtInit = .75f;
	public int		numberOfEntitiesToGenerate = 10;
	public float	initialPosition = 50f;
	#endregion
	// Called by the controller
	private void InitPeloton()
	{
		if( Peloton == null )
		{	// OLD WAY TO GENERATE PELOTON (automatic)
			if( entityToDuplicate != null && numberOfEntitiesToGenerate > 0 )
			{
				if( LEntities == null )
				{
					LEntities = new List<TrialBattleRoadEntity>(numberOfEntitiesToGenerate);
				}
				
				for( int index = 0 ; index < numberOfEntitiesToGenerate ; index++ )
				{
					GameObject go = Object.Instantiate( entityToDuplicate.gameObject ) as GameObject;
					go.name = go.name + " " + index.ToString("00");
					TrialBattleRoadEntity tbre = go.GetComponent<TrialBattleRoadEntity>();
					if( tbre != null )
					{
						tbre.transform.SetParent( entityToDuplicate.transform.parent );
						LEntities.Add( tbre );
					}
					else
					{
						Destroy( go );
					}
				}
			}
			// Entity i starts spaceBetweenEntitiesAtInit behind the previous one: with 50 and
			// 0.75, index 2 starts at 48.5.
			for( int index = 0 ; index < LEntities.Count ; index++ )
			{
				TrialBattleRoadEntity tbre = LEntities[index];
				if( tbre != null )
				{
					float position = initialPosition - index * spaceBetweenEntitiesAtInit;
					// The road data must be computed for this distance before reading
					// roadHalfWidth for the random lateral offset.
					CalculateDataForDistance( position );
					float randomOffset = Random.Range( -roadHalfWidth, roadHalfWidth );
					tbre.Init(this, position * Vector2.right + randomOffset * Vector2.up );
					PlaceEntityOnRoad( tbre );
				}
			}
			
			LEntities[0].transform.FindChild( "Cube" ).gameObject.GetComponent<Renderer>().material.color = Color.red;
		}
		else
		{	// NEW WAY TO GENERATE PELOTON
			if( LEntities == null)
			{
				LEntities = new List<TrialBattleRoadEntity>();
			}
			else
			{
				LEntities.Clear();
			}
			
			// If it is done through the new Peloton settings system, we init that way
			Peloton.Init( this, ref LEntities );
		}
	
		// The first entity becomes the camera target, so the peloton must hold at least one entity
		// here.
		cameraTrialTarget = LEntities[0];
		

	}
	
	TrialBattleRoadEntity cameraTrialTarget;
	
	// This function is called after camera setup, so if the flag is enabled, it 
	// makes sure all unnecessary audio listeners are disabled
	public void Start()
	{
		if( CameraLeg != null )
		{
			CameraLeg.GetComponent<PermaLerpTo>().enabled = false;
			CameraLeg.GetComponent<LookAt>().enabled = false;
		}
		
		if( GameplayCamera != null )
		{
			GameplayCamera.GetComponent<AudioListener>().enabled = false; // gameplay li8sieneur is desactivejsute ici pour le cas de test autonome de trials.
		}
		
		bool bootControllerPresent = GameObject.Find( "BootManager" ) != null;
		// Standalone mode is ignored whenever a BootManager object is present in the scene.
		startAsStandalone = startAsStandalone && !bootControllerPresent;
		
		if( !startAsStandalone )
		{
			loopOnRoadLength = false;	// Loop debugging options doesnt work if the road controller is initted by someone else
		}
		else	// Only call Init if the flag is set and if we're in test mode ( no boot controller in the scene )
		{
			Init( SplinesSetId );
			updateItself = true;
		}
	}
	
	
	public bool startAsStandalone = false;		// This is set to ON to make this road your own for debugging purposes
	[Header("Misc")]
	public bool loopOnRoadLength = false;		// RESERVED TO DEBUGGING PURPOSES : FOR INFINITE HELL RUNNING (if I wrote well...)
	public bool useRaycastToPlaceEntities = false;
	// The peloton settings in the inspector
	[Header("Peloton Settings")]
	public TrialBattleRoadPelotonSettings Peloton = null;
	
	private bool isInitialized = false;	// We don't want to do the Init method multiple times, so we use this boolean prevent it from being done twice
	
	
	// Legacy method to create the peloton (used when Peloton is not set)
	[Header("OLD Peloton Settings")]
	public TrialBattleRoadEntity entityToDuplicate;
	
	// Called by the road controller's game object if flag is set so it configures itself automatically and init theelements of the road & peloton
	public void Init( int splinesId = 1 )
	{
		// If we're already initialized, quit
		if( isInitialized )
		{
			return;
		}
		
		// Else, set the spline id and call init for elements
		SplinesSetId = splinesId;
		// Splines come first, because the camera and peloton setup read the road data from them.
		InitSplines();
		InitCameraMode();
		InitPeloton();
		InitAnimatedObjects();
		Singleton<PerformanceManager>.Instance.InitLevel();
		isInitialized = true;
	}

	public void OnDestroy()
	{
		if( Singleton<PerformanceManager>.Instance != null )
		{
			Singleton<PerformanceManager>.Instance.SetGameplayLevel(false);
		}
	}

	/** Sert a updater soi même le controlleur au moyen du update
	 * a la condition dont on l'ait init préalablement, que le game object ne soit pas en pause et que le booleen autouodate soit actif*/
	public void StartSelfUpdating()
	{		
		gameObject.SetActive(true);
		this.enabled = true;
		updateItself = true;
	}

	public void StopSelfUpdating()
	{
		updateItself = false;
	}

	private bool updateItself = false;
	public void Update()
	{
		if (updateItself)
		{
			ManualUpdate();
		}
		
	}
	/** Contient le code nécessaire sur le route controller pour avancer l'invocation du ManualUpdate();*/
	public void ManualUpdate()
	{
		EntityUpdate();
		UpdateCameraMovement();
	}
	
	public List<CriticalMomentRider> LCMRiders
	{
		get; private set;
	}
	
	public enum SplineMode
	{
		UNIQUE_SPLINE,
		SIDE_SPLINES
	};
	
	/// <summary>
	/// Renders depending on the mode we play it at a given time
	/// Basically determine the time manipulation currently being performed
	/// </summary>
	/// <returns>The time scale to apply to movement calculations</returns>
	private float GetTimeScale()
	{
		float result = 1f;	// Default is normal time lapse
		// Skipping speeds time up by skippedTimeRatio, and timeScaleRatio multiplies on top: 4
		// times 0.5 gives 2.
		if( TrialController.Instance != null && TrialController.Instance.IsSkipPressed )
		{
			result = skippedTimeRatio;
		}
		
		result *= timeScaleRatio;
		
		return result;
	}
	
	/// <summary>
	/// This is the autmoatic system ( default when using Peloton = null ) - not the new CM directive
	/// Handles motion of all entities automatically
	/// </summary>
	public void EntityUpdate()
	{	float deltaTime = Time.deltaTime * GetTimeScale();
		
		
		for( int index = 0 ; index < LEntities.Count ; index++ )
		{
			TrialBattleRoadEntity entity = LEntities[index];
			if( entity != null )
			{
				entity.UpdateOnRoad( deltaTime, GetTimeScale() );
				PlaceEntityOnRoad( entity );
			}
		}
	}
	
	/// <summary>
	/// Called externally by any class in charge of calculation battle ending, to feed player win/loss data to the Peloton
	/// which needs to react accordingly.
	/// </summary>
	/// <param name="isWinner">If set to <c>true</c> the player wins</param>
	public void SetPlayerBattleResult( bool isWinner )
	{
		// Send battle results to the peloton settings, which will decide what the cyclists should do just after crossing the line
		Peloton.SetPlayerBattleResult( isWinner );
	}
	
	
	/// <summary>
	/// Set the cyclist at the given position ( initialization call - sets the cyclist own cycle across the spline )
	/// </summary>
	/// <param name="cyclist">The TrialBattleRoadCyclist to position</param>
	/// <param name="position">The position in x,z space relative to the road</param>
	public void SetCyclistPosition( TrialBattleRoadCyclist cyclist, Vector2 position )
	{
		CalculateDataForDistance(position.x);		// Optimization 
		
		// Sets the cyclist components to the given position on road
		cyclist.Init( this, position );
		PlaceEntityOnRoad( cyclist );
	}
	
	/// <summary>
	/// Obsolete - used in legacy initialisation as the method above should suffice
	/// </summary>
	/// <param name="cyclist">The TrialBattleRoadCyclist in question for the method call</param>
	/// <param name="position">The position in x,z space relative to the road</param>
	public void SetCyclistStartPosOnRoad( TrialBattleRoadCyclist cyclist, Vector2 position)
	{
		cyclist.StartPosition = position;
		
		// And we set cyclist at its proper position at start
		cyclist.coords = cyclist.StartPosition;
		PlaceEntityOnRoad( cyclist );
	}
	
	/// <summary>
	/// Puts the entity on its 3D position and rotation on road through its x,z coordinates
	/// </summary>
	/// <param name="entity">The TrialBattleRoadEntity to place on road</param>
	protected void PlaceEntityOnRoad( TrialBattleRoadEntity entity )
	{	
		// We clamp the value between 0 and roadLength of the road, if infinite helll mode is on
		float x = entity.coords.x;
		// Wrapping only affects where the entity is drawn; its stored coords keep growing.
		if( loopOnRoadLength )
		{
			x = Mathf.Repeat( x, roadLength ) ;
		}
		
		Vector2 adjustedCoords = new Vector2( x, entity.coords.y );

		// The rotation is computed first, and it also fills the cache the position call reuses for
		// the same distance.
		entity._transform.localRotation = GetRotationForCoords( adjustedCoords );
		entity._transform.localPosition = GetPositionForCoords( adjustedCoords );
		
		RaycastHit rayHit;
		RaycastHit hardwareRayHit;
		
		if( useRaycastToPlaceEntities && entity.allowPlacementWithRaycast )
		{
			if( entity.RaycastHelper != null && entity.RaycastHelper.Raycast( out rayHit, out hardwareRayHit, entity ) )
			{
				entity.RaycastHelper.ApplyAdjustments( rayHit.point, hardwareRayHit.point, entity );
			}
		}

	}
	
	private List<TrialBattleRoadEntity> LEntitiesWithinDistance = new List<TrialBattleRoadEntity>();
	/// <summary>
	/// This returns a list of entities contained within a given distance of another one and coords
	/// </summary>
	/// <returns>The entities within distance.</returns>
	/// <param name="distance">The distance - so that this range is checked against every other entity in the peloton and their own range</param>
	/// <param name="from">The entity to check from - if null query returns an empty list</param>
	public List<TrialBattleRoadEntity> GetEntitiesWithinDistance( float distance, TrialBattleRoadEntity from )
	{
		LEntitiesWithinDistance.Clear();
		if( from != null )
		{
			for( int index = 0 ; index < LEntities.Count ; index++ )
			{
				TrialBattleRoadEntity entity = LEntities[index];
				if( entity != null && entity != from )
				{
					// Only the distance along the road is compared, not the lateral offset. The
					// same list instance is returned on every call, so each call clears the
					// earlier result.
					if( Mathf.Abs( entity.coords.x - from.coords.x ) <= distance )
					{
						LEntitiesWithinDistance.Add( entity );
					}
				}
			}
		}
		
		return LEntitiesWithinDistance;
	}
	
	/// <summary>
	/// Gets the entity with smallest coords.x
	/// </summary>
	/// <returns>The smallest valued entity</returns>
	public TrialBattleRoadEntity GetLastEntity()
	{
		TrialBattleRoadEntity result = null;
		for( int index = 0 ; index < LEntities.Count ; index++ )
		{
			TrialBattleRoadEntity entity = LEntities[index];
			// Null entries are not skipped here, unlike in EntityUpdate.
			if( result == null || entity.coords.x < result.coords.x )
			{
				result = entity;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Gets the entity with biggest coords.x
	/// </summary>
	/// <returns>The biggest valued entity</returns>
	public TrialBattleRoadEntity GetFirstEntity()
	{
		TrialBattleRoadEntity result = null;
		for( int index = 0 ; index < LEntities.Count ; index++ )
		{
			TrialBattleRoadEntity entity = LEntities[index];
			if( result == null || entity.coords.x > result.coords.x )
			{
				result = entity;
			}
		}
		return result;
	}
	
	
	/// <summary>
	/// Call when going into a critical moment in which entities positions are not to be changed, as far as the trial controller is concerned, entities remain
	/// still in the road for the animations to look proper, but we need to remove that distance from the current position to make sure any checkpoint that has been
	/// reached before doesnt get reached again when exiting the critical moment.
	/// </summary>
	/// <param name="distanceToSubstract">The CoordX distance to substract at once</param>
	public void AdjustRidersPositionsForCriticalMoment( float distanceToSubstract )
	{
		foreach( TrialBattleRoadEntity entity in LEntities )
		{
			// Every entity moves back by the same amount, so their gaps stay the same.
			entity.coords = entity.coords + new Vector2( - distanceToSubstract, 0f );
		}
	}
	
	/// <summary>
	/// Sets the grid with cyclists witht their proper coords, removing all entities and replacing them with CMRiders instead
	/// </summary>
	/// <returns>A reference to the player cyclist to use them as reference for remaining time on the road when canceling animations.</returns>
	/// <param name="settings">The settings (including the riders data such as coords, on the grid, and so on</param>
	/// <param name="riderPrefab">The rider prefab to use to load cyclists - you might want to adjust the grid wrapper first but this should work with your system as well</param>
	/// <param name="grid">The grid wrapper - Completely customizable</param>
	public CriticalMomentRider InitForCriticalMoment( CriticalMomentPreset settings, GameObject riderPrefab, CriticalMomentGridWrapper grid )
	{
		// We have to retain the main transform to make sure all objects get parented
		Transform parent = LEntities[0].transform.parent;
	
		// Whether we need it or not, we remove the old cyclists that were used to make a peleton
		if( settings.RemoveOldPeleton )
		{
			foreach( TrialBattleRoadEntity entity in LEntities )
			{
				DestroyImmediate( entity.gameObject );
			}
			LEntities.Clear();
		}
		
		// Then depending on whether the player wants to continue or not, we build the grid
		for( int i = 0 ; i < settings.GridLength ; i++ )
		{
			// The grid is always three elements wide across the road and GridLength deep.
			for( int j = 0 ; j < 3 ; j++ )
			{
				CriticalMomentGridElement element = grid.Get( i, j );
				element.transform.parent = parent;
				LEntities.Add( element );
			}
		}
		
		// Then we fill it with the right riders and get a reference on player rider for return
		CriticalMomentRider playerRider = null;
		
		LCMRiders = new List<CriticalMomentRider>( settings.Riders.Length );
		
		foreach( CriticalMomentPreset.RiderData rd in settings.Riders )
		{
			GameObject go = Object.Instantiate( riderPrefab ) as GameObject;
			CriticalMomentRider component = go.GetComponent<CriticalMomentRider>();
			if( component == null )
			{
				component = go.AddComponent<CriticalMomentRider>();
			}
			
			CriticalMomentGridElement element = grid.Get( rd.X, rd.Y );
			component.InitSprinter( this, element.coords, rd );
			
			// The rider replaces its grid element in the wrapper but both stay in LEntities.
			grid.Set( rd.X, rd.Y, component );

			LEntities.Add( component );
			
			LCMRiders.Add( component );
			
			if( rd.type == TrialBattleRoadCyclist.RiderTypeEnum.Player )
			{
				playerRider = component;
			}
			
			component.transform.parent = parent;
		}
		
		StartSelfUpdating();
		
		return playerRider;
	}
	
	/// <summary>
	/// Returns the non-critical-moment cruising speed of the cyclists
	/// </summary>
	public float GetBaseSpeedForSprintCriticalMoment()
	{
		foreach( TrialBattleRoadEntity entity in LEntities )
		{
			// The direct cast throws if an entity in the list is not a cyclist, so the 2 fallback
			// is reached only when the list is empty.
			TrialBattleRoadCyclist bc = (TrialBattleRoadCyclist)entity;
			if( bc )
			{
				return bc.speedCruising.x;
			}
		}
		
		Debug.LogWarning("GetBaseSpeedForSprintCriticalMoment: returning default value!");
		
		return 2f;
	}
	
	public void MakeSureNooneOvertakesPosition( float distance )
	{
		foreach( TrialBattleRoadEntity entity in LEntities )
		{
			if( entity is TrialBattleRoadCyclist )
			{
				TrialBattleRoadCyclist bc = (TrialBattleRoadCyclist)entity;
				{
					// The distance is used as a cap: cyclists ahead are pulled back to it, those
					// behind keep their position.
					bc.coords = new Vector2( Mathf.Min( bc.coords.x, distance ), bc.coords.y );
				}
			}
		}
	}
	

}
