#region using directives

using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// this represent the trial geographical view, and handles the following
///  Rider Avatar positionning
///  Camera following behaviour
///  PoI Markers
///  
/// It takes 2 parameters for its initialisation
/// a spline on which the avatar will follow
///  a normalizer able to ajust the value of the spline to what the player should see, in order to make it advance at a constant speed
///  
/// TrialGeographical3dView can be play in standalone, ie.  without the TrialControler (for exple in Editor when its scene is loaded alone or in solo gameplay) after StartUpdate has been invoked.
/// </summary>
public class TrialGeographical3dView : MonoBehaviour
{
    #region enum

    public enum CameraMode
    {
        /// <summary>
        /// as a child of the 3d view, camera's custom CameraSplinePath.cs script will make it follow the spline
        /// </summary>
        AUTO,
        /// <summary>
        /// custom MoveAndLookAtSpline.cs script, attached to the Camera, and updated from here to gain better performance in gameplay
        /// </summary>
        MOVE_AND_LOOK_SPLINES
    }

    #endregion

    /// <summary>
    /// The avatar is looked up by the name "Player Avatar" before this prefab is used, so an object
    /// already in the scene with that name takes its place.
    /// </summary>
    public GameObject PlayerAvatarPrefab;
    private Transform playerAvatar;
    public Transform PlayerAvatar { get { return playerAvatar; } }

    public GameObject PoIMarkerPrefab;

    public BezierSpline spline;
    public BezierSplineNormalizedPath splineNormalizer;
    private Camera geoCamera;
    public Camera GeoCamera
    {
        get { return geoCamera; }
    }

    public List<PoIMarker> LMarker = new List<PoIMarker>();

    public CameraMode cameraMode = CameraMode.AUTO;

    [Header("Editor standalone scene simulation")]

    public float animationDuration = 10f;
    public bool LoopAnimation = false;

    /// <summary>
    /// Set by StartUpdate or by Start when no BootManager exists; while it is false, Update moves
    /// nothing and completion has to come from AdaptToCompletion calls made elsewhere.
    /// </summary>
    private bool _updateOneself = false; // when not managed by trial controller, as in the editor

    private float timeStart;
    private bool isStandAlone;

    private TrailRenderer playerTrail;

    private MoveAndLookAtSpline moveAndLookCam;

    /// <summary>
    /// when LoopAnimation is set to false, if trial progression's is beyond the length of the road, the camera will stop moving and avatar has to move for himself
    /// </summary>
    private bool loopOnRoadLength = false;    

    /// <summary>
    /// Nothing in this class reads or writes this value apart from its initial zero.
    /// </summary>
    private float loopedCameraPosOnSpline = 0;

    /// <summary>
    /// Hands the per-frame movement to this view and turns the trail on with autodestruct, the same
    /// setup Start applies in standalone mode.
    /// </summary>
    public void StartUpdate()
    {
        _updateOneself = true;
        timeStart = Time.time;
        if (playerTrail != null)
        {
            playerTrail.autodestruct = true;
            SetTrailActive(true);
        }
    }

