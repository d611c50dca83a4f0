/*
 * Plays keyframed animation curves on a transform's local position, rotation and scale, as a
 * pooled object. Awake runs Init, which fixes the run length from the enabled curves. Activate
 * then starts a run when startRunningOnActivate is set. Each frame, Update advances a time cursor
 * by deltaTime times animationSpeedMultiplier and rewrites the transform from the curves until the
 * cursor reaches the run length. At the end the run either restarts from 0 when looping or stops,
 * and stopping removes this component when destroyAfterRunEnd is set.
 */
using UnityEngine;

public class AnimatedTransform : PoolableObject
{
	[System.Serializable]
	public class CustomAnimationCurve
	{
		public bool								useCurve;
		public AnimationCurve					animationCurve;
	}

	[System.Serializable]
	public class CustomVector3Animation
	{
		public CustomAnimationCurve				curveX, curveY, curveZ;

		/// <summary>
		/// Only enabled axes are replaced by the curve value at timeCursor, and the others keep the
		/// value passed in, so a curve on Y alone leaves X and Z wherever the transform already is.
		/// </summary>
		public Vector3 Evaluate(Vector3 originalVector, float timeCursor)
		{
			if(curveX.useCurve)
				originalVector.x = curveX.animationCurve.Evaluate(timeCursor);
			if(curveY.useCurve)
				originalVector.y = curveY.animationCurve.Evaluate(timeCursor);
			if(curveZ.useCurve)
				originalVector.z = curveZ.animationCurve.Evaluate(timeCursor);
			return originalVector;
		}
	}

	public Transform						transformToAnimate;
	public CustomVector3Animation			localPositionAnimation;
	public CustomVector3Animation			localEulerAnglesAnimation;
	public CustomVector3Animation			localScaleAnimation;
	public CustomAnimationCurve				packedSpriteAlphaAnimation;
	/// <summary>
	/// Time cursor of the current run, in curve time units, reset to 0 on each start or loop.
	/// </summary>
	private float							animationAbscisse;
	private float							animationDuration;
	/// <summary>
	/// A multiplier of 0 freezes the cursor, so the run never ends unless the duration is 0.
	/// </summary>
	public float							animationSpeedMultiplier = 1f;
	public bool								destroyAfterRunEnd = true;
	public bool								startRunningOnActivate = true;
	public bool								loop = false;
	protected bool							running = false;

	public void Awake()
	{
		Init();
	}
	
	public void Init()
	{
		running = false;
		// Duration is the latest last-key time among the enabled curves. It is 0 when none is enabled, so
		// Update finishes on the first frame.
		animationDuration = Mathf.Max(	0f, 
		                              	GetCustomAnimationCurveDuration(localPositionAnimation.curveX),
		                             	GetCustomAnimationCurveDuration(localPositionAnimation.curveY),
		                             	GetCustomAnimationCurveDuration(localPositionAnimation.curveZ),
										GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveX),
		                              	GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveY),
		                             	GetCustomAnimationCurveDuration(localEulerAnglesAnimation.curveZ),
										GetCustomAnimationCurveDuration(localScaleAnimation.curveX),
		                              	GetCustomAnimationCurveDuration(localScaleAnimation.curveY),
		                             	GetCustomAnimationCurveDuration(localScaleAnimation.curveZ),
										GetCustomAnimationCurveDuration(packedSpriteAlphaAnimation));
	}

	/// <summary>
	/// A disabled curve, or one with fewer than two keys, counts as 0 length.
	/// </summary>
	public static float GetCustomAnimationCurveDuration(CustomAnimationCurve customAnimationCurve)
	{
		if(customAnimationCurve.useCurve && customAnimationCurve.animationCurve.keys.Length >= 2)
		{
			AnimationCurve animCurve = customAnimationCurve.animationCurve;
			// Time of the last key, since the cursor starts at 0, e.g. keys at 0.5 and 2 give 2.
			return animCurve.keys[animCurve.keys.Length-1].time;
		}
		return 0f;
	}

	public override void Activate()
	{
		base.Activate();
		if(startRunningOnActivate)
			StartRunning();
	}

	protected void StartRunning()
	{
		// Calling this during a run does nothing, so an animation already playing is never
		// restarted from here.
		if (!running)
		{
			animationAbscisse = 0f;
			if(transformToAnimate!=null)
			{
				// Applies the values at cursor 0 right away, so the first frame of the run already
				// shows the start pose.
				transformToAnimate.localPosition = localPositionAnimation.Evaluate(transformToAnimate.localPosition, animationAbscisse);
				transformToAnimate.localEulerAngles = localEulerAnglesAnimation.Evaluate(transformToAnimate.localEulerAngles, animationAbscisse);
				transformToAnimate.localScale = localScaleAnimation.Evaluate(transformToAnimate.localScale, animationAbscisse);
			}
			running = true;
		}
	}

	protected void HasFinishedRunning()
	{
		// Looping only rewinds the cursor; the pose is next written on the following frame, at
		// cursor deltaTime times the multiplier.
		if(loop)
		{
			animationAbscisse = 0f;
		}
		else
		{
			StopRunning();
		}
	}

	protected void StopRunning()
	{
		if(running)
		{
			running = false;
		}

		// Destroy on this removes only the component, leaving the GameObject and the transform at
		// their last pose.
		if(destroyAfterRunEnd)
			Destroy(this);
	}
	
	protected void Update()
	{
		if (running)
		{
			// The cursor is advanced before evaluating, so the last frame may evaluate slightly
			// past the duration, and the finish is handled on the frame after the cursor reaches
			// it.
			if(animationAbscisse < animationDuration)
			{
				animationAbscisse += Time.deltaTime * animationSpeedMultiplier;
				if(transformToAnimate!=null)
				{
					transformToAnimate.localPosition = localPositionAnimation.Evaluate(transformToAnimate.localPosition, animationAbscisse);
					transformToAnimate.localEulerAngles = localEulerAnglesAnimation.Evaluate(transformToAnimate.localEulerAngles, animationAbscisse);
					transformToAnimate.localScale = localScaleAnimation.Evaluate(transformToAnimate.localScale, animationAbscisse);
				}
			}
			else
			{
				HasFinishedRunning();
			}
		}
	}
}
