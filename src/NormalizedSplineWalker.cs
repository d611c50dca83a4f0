/*
 * Moves this object along a spline at a roughly constant world speed, playing once, looping or
 * ping-ponging according to mode.
 */
using UnityEngine;

public class NormalizedSplineWalker : MonoBehaviour
{
	public BezierSpline spline;
	public float speed = 5f;
	public float duration;
	public bool lookForward;
	public SplineWalkerMode mode;
	private float progress;
	private bool goingForward = true;
	
	private void Update()
	{
		float realSpeed = Time.deltaTime / duration;
		
		Vector3 v = spline.GetVelocity (progress);
		// Dividing by the spline's speed at progress converts world speed into a step in t, e.g.
		// duration 1, speed 5 and a velocity length of 10 advance t by 0.5 per second.
		realSpeed = realSpeed * speed  / v.magnitude;

		if (goingForward)
		{
			progress += realSpeed;
			if (progress > 1f)
			{
				if (mode == SplineWalkerMode.Once)
				{
					progress = 1f;
				}
				else if (mode == SplineWalkerMode.Loop)
				{
					progress -= 1f;
				}
				else
				{
					// Reflects the overshoot, e.g. 1.03 becomes 0.97, and turns back.
					progress = 2f - progress;
					goingForward = false;
				}
			}
		}
		else
		{
			progress -= realSpeed;
			if (progress < 0f)
			{
				progress = -progress;
				goingForward = true;
			}
		}
		Vector3 position = spline.GetPoint(progress);
		transform.localPosition = position;
		if (lookForward)
		{
			transform.LookAt(position + spline.GetDirection(progress));
		}
	}
}
