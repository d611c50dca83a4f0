/*
 * Drives a transform's local position, Euler angles and scale from up to nine optional
 * AnimationCurves sampled on a shared time cursor. Awake fixes the total duration from the enabled
 * curves, and Start can launch the coroutine. Each frame the cursor advances by scaled deltaTime
 * and every enabled component is overwritten by its curve. When a non-looping run passes the
 * duration, the coroutine destroys either the GameObject or only this component.
 */
using UnityEngine;
using System.Collections;

public class SimpleAnimationWithCurves : MonoBehaviour_CustomBase {
	public bool loop = true;
	public bool destroyGameObjectAfterAnimation = false;
	public bool playAnimationAtStart = true;
	public Transform transformToAnimate;
	public CustomVector3Animation localPositionAnimation;
	public CustomVector3Animation localEulerAnglesAnimation;
	public CustomVector3Animation localScaleAnimation;
	/// <summary>
	/// Scales cursor speed: 2 plays a 3-second curve set in 1.5 seconds.
	/// </summary>
	public float animationSpeedMultiplier = 1.0f;

	float animationAbscisse = 0.0f;
	float animationDuration = 0.0f;

	public void Awake() {
		Init();
	}

	// Use this for initialization
	public void Start () {
		if(playAnimationAtStart)
		{
			PlayAnimationCurves();
		}
	}
	
	/// <summary>
	/// Public so the cached duration can be recomputed after curves change at runtime; Awake is its
	/// only caller here.
	/// </summary>
	public void Init() {
		// The longest enabled curve sets the duration; the leading 0 keeps Max defined when no
		// curve is used. Durations are the last key's time, since the cursor starts at 0.
		animationDuration = Mathf.Max(new float[] {
				0,
				GetCustomAnimationCurveDuration(localPositionAnimation.curveX),
				GetCustomAnimationCurveDuration(localPositionAnimation.curveY),
				GetCustomAnimationCurveDuration(localPositionAnimation.curveZ),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveX),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveY),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveZ),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveX),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveY),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveZ)
			});
	}
	
	public void PlayAnimationCurves() {
		// Started by name so StopAnimationCurves can stop it by the same string.
		StartCoroutine("PlayAnimationCurves_Coroutine");
	}

	public void StopAnimationCurves() {
		StopCoroutine("PlayAnimationCurves_Coroutine");
	}

	public void OnDestroy()
	{
		StopAnimationCurves();
	}

	public static float GetCustomAnimationCurveDuration(CustomAnimationCurve customAnimationCurve) {
		if(
			customAnimationCurve.useCurve
			&& customAnimationCurve.animationCurve.keys.Length >= 2
		) {
			AnimationCurve animationCurve = customAnimationCurve.animationCurve;
			return
				animationCurve.keys[animationCurve.keys.Length-1].time;
		} else {
			return 0.0f;
		}
	}

	protected IEnumerator PlayAnimationCurves_Coroutine() {
		animationAbscisse = 0.0f;

		// Update position for the first frame
		if(transformToAnimate != null)
		{
			transformToAnimate.localPosition = localPositionAnimation.Evaluate(transformToAnimate.localPosition, animationAbscisse);
			transformToAnimate.localEulerAngles = localEulerAnglesAnimation.Evaluate(transformToAnimate.localEulerAngles, animationAbscisse);
			transformToAnimate.localScale = localScaleAnimation.Evaluate(transformToAnimate.localScale, animationAbscisse);
		}

		// Bypass first frame because we dont want to continue playing the animation if a lag spike occured while initialyzing the object
		yield return null; // Wait for next frame

		// With loop set the condition stays true, so the coroutine never reaches the destruction
		// below.
		while(animationAbscisse < animationDuration || loop){
			animationAbscisse += Time.deltaTime * animationSpeedMultiplier; // Get new abcisse

			// Loop management of the animation
			if(loop) {
				// Wraps the cursor into the duration: duration 2 and cursor 2.1 give 0.1.
				animationAbscisse = Mathf.Repeat(animationAbscisse, animationDuration);
			}

			if(transformToAnimate != null)
			{
				// Update animation
				transformToAnimate.localPosition = localPositionAnimation.Evaluate(transformToAnimate.localPosition, animationAbscisse);
				transformToAnimate.localEulerAngles = localEulerAnglesAnimation.Evaluate(transformToAnimate.localEulerAngles, animationAbscisse);
				transformToAnimate.localScale = localScaleAnimation.Evaluate(transformToAnimate.localScale, animationAbscisse);
			}

			yield return null; // Wait for next frame
		}

		if(destroyGameObjectAfterAnimation)
		{
			Destroy(gameObject);
		}
		else
		{
			// Removing only the component keeps the object alive, but the animation cannot be
			// replayed from it.
			Destroy(this);
		}
	}

	///// TYPES /////



	[System.Serializable]
	public class CustomVector3Animation {
		public CustomAnimationCurve curveX;
		public CustomAnimationCurve curveY;
		public CustomAnimationCurve curveZ;

		public Vector3 Evaluate(Vector3 originalVector, float timeCursor)
		{
			// Only enabled components are replaced; the others keep the transform's current value,
			// and the vector is a copy, so nothing is written until the caller assigns the result.
			if(curveX.useCurve)
			{
				originalVector.x = curveX.animationCurve.Evaluate(timeCursor);
			}

			if(curveY.useCurve)
			{
				originalVector.y = curveY.animationCurve.Evaluate(timeCursor);
			}

			if(curveZ.useCurve)
			{
				originalVector.z = curveZ.animationCurve.Evaluate(timeCursor);
			}
			
			return originalVector;
		}
	}

	[System.Serializable]
	public class CustomAnimationCurve {
		public bool useCurve;
		public AnimationCurve animationCurve;
	}
}
