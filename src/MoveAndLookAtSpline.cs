/*
 * Drives a camera-like object along a movement spline while it faces points on a second, look-at
 * spline. Both splines are read through their BezierSplineNormalizedPath tables, so Progress maps
 * to even distance. On the first Update the object places itself under a road or map controller if
 * needed, then Init finds the spline pair among its parent's children and poses the object at
 * progress 0. Afterwards, each Update reads Progress, moves the object there and turns it by one
 * of three facing modes. IgnoreNextSlerp lets a caller snap the rotation for one frame.
 */
using UnityEngine;

public class MoveAndLookAtSpline : MonoBehaviour
{
    public int SplinesSetId = 1;

    private bool isInitialized = false;

    private GameObject splinesSet;
    
    private BezierSpline MovementSpline;
    
    private BezierSplineNormalizedPath MovementSplineNormalizer;
    
    private BezierSpline LookAtSpline;
    
    private BezierSplineNormalizedPath LookAtSplineNormalizer;
    
    public bool KeepVectorUp = false;
    
    public float lerpCoef = 1f;

    public bool SmoothLookAt = false;
    
    public bool DirectLookAt = true;
    
    private Vector3 smoothTargetPos = Vector3.zero;
    
    /// <summary>
    /// When set, this transform's local position replaces the look-at spline as the target.
    /// </summary>
    private Transform lookAtTransform;
    
    private float progress = 0;
    
    private bool ignoreNextSlerp = false;
    
    /// <summary>
    /// Remaps progress for the look-at spline only; the position always uses the raw progress.
    /// </summary>
    public AnimationCurve SplineMovementCurve = AnimationCurve.Linear(0, 0, 1, 1);
	
	public Transform LookAtTransform
	{
		set
		{
			this.lookAtTransform = value;
		}
	}
	
	/// <summary>
	/// Fed to GetValueFromCompletion, which clamps it to 0..1.
	/// </summary>
	public float Progress
	{
		get
		{
			return this.progress;
		}
		set
		{
			this.progress = value;
		}
	}

	public bool IgnoreNextSlerp
	{
		set
		{
			this.ignoreNextSlerp = value;
		}
	}

    public void ForceInitialCameraPosAndLookAt()
    {
        // Expects the object to already have a parent. If that parent has no road controller, the
        // object moves under the road controller when one exists, otherwise under the map view.
        if(this.transform.parent.GetComponent<TrialBattleRoadController>() == null)
        {
            Transform parent = null;

            if(GameObject.FindObjectOfType<TrialBattleRoadController>() == null)
                parent = GameObject.FindObjectOfType<TrialGeographical3dView>().transform;
            else
                parent = GameObject.FindObjectOfType<TrialBattleRoadController>().transform;

            if(parent != null)
                this.transform.SetParent(parent, false);
        }

        this.Init(this.SplinesSetId);
        this.UpdateCameraPosAndLookAt(0, true);
    }
    
            
            
    
    
