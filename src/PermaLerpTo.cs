/*
 * Keeps a transform easing every frame toward a stored local pose, optionally expressed relative
 * to another transform. Update moves each enabled channel (position, rotation, scale) a share of
 * the way to its goal per frame, while SetAnimatedTransformToFinalState computes the same goals
 * and snaps to them. Awake can record the current pose as the goal through SetCurrentToTo, so the
 * object starts at rest until a goal field changes.
 */
using UnityEngine;

public class PermaLerpTo : MonoBehaviour_CustomBase {
	[Header("Local Rotation")]
	public bool lerpLocalRotation = false;
	
	[Header("Local Scale")]
	public bool lerpLocalScale = false;
	
	public bool setCurrentToToOnAwake = true;
	public Transform target = null;

	[Header("Local Position")]
	public bool lerpLocalPosition = true;
	public float lerpLocalPositionTo_Coef = 5.0f;
	public Vector3 lerpLocalPositionTo = Vector3.zero;
	public float lerpLocalRotationTo_Coef = 1.0f;
	public Vector3 lerpLocalEulerAnglesTo = Vector3.zero;
	/// <summary>
	/// Last Euler goal and its quaternion, refreshed only when lerpLocalEulerAnglesTo changes; zero
	/// and identity already agree, so a zero goal needs no conversion.
	/// </summary>
	protected Vector3 cached_lerpLocalEulerAnglesTo = Vector3.zero;
	protected Quaternion cached_lerpLocalRotationTo = Quaternion.identity;
	public float lerpLocalScaleTo_Coef = 5.0f;
	public Vector3 lerpLocalScaleTo = Vector3.one;

	public void Awake() {
		if(setCurrentToToOnAwake) {
			SetCurrentToTo();
		}
	}
	
	public void Update() {
		if(lerpLocalPosition) {
			// With a target the goal is an offset from its local position: target at (1,0,0) plus
			// offset (0,2,0) gives (1,2,0).
			Vector3 finalLocalPosition = target != null ? target.localPosition + lerpLocalPositionTo : lerpLocalPositionTo;
			if(_transform.localPosition != finalLocalPosition) {
				// Closes a fixed share of the remaining gap each frame: coefficient 5 at 0.02 s
				// gives t 0.1, so motion slows near the goal; at 1 or more it snaps.
				_transform.localPosition = Vector3.Lerp(_transform.localPosition, finalLocalPosition, Time.deltaTime*lerpLocalPositionTo_Coef);
			}
		}
		
		if(lerpLocalRotation) {
			if(lerpLocalEulerAnglesTo != cached_lerpLocalEulerAnglesTo) {
				cached_lerpLocalEulerAnglesTo = lerpLocalEulerAnglesTo;
				cached_lerpLocalRotationTo = Quaternion.Euler(cached_lerpLocalEulerAnglesTo);
			}

			// Target rotation comes first, so the stored rotation acts as an offset in the
			// target's frame.
			Quaternion finalLocalRotation = target != null ? target.localRotation * cached_lerpLocalRotationTo : cached_lerpLocalRotationTo;
			if(_transform.localRotation != finalLocalRotation) {
				_transform.localRotation = Quaternion.Slerp(_transform.localRotation, finalLocalRotation, Time.deltaTime * lerpLocalRotationTo_Coef);
			}
		}
		
		if(lerpLocalScale) {
			Vector3 finalLocalScale = target != null ? Vector3.Scale(lerpLocalScaleTo, target.localScale) : lerpLocalScaleTo;
			if(_transform.localScale != finalLocalScale) {
				_transform.localScale = Vector3.Lerp(_transform.localScale, finalLocalScale, Time.deltaTime*lerpLocalScaleTo_Coef);
			}
		}
	}

	[ContextMenu("Set current to To")]
	protected void SetCurrentToTo() {
		lerpLocalPositionTo = target != null ? _transform.localPosition - target.localPosition : _transform.localPosition;
		// Inverse(target) times current is the rotation that, multiplied back onto the target's as
		// in Update, gives the current rotation.
		lerpLocalEulerAnglesTo = target != null ? (Quaternion.Inverse(target.localRotation) * _transform.localRotation).eulerAngles : _transform.localEulerAngles;
		// Stored as a per-axis ratio, which Update multiplies back with Vector3.Scale; each
		// target.localScale component must be nonzero.
		lerpLocalScaleTo = target != null ? new Vector3(_transform.localScale.x / target.localScale.x, _transform.localScale.y / target.localScale.y, _transform.localScale.z / target.localScale.z) : _transform.localScale;
	}
	
	public void SetAnimatedTransformToFinalState() {
		if(lerpLocalPosition) {
			Vector3 finalLocalPosition = target != null ? target.localPosition + lerpLocalPositionTo : lerpLocalPositionTo;
			if(_transform.localPosition != finalLocalPosition) {
				_transform.localPosition = finalLocalPosition;
			}
		}
		
		if(lerpLocalRotation) {
			if(lerpLocalEulerAnglesTo != cached_lerpLocalEulerAnglesTo) {
				cached_lerpLocalEulerAnglesTo = lerpLocalEulerAnglesTo;
				cached_lerpLocalRotationTo = Quaternion.Euler(cached_lerpLocalEulerAnglesTo);
			}
			
			Quaternion finalLocalRotation = target != null ? target.localRotation * cached_lerpLocalRotationTo : cached_lerpLocalRotationTo;
			if(_transform.localRotation != finalLocalRotation) {
				_transform.localRotation = finalLocalRotation;
			}
		}
		
		if(lerpLocalScale) {
			Vector3 finalLocalScale = target != null ? Vector3.Scale(lerpLocalScaleTo, target.localScale) : lerpLocalScaleTo;
			if(_transform.localScale != finalLocalScale) {
				_transform.localScale = finalLocalScale;
			}
		}
	}

	public void DisableAllLerps() {
		lerpLocalPosition = false;
		lerpLocalRotation = false;
		lerpLocalScale = false;
	}
}
