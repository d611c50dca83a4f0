/*
 * Clears a trail by setting its time to zero for one frame and then restoring it. The given
 * MonoBehaviour runs the coroutine.
 */
using UnityEngine;
using System.Collections;

public static class TrailRendererExtensions 
{
	public static void Reset(this TrailRenderer trail, MonoBehaviour instance)
	{
		instance.StartCoroutine(ResetTrail(trail));
	}

	private static IEnumerator ResetTrail(TrailRenderer trail)
	{
		var trailTime = trail.time;
		trail.time = 0;
		yield return 0;
		trail.time = trailTime;
	}
}