    private void UpdateCameraPosAndLookAt(float _progress, bool _disableSlerp = false)
    {
        this.transform.localPosition = this.MovementSpline.GetPoint(this.MovementSplineNormalizer.GetValueFromCompletion(_progress));
                              
        float animCurve = _progress;
        if(this.SplineMovementCurve != null)
            animCurve = this.SplineMovementCurve.Evaluate(_progress);
             
        Vector3 lookAt = (this.lookAtTransform != null) ? this.lookAtTransform.localPosition : this.LookAtSpline.GetPoint(this.LookAtSplineNormalizer.GetValueFromCompletion(animCurve));
        
        // DirectLookAt wins over SmoothLookAt; with both off, the rotation itself is eased toward
        // the target direction.
        if(this.DirectLookAt)
        {
            this.transform.LookAt(lookAt);
        }
        else if(this.SmoothLookAt)
        {
            // Eases the aimed point rather than the rotation, so a jumping target slides over
            // several frames; the aimed point starts at the zero vector.
            this.smoothTargetPos = Vector3.Lerp(this.smoothTargetPos, lookAt, Time.deltaTime * lerpCoef);
            this.transform.LookAt(this.smoothTargetPos);
        }
        else
        {
            Vector3 normalLook = lookAt - this.transform.position;
            if (this.KeepVectorUp)
                normalLook = Vector3.ProjectOnPlane(normalLook, Vector3.up);
            
            if(_disableSlerp)
            {
                this.transform.localRotation = Quaternion.LookRotation(normalLook);
            }
            else
            {
                this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, Quaternion.LookRotation(normalLook), Time.deltaTime * lerpCoef);
            }
        }
    }
    
    
    
    public void Init(int splinesSetId)
    {
        this.SplinesSetId = splinesSetId;

        // The id is padded to two digits, e.g. 3 gives Splines_03.
        string splinesSetName = string.Format("Splines_{0:00}", this.SplinesSetId);

        Transform splinesSetTransform = this.transform.parent.Find(splinesSetName);
        if(splinesSetTransform != null)
        {
            this.splinesSet = splinesSetTransform.gameObject;

            Transform lookAtSplineTransform = this.splinesSet.transform.Find("Camera Spline LookAt");
            if(lookAtSplineTransform != null)
            {
                this.LookAtSpline = lookAtSplineTransform.GetComponent<BezierSpline>();
                this.LookAtSplineNormalizer = lookAtSplineTransform.GetComponent<BezierSplineNormalizedPath>();
            }
            else
            {
                Debug.LogWarning("Could not find gameObject named \"Camera Spline LookAt\"");
            }

            Transform movementSplineTransform = this.splinesSet.transform.Find("Camera Spline Movement");
            if(movementSplineTransform != null)
            {
                this.MovementSpline = movementSplineTransform.GetComponent<BezierSpline>();
                this.MovementSplineNormalizer = movementSplineTransform.GetComponent<BezierSplineNormalizedPath>();
            }
            else
            {
                Debug.LogWarning("Could not find gameObject named \"Camera Spline Movement\"");
            }
        }
        else
        {
            // Falls back to spline objects placed directly under the parent.
            Debug.LogWarning("Could not find splines set gameObject \"" + splinesSetName + "\", switching to old system");

            Transform lookAtSplineTransform = this.transform.parent.Find("Camera Spline LookAt");
            if(lookAtSplineTransform != null)
            {
                this.LookAtSpline = lookAtSplineTransform.GetComponent<BezierSpline>();
                this.LookAtSplineNormalizer = lookAtSplineTransform.GetComponent<BezierSplineNormalizedPath>();
            }
            else
            {
                Debug.LogWarning("Could not find gameObject named \"Camera Spline LookAt\"");
            }

            Transform movementSplineTransform = this.transform.parent.Find("Camera Spline Movement");
            if(movementSplineTransform != null)
            {
                this.MovementSpline = movementSplineTransform.GetComponent<BezierSpline>();
                this.MovementSplineNormalizer = movementSplineTransform.GetComponent<BezierSplineNormalizedPath>();
            }
            else
            {
                Debug.LogWarning("Could not find gameObject named \"Camera Spline Movement\"");
            }
        }

        // Marked as initialized even when the splines were not found, so Update never retries the
        // lookup.
        this.isInitialized = true;
        this.UpdateCameraPosAndLookAt(0, true);
    }

    public void Start()
    {
        // Empty on purpose, note that this forces the checkbox for enabling to show up in the editor.
    }
    
    public void Update()
    {
        if (!this.isInitialized)
        {
            this.ForceInitialCameraPosAndLookAt();
            return;
        }
                
        this.UpdateCameraPosAndLookAt(this.progress, this.ignoreNextSlerp);
        // One-shot flag: the snap applies to this frame only.
        if(this.ignoreNextSlerp)
            this.ignoreNextSlerp = false;
    }
}
