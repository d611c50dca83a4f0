/*
 * Jitters a transform's local position, Euler angles and scale around per-axis medians. Each frame
 * Update passes every channel through its ShakingVector3Configuration, which forwards each
 * component to a ShakingAxisConfiguration that keeps its own timer and changes the value only once
 * enough time has built up. The two Set methods copy the pose into the medians or back out, so a
 * rest pose can be captured before shaking and restored after.
 */
using UnityEngine;

public class Shaking : MonoBehaviour {
	public Transform transformToAnimate;

	public ShakingVector3Configuration localPositionAnimation;
	public ShakingVector3Configuration localEulerAnglesAnimation;
	public ShakingVector3Configuration localScaleAnimation;
	
	public void Update () {
		if(transformToAnimate != null)
		{
			// Update shaking positions
			transformToAnimate.localPosition = localPositionAnimation.GetNewValue(transformToAnimate.localPosition, Time.deltaTime);
			transformToAnimate.localEulerAngles = localEulerAnglesAnimation.GetNewValue(transformToAnimate.localEulerAngles, Time.deltaTime);
			transformToAnimate.localScale = localScaleAnimation.GetNewValue(transformToAnimate.localScale, Time.deltaTime);
		}
		else
		{
			// Without a transform the component turns itself off, so it must be re-enabled after
			// one is assigned.
			enabled = false;
		}
	}

	public void SetMediansFromAnimatedTransform()
	{
		if(transformToAnimate != null) {
			localPositionAnimation.SetMedians(transformToAnimate.localPosition);
			localEulerAnglesAnimation.SetMedians(transformToAnimate.localEulerAngles);
			localScaleAnimation.SetMedians(transformToAnimate.localScale);
		}
	}

	public void SetAnimatedTransformFromMedians()
	{
		if(transformToAnimate != null) {
			transformToAnimate.localPosition = localPositionAnimation.GetMedians();
			transformToAnimate.localEulerAngles = localEulerAnglesAnimation.GetMedians();
			transformToAnimate.localScale = localScaleAnimation.GetMedians();
		}
	}

	/******************************** TYPES ********************************/

	[System.Serializable]
	public class ShakingVector3Configuration
	{
		public ShakingAxisConfiguration axisX;
		public ShakingAxisConfiguration axisY;
		public ShakingAxisConfiguration axisZ;

		public void SetMedians(Vector3 newVector3Median)
		{
			axisX.median = newVector3Median.x;
			axisY.median = newVector3Median.y;
			axisZ.median = newVector3Median.z;
		}

		public Vector3 GetMedians() // Using Vector3 are easier than return an array or a dictionary()
		{
			Vector3 result = Vector3.zero;
			result.x = axisX.median;
			result.y = axisY.median;
			result.z = axisZ.median;
			return result;
		}

		public Vector3 GetNewValue(Vector3 originalVector, float deltaTime)
		{
			originalVector.x = axisX.GetNewValue(originalVector.x, deltaTime);
			originalVector.y = axisY.GetNewValue(originalVector.y, deltaTime);
			originalVector.z = axisZ.GetNewValue(originalVector.z, deltaTime);
			return originalVector;
		}
	}

	[System.Serializable]
	public class ShakingAxisConfiguration
	{
		public bool useAxis;
		public float median = 0.0f;
		public bool alwaysFromMedian = true;
		public float shakeAmplitude = 1.0f;
		public float shakeMaxStep = 1.0f;
		public float minDurationBetweenShakes = 0.1f;
		/// <summary>
		/// Per-axis timer; being private, it starts at zero and is not saved with the component.
		/// </summary>
		float elapsedTimeSinceLastShake = 0.0f;

		public float GetNewValue(float oldValue, float deltaTime)
		{
			float result = oldValue;
			if(useAxis)
			{
				elapsedTimeSinceLastShake += deltaTime;
				// Strict comparison: with a zero minimum any frame with positive deltaTime shakes;
				// the reset drops surplus time, so at most one shake per call.
				if(elapsedTimeSinceLastShake > minDurationBetweenShakes)
				{
					elapsedTimeSinceLastShake = 0.0f;
					// Without alwaysFromMedian the step adds to the current offset, a bounded
					// random walk: median 0, amplitude 1, old 0.8, step 0.4 gives 1.2, clamped to
					// 1.
					result = median + Mathf.Clamp(( alwaysFromMedian ? 0 : (oldValue - median)) + Random.Range(-shakeMaxStep, shakeMaxStep), -shakeAmplitude, shakeAmplitude); 
				}
			}
			return result;
		}
	}
}