    public void SetTrailActive(bool active)
    {
        if (playerTrail != null)
        {
            if (playerTrail.gameObject.activeSelf != active)
                playerTrail.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Awake runs before any Start, so the PermaLerpTo and LookAt children already target the
    /// avatar when they start.
    /// </summary>
    public void Awake()
    {
        // reuse the avatar if already existing, otherwise create it
        GameObject previousInstance = GameObject.Find("Player Avatar");
        if (previousInstance == null)
        {
            previousInstance = GameObject.Instantiate(PlayerAvatarPrefab);
            previousInstance.transform.parent = this.transform;
            previousInstance.name = "Player Avatar";

        }
        playerAvatar = previousInstance.transform;

        PermaLerpTo plert = GetComponentInChildren<PermaLerpTo>();
        if (plert != null)
        {
            plert.target = playerAvatar;
        }


        LookAt lookAt = GetComponentInChildren<LookAt>();
        if (lookAt != null)
        {
            lookAt.target = playerAvatar;
        }

        // The trail starts off with autodestruct cleared so it survives while hidden; StartUpdate
        // or the standalone branch of Start turns it on again.
        playerTrail = playerAvatar.GetComponentInChildren<TrailRenderer>(); // ce trail renderer est sur le player board
        if (playerTrail != null)
        {
            playerTrail.autodestruct = false;
            SetTrailActive(false); // default behaviour for the common usage of this component in a level of trial
        }

        // Places the avatar at completion 0 so the camera pivot in Start can copy its position and
        // angles.
        playerAvatar.localPosition = spline.GetPoint(splineNormalizer.GetValueFromCompletion(0));

        GameObject geoCameraGO = GameObject.Find("Trial Geographical Camera - Vertical Pivot");

        if (geoCameraGO != null)
            geoCameraGO.transform.localPosition = Vector3.zero;

        if (cameraMode == CameraMode.AUTO)
        {
            // In AUTO mode the camera has to sit at this exact child path under the view; if the
            // path is renamed, Find returns null and GetComponent throws.
            geoCamera = transform.Find("Trial Geographical Camera - Vertical Pivot/Camera Angle/Trial Geographical Camera").GetComponent<Camera>();
        }
        else
        {
            // MOVE_AND_LOOK_SPLINES needs a MoveAndLookAtSpline on the main camera; without one,
            // moveAndLookCam is null and the next line throws.
            geoCamera = Camera.main;
            moveAndLookCam = geoCamera.GetComponent<MoveAndLookAtSpline>();
            moveAndLookCam.enabled = true;
            if (moveAndLookCam.DirectLookAt)
            {
                moveAndLookCam.LookAtTransform = playerAvatar;

            }
        }

        bool isStandalone = GameObject.Find("BootManager") == null;
        if (!isStandalone) loopOnRoadLength = false;
    }

    public void Start()
    {
        GameObject camGo = GameObject.Find("Trial Geographical Camera - Vertical Pivot");
        if (camGo != null)
        {
            camGo.transform.localPosition = playerAvatar.localPosition;
            camGo.transform.localEulerAngles = playerAvatar.localEulerAngles;
        }

        //	main camera look at 
        GameObject cameraMainGO = Camera.main.gameObject;

        cameraMainGO.transform.LookAt(playerAvatar.localPosition);



        // animationDuration is a divisor in Update, so zero is replaced by one second.
        if (animationDuration == 0)
        {
            Debug.LogWarning("animationDuration can't be set to zero");
            animationDuration = 1;
        }

        timeStart = Time.time;

        isStandAlone = GameObject.Find("BootManager") == null;
        // The animation loops only in a standalone scene, even if LoopAnimation was set in the
        // inspector.
        LoopAnimation = LoopAnimation && isStandAlone;

        if (isStandAlone)
        {
            _updateOneself = true;
            if (playerTrail != null)
            {
                playerTrail.autodestruct = true;
                SetTrailActive(true);
            }
        }

        // in case we are running in game, and not in standalone scene
        if (TrialController.Instance != null && PoIMarkerPrefab != null)
        {
            LMarker.Clear();
            int configurationCount = TrialController.Instance.GetCardBattleConfigurationsCount();
            // Reads index 0 and, below, Length - 1 of CardBattleConfigurations, so an empty array
            // throws here. A start marker is added, and kept out of LMarker, only when the first
            // battle does not begin at km 0.
            if (TrialController.Instance.CardBattleConfigurations[0].kmPosition > 0)
            {
                // create start PoI
                CreateMarker(0, 0, "Start", false, false);
            }
            // LMarker is filled in the same order as the configurations, so its index i lines up
            // with battle i; UpdatePoIMarkersActivation depends on this.
            for (int i = 0; i < TrialController.Instance.CardBattleConfigurations.Length; i++)
            {
                CardBattleConfiguration configuration = TrialController.Instance.CardBattleConfigurations[i];

                CreateMarker(configuration, true, true);
            }

            float lastPoIKmPos = TrialController.Instance.CardBattleConfigurations[TrialController.Instance.CardBattleConfigurations.Length - 1].kmPosition;
            // The float compare is exact, so an arrival marker is added whenever the last battle
            // is not at exactly TrialKmLength.
            if (lastPoIKmPos != TrialController.Instance.TrialKmLength)
            {
                string arrivalString = "Arrival";
                // The arrival marker uses the default addToList, so it goes into LMarker after the
                // battle markers.
                CreateMarker(TrialController.Instance.TrialKmLength, 0, arrivalString);
            }
        }
    }

    /// <summary>
    /// With addToList false, PoIMarker.Init gets true as its last argument, which is the case for
    /// the start marker.
    /// </summary>
    private void CreateMarker(float kmPos, float elevation, string name, bool addToList = true, bool isBattle = false, CardData.StatType statType = CardData.StatType.SPRINTER)
    {
        GameObject pm = GameObject.Instantiate(PoIMarkerPrefab);
        pm.transform.parent = transform;
        PoIMarker poiMarker = pm.GetComponent<PoIMarker>();
        poiMarker.Init(kmPos, elevation, name, isBattle, statType, this, !addToList);
        if (addToList)
            LMarker.Add(poiMarker);
    }

    private void CreateMarker(CardBattleConfiguration config, bool addToList = true, bool isBattle = false)
    {
        CreateMarker(config.kmPosition, config.elevation, config.name, addToList, isBattle, config.battleStat);
    }

    public void ShowAllActiveMarkerLabels()
    {
        for (int i = 0; i < LMarker.Count; i++)
        {
            LMarker[i].ShowLabelIfActive();
        }
    }

    public void HideAllMarkerLabels()
    {
        for (int i = 0; i < LMarker.Count; i++)
        {
            LMarker[i].HideLabel();
        }
    }

    /// <summary>
    /// Every marker whose index is below the current battle index is forced active, for example
    /// index 3 forces markers 0, 1 and 2.
    /// </summary>
    public void UpdatePoIMarkersActivation()
    {
        // (re)set all PoI markers as active subsequently to changes in the current CardBattleConfiguration
        for (int i = 0; i < LMarker.Count; i++)
        {
            if (TrialController.Instance.CurrentCardBattleConfigurationIndex > i)
            {
                PoIMarker marker = LMarker[i];
                marker.ForceActivated();
            }
        }
    }

    public void Update()
    {
        // Once animationDuration has passed since the start time, Update returns early and the view
        // stops moving, unless LoopAnimation is set.
        if (!LoopAnimation && Time.time - timeStart > animationDuration)
        {
            return;
        }

        if (_updateOneself)
        {
            // Completion comes from time elapsed since the start time, so it begins at 0.
            // With a 10 s duration, 23 s elapsed gives 0.3.
            AdaptToCompletion(((Time.time - timeStart) / animationDuration) % 1);
        }
    }

    public void AdaptToCompletion(float completion, bool updateMarkers = true)
    {
        if (playerAvatar != null && spline != null && splineNormalizer != null)
            playerAvatar.localPosition = spline.GetPoint(splineNormalizer.GetValueFromCompletion(completion));


        UpdateCameraMovement(completion);

        if (!updateMarkers || TrialController.Instance == null)
            return;

        for (int i = 0; i < LMarker.Count; i++)
        {
            PoIMarker marker = LMarker[i];

            // A marker fires OnPlayerActivate once, when completion first reaches its
            // CompletionToAppear, and stays activated after that.
            if (!marker.IsActivated && completion >= marker.CompletionToAppear)
                this.LMarker[i].OnPlayerActivate();
        }
    }

    private void UpdateCameraMovement(float completion)
    {
        if (cameraMode == CameraMode.MOVE_AND_LOOK_SPLINES)
        {
            // Only MOVE_AND_LOOK_SPLINES is driven from here; in AUTO mode the camera follows the
            // spline without this call.
            moveAndLookCam.Progress = completion; // handles camera position and look at
        }
    }

    /// <summary>
    /// return the 3d point on the road [parabola] based on a completion % between 0 and 1
    /// </summary>
    /// <param name="completion"></param>
    /// <returns></returns>
    public Vector3 GetPointFromCompletion(float completion)
    {
        return spline.GetPoint(splineNormalizer.GetValueFromCompletion(completion));        
    }

    public void EnableLookAt(bool enable)
    {
        LookAt lookAt = GetComponentInChildren<LookAt>();
        if (lookAt != null)
        {
            lookAt.enabled = enable;
        }
    }
}
