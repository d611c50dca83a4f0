/*
 * Samples the frame rate every PerfComputeRate seconds and maps it to a High, Medium or Low level.
 * That level then drives the main camera's per-layer cull distances, fog, a quality index and
 * whether particle effects may play. Update counts frames and calls
 * ComputeCurrentPerformanceLevel, and a level change is applied by OnPerformanceLevelChanged. Init
 * must run before InitCullDistances, which fills the per-layer arrays; InitLevel then marks
 * gameplay and applies them. Scenes whose gameplay dropped a level are remembered and start one
 * level lower when InitLevel next runs for them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PerformanceManager : Singleton<PerformanceManager>
{
	[SerializeField]
	public bool isLoading;

	public enum PerformanceLevel { Low, Medium, High, None };
	[SerializeField]
	private PerformanceLevel crtPerformanceLevel = PerformanceLevel.High;
	private PerformanceLevel prevPerformanceLevel = PerformanceLevel.High;
	public PerformanceLevel CrtPerformanceLevel {
		get {
			return crtPerformanceLevel;
		}
		private set {
			crtPerformanceLevel = value;
		}
	}

	public float MediumPerfFPS = 40;
	public float LowPerfFPS = 15;
	[SerializeField]
	private float CurrentFPS = 60;
	[SerializeField]
	private float forcedFPS = -1; // for debug only
	public float LowerPerfFPS_Duration = 3.0f;
	/// <summary>
	/// Time the frame rate first fell below MediumPerfFPS; 0 means no drop is pending. For example,
	/// with a drop seen at t=10 and a duration of 3, the level is lowered at the first check after
	/// t=13.
	/// </summary>
	private float LowerPerfFPS_Date = 0;
	public float PerfComputeRate = 1.0f;
	private int nbFrames = 0;
	private float lastPerfComputeDate = 0.0f;
	private int qualityLevel = 0;

	/// <summary>
	/// Cleared by SetGameplayLevel; reaching Low while still set turns canDisableFX on, and nothing
	/// here turns it off again.
	/// </summary>
	private bool isFirstMenuSession = true;
	private bool hasFog = false;
	private bool isInGameplayLevel = false;

	private bool canDisableFX = false;

	/// <summary>
	/// Any value other than None overrides the frame-rate choice on every check.
	/// </summary>
	public PerformanceLevel ForcedPerfLevel = PerformanceLevel.None;
	/// <summary>
	/// Scene names from TrialController whose gameplay fell below MediumPerfFPS long enough to
	/// lower the level.
	/// </summary>
	private List<string> LLowPerfLevel = new List<string>();

	public void SetGameplayLevel(bool isInGameplay)
	{
		isInGameplayLevel = isInGameplay;
		isFirstMenuSession = false;
	}

	public bool IsLoading
	{
		get
		{
			return isLoading;
		}

		set
		{
			isLoading = value;
		}
	}

	private Dictionary<string, float> CullDistancePerLayerHigh = new Dictionary<string, float> ();
	private Dictionary<string, float> CullDistancePerLayerNormal = new Dictionary<string, float> ();
	private Dictionary<string, float> CullDistancePerLayerLow = new Dictionary<string, float> ();
	/// <summary>
	/// Indexed by Unity layer number to match Camera.layerCullDistances, where a 0 entry means the
	/// layer uses the far clip plane.
	/// </summary>
	private float[] cullDistancesHigh = new float[32];
	private float[] cullDistancesNormal = new float[32];
	private float[] cullDistancesLow = new float[32];
	public float[] CullDistancesHigh
	{
		get
		{
			return cullDistancesHigh;
		}
	}
	public float[] CullDistancesNormal
	{
		get
		{
			return cullDistancesNormal;
		}
	}
	public float[] CullDistancesLow
	{
		get
		{
			return cullDistancesLow;
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so a second call to Init throws.
	/// </summary>
	public void Init ()
	{
		CullDistancePerLayerHigh.Add ("CloseCulling", 150);
		CullDistancePerLayerHigh.Add ("MediumCulling", 300);
		CullDistancePerLayerHigh.Add ("FarCulling", 500);

		CullDistancePerLayerNormal.Add ("CloseCulling", 80);
		CullDistancePerLayerNormal.Add ("MediumCulling", 175);
		CullDistancePerLayerNormal.Add ("FarCulling", 350);

		// A tiny non-zero value culls the layer almost at once, whereas 0 would fall back to the
		// far clip plane.
		CullDistancePerLayerLow.Add ("CloseCulling", 0.001f);
		CullDistancePerLayerLow.Add ("MediumCulling", 150);
		CullDistancePerLayerLow.Add ("FarCulling", 300);
	}

	public void InitFromLogin()
	{
		isLoading = true;
		crtPerformanceLevel = PerformanceLevel.High;
		qualityLevel = 2;
	}

	public void InitLevel()
	{
		nbFrames = 0;
		LowerPerfFPS_Date = 0;
		SetGameplayLevel (true);
		hasFog = RenderSettings.fog;

		UnityEngine.Camera camera = UnityEngine.Camera.main;
		// Cull by spherical distance from the camera instead of distance along its view axis.
		camera.layerCullSpherical = true;

		// special case for trial races, that get this level on low perf from the start
		if (TrialController.Instance != null && LLowPerfLevel.Contains (TrialController.Instance.SceneName))
		{
			CrtPerformanceLevel = GetLowerPerfLevel ();
			OnPerformanceLevelChanged ();
		}
		else
		{
			ComputeCurrentPerformanceLevel ();
		}

		ComputeLevelCullDistances ();
	}

	public void InitCriticalMomentCamera()
	{
		UnityEngine.Camera camera = UnityEngine.Camera.main;
		camera.layerCullSpherical = true;

		ComputeLevelCullDistances ();
	}

	public void InitCullDistances(float levelScale)
	{
		// Each distance is scaled by the level, so levelScale 2 turns FarCulling 500 into 1000. A
		// layer name not defined in the project gives index -1 here.
		foreach (var layerdistance in CullDistancePerLayerHigh)
		{
			cullDistancesHigh[LayerMask.NameToLayer(layerdistance.Key)] = layerdistance.Value * levelScale;
		}
		foreach (var layerdistance in CullDistancePerLayerNormal)
		{
			cullDistancesNormal[LayerMask.NameToLayer(layerdistance.Key)] = layerdistance.Value * levelScale;
		}
		foreach (var layerdistance in CullDistancePerLayerLow)
		{
			cullDistancesLow[LayerMask.NameToLayer(layerdistance.Key)] = layerdistance.Value * levelScale;
		}
		ComputeLevelCullDistances ();
	}

	private void ComputeLevelCullDistances ()
	{
		// Outside gameplay the arrays are only filled; InitLevel applies them later through
		// SetGameplayLevel(true).
		if (!isInGameplayLevel)
		{
			return;
		}
		UnityEngine.Camera camera = UnityEngine.Camera.main;
		
		camera.layerCullDistances = GetCullDistancePerLayer ();
	}

	/// <summary>
	/// Returns the stored array itself, so writes by a caller change that table; the freshly
	/// allocated array is replaced in every branch.
	/// </summary>
	public float[] GetCullDistancePerLayer ()
	{
		float[] distances  = new float[32];
		switch (crtPerformanceLevel)
		{
			case PerformanceLevel.High:
				distances = cullDistancesHigh;
				break;
			case PerformanceLevel.Medium:
				distances = cullDistancesNormal;
				break;
			case PerformanceLevel.Low:
				distances = cullDistancesLow;
				break;
			default:
				distances = cullDistancesLow;
				break;
		}
		return distances;
	}

	void Start ()
	{
		// Without a BootManager object, the scene was launched directly and runs the boot sequence
		// itself.
		bool isDebugStart = GameObject.Find ("BootManager") == null;
		if (isDebugStart)
		{
			Init ();
			if (DistancesCull.Instance != null)
			{
				InitCullDistances (DistancesCull.Instance.LevelScale);
			}
			InitLevel ();
		}
		nbFrames = 0;
		ComputeCurrentPerformanceLevel ();
	}

	void Update ()
	{
		nbFrames++;
		float time = Time.time;

		if (time > lastPerfComputeDate + PerfComputeRate)
		{
			// For example, 45 frames over 1.5 seconds gives 30 FPS.
			CurrentFPS = (forcedFPS != -1.0f) ? forcedFPS : nbFrames / (time - lastPerfComputeDate);
			nbFrames = 0;
			lastPerfComputeDate = time;
			// Once Low is reached during gameplay, no further checks run until InitLevel
			// recomputes the level.
			if (isInGameplayLevel && HasLowPerfLevel ())
			{
				return;
			}
			ComputeCurrentPerformanceLevel ();
			if (crtPerformanceLevel != prevPerformanceLevel)
			{
				OnPerformanceLevelChanged ();
			}
		}
	}

	void ComputeCurrentPerformanceLevel ()
	{
		// Stored before the early returns, so a check that changes nothing reports no change to
		// Update.
		prevPerformanceLevel = crtPerformanceLevel;

		if (IsLoading)
		{
			return;
		}

		// Once set here, the forced Low is never reset by this class.
		if (DeviceUtil.HasLowSystemMemory())
		{
			ForcedPerfLevel = PerformanceLevel.Low;
		}

		if (ForcedPerfLevel != PerformanceLevel.None)
		{
			CrtPerformanceLevel = ForcedPerfLevel;
			return;
		}

		if (CurrentFPS < MediumPerfFPS)
		{
			float currentDate = Time.time;
			// Which lvl related to fps
			if (LowerPerfFPS_Date == 0)
			{
				LowerPerfFPS_Date = currentDate;
			}

			// The level is only lowered after the drop has lasted LowerPerfFPS_Duration seconds.
			if (currentDate > LowerPerfFPS_Date + LowerPerfFPS_Duration)
			{
				CrtPerformanceLevel = GetLowerPerfLevelFromFPS ();
				if (isInGameplayLevel)
				{
					if (TrialController.Instance != null)
					{
						string sceneName = TrialController.Instance.SceneName;
						if (!LLowPerfLevel.Contains (sceneName))
						{
							LLowPerfLevel.Add (sceneName);
						}
					}
				}
				else
				{
					// Outside gameplay, reaching Low pins it through ForcedPerfLevel.
					if (crtPerformanceLevel == PerformanceLevel.Low)
					{
						ForcedPerfLevel = crtPerformanceLevel;
					}
				}
			}
		}
		else
		{
			// Restore high quality
			if (LowerPerfFPS_Date > 0)
			{
				// A single check at or above MediumPerfFPS returns straight to High, even from
				// Low.
				LowerPerfFPS_Date = 0;
			}

			CrtPerformanceLevel = PerformanceLevel.High;
		}
	}

	/// <summary>
	/// With the defaults 40 and 15, High at 20 FPS becomes Medium and at 10 becomes Low. Medium can
	/// only move to Low, and Low or None stays Low.
	/// </summary>
	PerformanceLevel GetLowerPerfLevelFromFPS ()
	{
		switch (crtPerformanceLevel)
		{
			case PerformanceLevel.High:
				if (CurrentFPS < LowPerfFPS)
				{
					return PerformanceLevel.Low;
				}
				else if (CurrentFPS < MediumPerfFPS)
				{
					return PerformanceLevel.Medium;
				}
				return PerformanceLevel.High;
			case PerformanceLevel.Medium:
				if (CurrentFPS < LowPerfFPS)
				{
					return PerformanceLevel.Low;
				}
				return PerformanceLevel.Medium;
			default: return PerformanceLevel.Low;
		}
	}

	/// <summary>
	/// Steps one level down: High goes to Medium, and anything else goes to Low.
	/// </summary>
	PerformanceLevel GetLowerPerfLevel ()
	{
		if (crtPerformanceLevel == PerformanceLevel.High)
		{
			return PerformanceLevel.Medium;
		}
		return PerformanceLevel.Low;
	}

	void OnPerformanceLevelChanged ()
	{
		Debug.Log ("switching to perf level " + crtPerformanceLevel.ToString ());
		if (isInGameplayLevel)
		{
			// Resetting the date restarts the grace period for the next drop. Fog is then turned
			// off at Low and otherwise restored to the value captured by InitLevel.
			LowerPerfFPS_Date = 0;
			ComputeLevelCullDistances ();
			// force fog disable at lowest level
			RenderSettings.fog = HasLowPerfLevel () ? false : hasFog;
		}

		switch (crtPerformanceLevel)
		{
			case PerformanceLevel.Low:
				// Sets an index from 0 to 2; None leaves it unchanged.
				qualityLevel = 0;
				if (isFirstMenuSession)
				{
					canDisableFX = true;
				}
				break;
			case PerformanceLevel.Medium:
				qualityLevel = 1;
				break;
			case PerformanceLevel.High:
				qualityLevel = 2;
				break;
		}
	}

	public bool HasLowPerfLevel ()
	{
		return crtPerformanceLevel == PerformanceLevel.Low;
	}

	/// <summary>
	/// Effects are blocked only at Low, and only after Low was reached before the first gameplay
	/// level.
	/// </summary>
	public bool CanPlayParticleFX (){
		if (canDisableFX && (crtPerformanceLevel == PerformanceLevel.Low)){
			return false;
		}
		return true;
	}

}
