/*
 * Animates a pooled object's local position, rotation, scale and UI alpha along editable curves,
 * then gives the object back when the curves end. Init stops any run and computes the duration. It
 * starts the animation itself only when no referenced name is given; otherwise Activate starts it.
 * Update advances a time cursor scaled by animationSpeedMultiplier. Once the cursor reaches the
 * duration, HasFinishedRunning sets the final pose and hands the object to GameObjectPoolManager,
 * or, when no manager exists, deactivates and destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutodestructibleAnimatedObject : PoolableObject 
{
	[System.Serializable]
	public class CustomAnimationCurve
	{
		public bool useCurve = false;
		public AnimationCurve animationCurve;
	}

	[System.Serializable]
	public class CustomVector3Animation
	{
		public CustomAnimationCurve curveX;
		public CustomAnimationCurve curveY;
		public CustomAnimationCurve curveZ;

		/// <summary>
		/// An axis without an enabled curve keeps the value passed in, so that axis stays wherever
		/// the transform already is.
		/// </summary>
		public Vector3 Evaluate (Vector3 originalVector, float timeCursor)
		{
			if (curveX.useCurve)
			{
				originalVector.x = curveX.animationCurve.Evaluate(timeCursor);
			}

			if (curveY.useCurve)
			{
				originalVector.y = curveY.animationCurve.Evaluate(timeCursor);
			}

			if (curveZ.useCurve)
			{
				originalVector.z = curveZ.animationCurve.Evaluate(timeCursor);
			}

			return originalVector;
		}
	}

	public Transform transformToAnimate;
	public CustomVector3Animation localPositionAnimation;
	public CustomVector3Animation localEulerAnglesAnimation;
	public CustomVector3Animation localScaleAnimation;
	public CustomAnimationCurve colorAlphaAnimation;
	public List<CanvasRenderer> canvasRenderers;

	/// <summary>
	/// Time cursor into the curves, reset to 0 by StartRunning.
	/// </summary>
	private float animationAbscisse = 0f;
	private float animationDuration;
	public float animationSpeedMultiplier = 1f;
	protected bool running = false;

	public override void Init (string __gameObjectReferencedName)
	{
		base.Init(__gameObjectReferencedName);

		// stop it
		running = false;

		// Duration is the latest last key among enabled curves with at least two keys. The 0 argument
		// keeps it at zero when none qualify, and then the object finishes on its first Update.
		animationDuration = Mathf.Max(0,
				GetCustomAnimationCurveDuration(localPositionAnimation.curveX),
				GetCustomAnimationCurveDuration(localPositionAnimation.curveY),
				GetCustomAnimationCurveDuration(localPositionAnimation.curveZ),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveX),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveY),
				GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveZ),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveX),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveY),
				GetCustomAnimationCurveDuration(localScaleAnimation.curveZ),
				GetCustomAnimationCurveDuration(colorAlphaAnimation)
		);

		if (string.IsNullOrEmpty(__gameObjectReferencedName))
		{
			Activate();
		}
	}

	public override void Activate ()
	{
		base.Activate();
		StartRunning();
	}
	
	public override void Desactivate ()
	{
		StopRunning();
		base.Desactivate();
	}

	public static float GetCustomAnimationCurveDuration(CustomAnimationCurve customAnimationCurve)
	{
		// The last key's time, since the cursor starts at 0, so a curve with keys at 1 and 3 lasts
		// 3.
		if (customAnimationCurve.useCurve && customAnimationCurve.animationCurve.keys.Length >= 2)
		{
			AnimationCurve __animationCurve = customAnimationCurve.animationCurve;
			return __animationCurve.keys[__animationCurve.keys.Length - 1].time;
		}
		else
		{
			return 0f;
		}
	}

	protected void StartRunning ()
	{
		// Activating again while already running leaves the cursor where it is instead of
		// restarting.
		if (! running)
		{
			animationAbscisse = 0f;
			SetAnimationAtTime(0f);
			running = true;
		}
	}

	protected void HasFinishedRunning ()
	{
		StopRunning();
		// Evaluating at the exact duration sets the curves' end pose even when the cursor has
		// stepped past it.
		SetAnimationAtTime(animationDuration);

		if (GameObjectPoolManager.manager != null)
		{
			GameObjectPoolManager.manager.DestroyGameObject(_gameObject);
		}
		else
		{
			Debug.Log ("GameObjectPoolManager not found : destroying the object.");
			Desactivate();
			Destroy(_gameObject);
		}
	}

	protected void StopRunning ()
	{
		if (running)
		{
			running = false;
		}
	}

	protected void Update ()
	{
		if (running)
		{
			// The cursor can overshoot. With a duration of 1 and steps of 0.3, the cursor reads
			// 0.3, 0.6, 0.9 and 1.2, and the pose at 1.2 shows for one frame. The next Update then
			// finishes the run at exactly 1.
			if (animationAbscisse < animationDuration)
			{
				animationAbscisse += (Time.deltaTime * animationSpeedMultiplier);
				SetAnimationAtTime(animationAbscisse);
			}
			else
			{
				HasFinishedRunning();
			}
		}
	}

	protected void SetAnimationAtTime (float animationTime)
	{
		if (transformToAnimate != null)
		{
			transformToAnimate.localPosition = localPositionAnimation.Evaluate(transformToAnimate.localPosition, animationTime);
			transformToAnimate.localEulerAngles = localEulerAnglesAnimation.Evaluate(transformToAnimate.localEulerAngles, animationTime);
			transformToAnimate.localScale = localScaleAnimation.Evaluate(transformToAnimate.localScale, animationTime);
		}

		if (canvasRenderers != null && canvasRenderers.Count > 0)
		{
			for (int i = 0; i < canvasRenderers.Count; i++)
			{
				if (canvasRenderers[i] != null)
				{
					// The alpha curve is evaluated here whether or not its useCurve flag is set.
					canvasRenderers[i].SetAlpha(colorAlphaAnimation.animationCurve.Evaluate(animationTime));
				}
			}
		}
	}
}
