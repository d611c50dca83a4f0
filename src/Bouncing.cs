/*
 * Moves this transform along bouncingAxis on a constant-acceleration parabola in time, and
 * rebounds each time the position crosses bouncingPositionLimit. On a rebound the clock restarts
 * at the limit with a speed that reaches the old peak height scaled by bounciness. Once that
 * height falls within bounceLimitToStopMovement, the motion ends and the component disables
 * itself.
 */
using UnityEngine;


public class Bouncing : MonoBehaviour_CustomBase
{
	public float				acceleration = 9.81f;
	public float				bounciness = 1.0f;
	public float				initialSpeed;
	public float				initialPosition;
	public Vector3				bouncingAxis;
	public float				bouncingPositionLimit;
	public bool					bounceUnderLimit = true;
	public float				bounceLimitToStopMovement = 0.1f;
	public bool					startMoveAtStart = false;

	protected float				position;
	protected float				animationStartingTime;

	public void Start()
	{
		if(startMoveAtStart)
			animationStartingTime = Time.time;
	}

	public void StartMove(float startSpeed=0f)
	{
		StartMove (startSpeed, position);
	}

	public void StartMove(float startSpeed, float startPosition)
	{
		animationStartingTime = Time.time;
		initialSpeed = startSpeed;
		initialPosition = startPosition;
	}
	
	protected void Update()
	{
		float t = Time.time - animationStartingTime;

		position = 	-0.5f * 
					acceleration * 
					t*t + 
					initialSpeed * 
					t + 
					initialPosition;
		
		// bounceUnderLimit treats the limit as a floor; otherwise the limit is a ceiling.
		if( bounceUnderLimit && position < bouncingPositionLimit ||
			!bounceUnderLimit && position > bouncingPositionLimit)
		{
			animationStartingTime = Time.time;

			float a = -0.5f * acceleration;
			float b = initialSpeed;
			float c = initialPosition;

			// With no acceleration there is no parabola to rebound from, so
			// motion stops at 0.
			if(a == 0f)
			{
				Debug.Log("Stop Boucing 2");
				enabled = false;
				position = 0;
			}
			else
			{
				// Peak of a t² + b t + c, which is c - b²/(4a), scaled by bounciness; e.g.
				// acceleration 9.81, speed 0, start 2 and bounciness 0.5 give 1.
				float newPositionLimit = -(  initialSpeed * initialSpeed -
				                           4 *
				                           a *
				                           c) /
											(4*a)
											* bounciness;
				
				if( Mathf.Abs(newPositionLimit) > Mathf.Abs(bounceLimitToStopMovement))
				{
					initialPosition = bouncingPositionLimit;
					// Launch speed that reaches that peak from the limit, sqrt(2 × acceleration ×
					// rise); for the example above with limit 0, about 4.43.
					initialSpeed = -Mathf.Sign(a) *
									Mathf.Sqrt(-4*a*(newPositionLimit-initialPosition));
					
					// A speed with the same sign as a would carry the object back past the limit,
					// so the motion ends here.
					if(Mathf.Sign(a) == Mathf.Sign(initialSpeed))
					{
						Debug.Log("Stop Boucing 3");
						enabled = false;
						position = 0;
					}
				}
				else
				{
					Debug.Log("Stop Boucing 1");
					enabled = false;
					position = 0;
				}
			}
		}

		_transform.localPosition = bouncingAxis * position;
	}
}
