/*
 * Base class for anything placed on the road. Init stores the controller and the road-space
 * coordinates, and finds the animation and raycast helpers among the children. UpdateOnRoad does
 * nothing here; subclasses override it to advance each update, and those overrides rely on Init
 * having run first.
 */
using UnityEngine;

[SelectionBase]
public class TrialBattleRoadEntity : MonoBehaviour_CustomBase {

	public RiderAnimationManager AnimationMgr;

	private Transform _backWheelLocator;
	private bool _allowPlacementWithRaycast = false;

	public RiderRaycastHelper RaycastHelper { get ; private set; } // allows placing feet correctly
	protected TrialBattleRoadController ctrl;
	
	private Vector2 _coords = Vector2.zero;

	public bool allowPlacementWithRaycast {
		get {
			return _allowPlacementWithRaycast;
		}
		
		// Before Init finds RaycastHelper, the flag is stored but the shadow plane does not move.
		// After that, turning placement off lifts the plane 0.03 above its parent.
		set {
			_allowPlacementWithRaycast = value;
			
			if( RaycastHelper != null && RaycastHelper.shadowPlaneTransform != null)
			{
				if( value ==  true)
				{
					RaycastHelper.shadowPlaneTransform.localPosition = Vector3.zero;
				}
				else
				{
					RaycastHelper.shadowPlaneTransform.localPosition = new Vector3(0, 0.03f, 0);
					
				}
			}
		}
	} 

	public Vector2 coords {
		get {
			return _coords;
		}
        set {
			_coords = value;
		}
	}
	
	public virtual void Init(TrialBattleRoadController controller, Vector2 initialCoords)
	{
		ctrl = controller;
		coords = initialCoords;
		
		if( AnimationMgr == null )
			AnimationMgr = GetComponentInChildren<RiderAnimationManager>();
		
		// Raycaster
		RaycastHelper = GetComponentInChildren<RiderRaycastHelper>();
	}
	
	public virtual void UpdateOnRoad(float deltaTime, float timeScale = 1f)
	{

	}
}
