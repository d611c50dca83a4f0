/*
 * Loops this object along a spline at even speed, one lap every loopTime seconds, always facing
 * locatorGameObject.
 */
using UnityEngine;

public class MoveCameraPositionToSpline : MonoBehaviour
{
	public BezierSpline cameraPathBezierSpline;
	public BezierSplineNormalizedPath cameraPathNormalizedBezierPath;
	public GameObject locatorGameObject;
	public float loopTime = 10f;

	/// <summary>
	/// Overwritten each frame with the raw and the table-mapped lap completion.
	/// </summary>
	public float completion = 10f;
	public float cameraPathNormalizedCompletion = 10f;

	private float _progress;

	private void Update()
	{
		_progress += Time.deltaTime;
		// Wraps the elapsed time into 0..loopTime, e.g. 10.3 with loopTime 10 becomes 0.3.
		_progress -= Mathf.Floor(_progress/loopTime) * loopTime;

		completion = _progress / loopTime;
		cameraPathNormalizedCompletion = cameraPathNormalizedBezierPath.GetValueFromCompletion(_progress / loopTime);
		
		transform.localPosition = cameraPathBezierSpline.GetPoint(cameraPathNormalizedBezierPath.GetValueFromCompletion(_progress/loopTime));
		
		transform.LookAt(locatorGameObject.transform);
	}
}
