/*
 * Tweens a UI element between two reference RectTransforms with LeanTween, covering anchored
 * position, z rotation, scale and Graphic alpha. SetAtStart and SetAtEnd snap the element onto the
 * start or end reference. Animate and AnimateReversed can first snap to one end, then launch
 * tweens toward the other with shared duration, delay, easing and loop settings. Each entry point
 * first cancels every LeanTween tween on this GameObject, so calls replace rather than stack. With
 * changeParenting the element is reparented under the reference and driven to zero offset,
 * identity rotation and unit scale instead of copying the reference's values.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenForUi : MonoBehaviour {

	RectTransform _selfRectTransform = null;
	public RectTransform selfRectTransform {
		get {
			// The as cast yields null when the transform is not a RectTransform, which the public
			// methods check before changing the element.
			if(_selfRectTransform == null) {_selfRectTransform = transform as RectTransform;}
			return _selfRectTransform;
		}
	}

	Graphic _selfGraphic = null;
	public Graphic selfGraphic {
		get {
			// Looked up again on each access while no Graphic is found, since the cache only holds
			// a non-null result.
			if(_selfGraphic == null){_selfGraphic = gameObject.GetComponent<Graphic>();}
			return _selfGraphic;
		}
	}

	public bool animateAtStart = false;
	public bool activateOnAnimate = true;
	/// <summary>
	/// When set, AnimateReversed hooks deactivation of the GameObject onto one of its tweens'
	/// completion.
	/// </summary>
	public bool desactivateOnAnimateReversedEnd = false;

	/// <summary>
	/// Snap to the start pose before Animate and, for the alpha tween, after AnimateReversed
	/// completes; useSetAtEnd mirrors this.
	/// </summary>
	public bool useSetAtStart = true;
	public bool useSetAtEnd = true;
	public float animationDuration = 1.0f;
	public float delay = 0.0f;
	public RectTransform startTransform = null;
	public RectTransform endTransform = null;

	public LeanTweenType easeType = LeanTweenType.easeInOutSine;
	public LeanTweenType loopType = LeanTweenType.once;
	
	public bool useMoveTween = true;
	public bool useRotateTween = false;
	public bool ReverseRotation = false;
	public bool useScaleTween = false;
	public bool useAlphaTween = false;
	public float startAlpha = 1.0f;
	public float endAlpha = 0.0f;

	/// <summary>
	/// Copies the destination reference's anchorMin and anchorMax before tweening, so the element
	/// uses the same anchors as the reference it moves to.
	/// </summary>
	public bool changeAnchorBoundsToFinalTransform = false;

	public bool changeParenting = false;
	public bool useZTween = false;

	public bool Repeat = false;
	/// <summary>
	/// Only used when Repeat is true; otherwise each tween gets a repeat count of 1.
	/// </summary>
	public int RepeatTimes = -1;
	
	// Use this for initialization
	protected void Start () {
		if(animateAtStart) {
			Animate();
		}
	}
	
	[ContextMenu("Set at Start")]
	public void SetAtStart()
	{
		// Cancelling first keeps a running tween from overwriting the snapped values on its next
		// update.
		LeanTween.cancel(gameObject);

		if(selfRectTransform != null)
		{
			if(useMoveTween || useRotateTween || useScaleTween) {
				if(startTransform != null)
				{
					if(changeParenting) {
						// worldPositionStays true keeps the element in place in world space; the
						// zero, identity and unit values below then put it exactly on the
						// reference.
						selfRectTransform.SetParent(startTransform, true);
					}
					
					if(useMoveTween) {
						Vector3 localPosition = Vector3.zero;
						
						if(changeParenting) {
							localPosition = Vector3.zero;
						} else {
							// anchoredPosition is relative to the element's own parent and
							// anchors, so the copy lines up only when those match the reference's.
							localPosition = startTransform.anchoredPosition;
						}
						
						selfRectTransform.anchoredPosition = localPosition;
						
						if(useZTween) {
							// Only world z is taken from the reference; x and y stay from the
							// anchored position just set.
							Vector3 newPosition = selfRectTransform.position;
							newPosition.z = startTransform.position.z;
							selfRectTransform.position = newPosition;
						}
					}
					
					if(useRotateTween) {
						if(changeParenting) {
							selfRectTransform.localRotation = Quaternion.identity;
						} else {
							selfRectTransform.localRotation = startTransform.localRotation;
						}
					}
					
					if(useScaleTween) {
						Vector3 localScale = Vector3.one;
						if(changeParenting) {
							localScale = Vector3.one;
						} else {
							localScale = startTransform.localScale;
						}
						selfRectTransform.localScale = localScale;
					}
				}
				else {
					Debug.LogWarning("startTransform is null");
				}
			}
			
			if(useAlphaTween) {
				if(selfGraphic != null){
					// Only alpha changes; the Graphic's rgb are kept.
					selfGraphic.color = new Color(selfGraphic.color.r,selfGraphic.color.g,selfGraphic.color.b,startAlpha);
				} else {
					Debug.LogError("no graphic found !");
				}
			}
		}
	}


	[ContextMenu("Set at End")]
	public void SetAtEnd()
	{
		LeanTween.cancel(gameObject);

		if(selfRectTransform != null)
		{
			// Unlike SetAtStart, a missing transform channel flag also falls into the else branch
			// and logs the endTransform warning.
			if(endTransform != null && (useMoveTween || useRotateTween || useScaleTween))
			{
				if(changeParenting) {
					selfRectTransform.SetParent(endTransform, true);
				}
				
				if(useMoveTween) {
					Vector3 localPosition = Vector3.zero;
					
					if(changeParenting) {
						localPosition = Vector3.zero;
					} else {
						localPosition = endTransform.anchoredPosition;
					}
					
					selfRectTransform.anchoredPosition = localPosition;
					
					if(useZTween) {
						Vector3 newPosition = selfRectTransform.position;
						newPosition.z = endTransform.position.z;
						selfRectTransform.position = newPosition;
					}
				}
				
				if(useRotateTween) {
					if(changeParenting) {
						selfRectTransform.localRotation = Quaternion.identity;
					} else {
						selfRectTransform.localRotation = endTransform.localRotation;
					}
				}
				
				if(useScaleTween) {
					Vector3 localScale = Vector3.one;
					if(changeParenting) {
						localScale = Vector3.one;
					} else {
						localScale = endTransform.localScale;
					}
					selfRectTransform.localScale = localScale;
				}
			}
			else {
				Debug.LogWarning("endTransform is null");
			}
			
			if(useAlphaTween) {
				if(selfGraphic != null){
					selfGraphic.color = new Color(selfGraphic.color.r,selfGraphic.color.g,selfGraphic.color.b,endAlpha);
				} else {
					Debug.LogError("no graphic found !");
				}
			}
		}
	}
	
	public void Animate() {
		
		if(LeanTween.isTweening(gameObject)) {
			LeanTween.cancel(gameObject);
		}
		
		if(selfRectTransform != null)
		{
			// Snapping before activation means the element appears already at the start pose.
			if(useSetAtStart) {
				SetAtStart();
			}
			
			if(activateOnAnimate) {
				selfRectTransform.gameObject.SetActive(true);
			}
			
			if(endTransform != null)
			{
				if(changeAnchorBoundsToFinalTransform) {
					selfRectTransform.anchorMin = endTransform.anchorMin;
					selfRectTransform.anchorMax = endTransform.anchorMax;
				}
				
				if(changeParenting) {
					selfRectTransform.SetParent(endTransform, true);
				}
				
				if(useMoveTween) {
					Vector3 finalPosition = Vector3.zero;
					
					if(changeParenting) {
						finalPosition = Vector3.zero;
					} else {
						finalPosition = endTransform.anchoredPosition;
						// Only applied without reparenting: z becomes endTransform's world z, e.g.
						// anchored (10,20) with world z 5 gives (10,20,5).
						if(useZTween) {
							Vector3 newFinalPosition = finalPosition;
							newFinalPosition.z = endTransform.position.z;
							finalPosition = newFinalPosition;
						}
					}
					
					// Every tween shares duration, delay, ease, loop type and repeat count, so
					// when all channels run they finish together.
					LeanTween.move(selfRectTransform, finalPosition, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
				}
				
				if(useRotateTween) {
					Debug.Log("Animate rotate");
					float lastEulerAngleZ = 0.0f;
					
					if(changeParenting) {
						lastEulerAngleZ = 0.0f;
					} else {
						lastEulerAngleZ = endTransform.localEulerAngles.z;
					}
					// Negates the target z angle only: an end of 90 becomes -90.
					if(ReverseRotation) {
						lastEulerAngleZ =  -lastEulerAngleZ;
					}
					
					LeanTween.rotate(selfRectTransform, lastEulerAngleZ, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
				}
				
				if(useScaleTween) {
					Vector3 localScale = Vector3.one;
					if(changeParenting) {
						localScale = Vector3.one;
					} else {
						localScale = endTransform.localScale;
					}
					
					
					LeanTween.scale(selfRectTransform, localScale, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
				}
			}
			
			if(useAlphaTween) {
				LTDescr leanTween = LeanTween.alpha(selfRectTransform, endAlpha, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
				
				if(useSetAtEnd) {
					// SetAtEnd is wired only to the alpha tween, so with useAlphaTween off the
					// final snap never happens; when it fires it also cancels any other tweens
					// still on the GameObject.
					leanTween.setOnComplete(SetAtEnd);
				}
			}
		}
		else
		{
			Debug.LogError("WTF???");
		}		
	}

	public void StopAnimate() {
		LeanTween.cancel(gameObject);
	}
	
	public void AnimateReversed() {
		if(LeanTween.isTweening(gameObject)) {
			LeanTween.cancel(gameObject);
		}
		
		if(selfRectTransform != null)
		{
			if(useSetAtEnd) {
				SetAtEnd();
			}
			
			if(activateOnAnimate) {
				selfRectTransform.gameObject.SetActive(true);
			}
			
			// Ensures DesactivateGameObject is attached to only the first tween created, in order
			// move, rotate, scale, alpha.
			bool setDesactivationUsed = false;
			
			if(startTransform != null)
			{
				if(changeAnchorBoundsToFinalTransform) {
					selfRectTransform.anchorMin = startTransform.anchorMin;
					selfRectTransform.anchorMax = startTransform.anchorMax;
				}
				
				if(changeParenting) {
					selfRectTransform.SetParent(startTransform, true);
				}
				
				if(useMoveTween) {
					Vector3 finalPosition = Vector3.zero;
					
					if(changeParenting) {
						finalPosition = Vector3.zero;
					} else {
						finalPosition = startTransform.anchoredPosition;
						if(useZTween) {
							Vector3 newFinalPosition = finalPosition;
							newFinalPosition.z = startTransform.position.z;
							finalPosition = newFinalPosition;
						}
					}
					LTDescr leanTween = LeanTween.move(selfRectTransform, finalPosition, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
					
					if(desactivateOnAnimateReversedEnd && !setDesactivationUsed) {
						setDesactivationUsed = true;
						leanTween.setOnComplete(DesactivateGameObject);
					}
				}
				
				if(useRotateTween) {
					float finalEulerAngleZ = 0.0f;
					
					if(changeParenting) {
						finalEulerAngleZ = 0.0f;
					} else {
						// The reverse rotation goes to startTransform's z angle without the
						// ReverseRotation negation used in Animate.
						finalEulerAngleZ = startTransform.localEulerAngles.z;
					}
					
					LTDescr leanTween = LeanTween.rotate(selfRectTransform, finalEulerAngleZ, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
					
					if(desactivateOnAnimateReversedEnd && !setDesactivationUsed) {
						setDesactivationUsed = true;
						leanTween.setOnComplete(DesactivateGameObject);
					}
				}
				
				if(useScaleTween) {
					Vector3 localScale = Vector3.one;
					if(changeParenting) {
						localScale = Vector3.one;
					} else {
						localScale = startTransform.localScale;
					}
					
					LTDescr leanTween = LeanTween.scale(selfRectTransform, localScale, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
					
					if(desactivateOnAnimateReversedEnd && !setDesactivationUsed) {
						setDesactivationUsed = true;
						leanTween.setOnComplete(DesactivateGameObject);
					}
				}
			}
			
			if(useAlphaTween) {
				LTDescr leanTween = LeanTween.alpha(selfRectTransform, startAlpha, animationDuration).setDelay(delay).setEase(easeType).setLoopType(loopType).setRepeat(Repeat ? RepeatTimes : 1);
				
				// Restores the start snap after the fade back, mirroring SetAtEnd at the end of
				// Animate.
				if(useSetAtStart) {
					leanTween.setOnComplete(SetAtStart);
				}
				
				if(desactivateOnAnimateReversedEnd && !setDesactivationUsed) {
					setDesactivationUsed = true;
					leanTween.setOnComplete(DesactivateGameObject);
				}
			}
		}
		else
		{
			Debug.LogError("WTF???2");
		}
	}
	
	private void SetGraphicsAlpha (float alpha) {
		if(selfGraphic != null){
			selfGraphic.color = new Color(selfGraphic.color.r,selfGraphic.color.g,selfGraphic.color.b,alpha);
		} else {
			Debug.LogError("no graphic found !");
		}
	}
	
	protected void DesactivateGameObject() {
		// Callback for reversed tweens; it only hides the element and leaves its pose as the
		// tweens left it.
		if(selfRectTransform != null) {
			selfRectTransform.gameObject.SetActive(false);
		}
	}
}
