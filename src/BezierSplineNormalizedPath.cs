/*
 * Builds a lookup table that maps distance along a BezierSpline to the spline parameter t, so that
 * callers can move at even speed along the curve. ProcessSpline, run from the context menu, walks
 * the spline in small arc-length steps and records t each time another dStepForResult of length
 * has been covered; the table and the length are serialized. GetValueFromDistance and
 * GetValueFromCompletion then read the table by linear interpolation. While nothing is processed,
 * both return 0.5 and log an error.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierSplineNormalizedPath : MonoBehaviour
{
	public BezierSpline bezierSpline;

	[Header("Processing Configuration")]
	public float dStepForProcessing = 0.001f;
	public float dStepForResult = 1f;
	public bool limitIterations = true;
	public int iterationMax = 100000;

	[Header("Processed Data")]
	[SerializeField]
	public float[] tStepEachDistanceStep;
	[SerializeField]
	public float processedLength;
	[HideInInspector]
	[SerializeField]
	private float processedDistanceStep = 1f;
	[HideInInspector]
	[SerializeField]
	private bool processed = false;

	[ContextMenu("Process Spline")]
	public void SplineProcessing()
	{
		if(bezierSpline != null)
		{
			ProcessSpline (bezierSpline);
		}
	}

	[ContextMenu("Delete Data")]
	public void DeleteProcessedData()
	{
		tStepEachDistanceStep = null;
		processedLength = 0f;
		processedDistanceStep = 1f;
		processed = false;
	}

	public float GetValueFromCompletion(float completion)
	{
		completion = Mathf.Clamp01 (completion);
		if (processed)
			return GetValueFromDistance(completion * processedLength);
		
		Debug.LogError("The spline has no be processed. No data exists.");
		return 0.5f;
	}

	public float GetValueFromDistance(float distance)
	{
		if(!processed)
		{
			Debug.LogError("The spline has no be processed. No data exists.");
			return 0.5f;
		}

		if(processedDistanceStep <= 0)
		{
			Debug.LogError("processedDistanceStep is negative or null : " + processedDistanceStep);
			return 0.5f;
		}

		// The exact end distance returns 1 directly, skipping the table lookup.
		if(distance == processedLength)
			return 1f;

		distance = Mathf.Clamp(distance, 0f, processedLength);

		int startIndex = 0;
		float t = 0;
		float lineDistance = 0;

		// The table index is the count of whole steps, e.g. step 1 and distance 2.4 give index 2,
		// blended 0.4 of the way from entry 2 to entry 3.
		if (processedDistanceStep == 1f)
		{
			startIndex = Mathf.FloorToInt(distance);
			lineDistance = startIndex;
		}
		else
		{
			startIndex = Mathf.FloorToInt(distance / processedDistanceStep);
			lineDistance = startIndex * processedDistanceStep;
		}

		// The upper bound is capped at the total length, so the final, shorter segment still maps
		// onto 0..1.
		t = Mathf.InverseLerp(lineDistance, Mathf.Min(lineDistance + processedDistanceStep, processedLength), distance);

		return Mathf.Lerp(tStepEachDistanceStep [startIndex], tStepEachDistanceStep [startIndex + 1], t);
	}

	private void ProcessSpline(BezierSpline spline)
	{
		float t = 0f;
		float processedFullLength = 0f;
		float processedSubLength = 0f;
		int nbLoops = 0;
		float accumulatedError = 0f;
		
		List<float> tStepThroughData = new List<float>();
		tStepThroughData.Add(t);

		Vector3 lastPoint = spline.GetPoint(t);

		while (t < 1 && (!limitIterations || nbLoops < iterationMax))
		{
			nbLoops++;
			Vector3 v = spline.GetVelocity(t); 
			float lvd = v.magnitude;
			// Dividing by the speed makes each step cover about dStepForProcessing of arc length,
			// e.g. a speed of 10 gives dt 0.0001 for a step of 0.001.
			float dt = dStepForProcessing / lvd;
			t += dt;

			Vector3 currentPoint = lastPoint; 
			lastPoint = spline.GetPoint(t);

			float dl = (lastPoint - currentPoint).magnitude;

			accumulatedError += Mathf.Abs(dl - dStepForProcessing);

			processedFullLength += dl;
			processedSubLength += dl;

			if(processedSubLength >= dStepForResult)
			{
				tStepThroughData.Add(t);
				// Subtracting instead of zeroing keeps the overshoot, so later samples stay
				// aligned with multiples of dStepForResult.
				processedSubLength -= dStepForResult;
			}
		}

		tStepThroughData.Add(1f);

		// Stopped by iterationMax before the end, the rest of the curve falls in that last segment
		// and the length is short.
		if(t < 1)
		{
			Debug.LogWarning("iterationMax (" + iterationMax + ") reached at t = " + t + " : the spline is not fully processed");
		}

		// Mean deviation of each step's actual length from the target step.
		float error = accumulatedError / (float)Mathf.Max(1, nbLoops);
		if(error >= dStepForProcessing)
		{
			Debug.Log("Cumulative Error : " + accumulatedError);
			Debug.Log("Number of Iterations : " + nbLoops);
			Debug.LogWarning("Error is higher than dStepForProcessing (" + dStepForProcessing + ") : " + error);
		}

		processedDistanceStep = dStepForResult;
		processedLength = processedFullLength;
		tStepEachDistanceStep = tStepThroughData.ToArray ();
		processed = true;
	}
}
