/*
 * Editor context-menu helper that scales a BezierSpline about its local origin by scaleForSpline.
 * Anchors sit at every third control point. Each anchor is multiplied by the factor, and its
 * neighbouring handles are placed again at their old offsets scaled by the same factor.
 */
using UnityEngine;

public class BezierSplineEditorHelper : MonoBehaviour
{
	public BezierSpline bezierSpline;
	public float scaleForSpline = 0.3f;

	[ContextMenu("Scale Spline")]
	public void ScaleSpline()
	{
		if(bezierSpline != null)
		{
			for(int controlPointIndex = 0; controlPointIndex < bezierSpline.ControlPointCount; controlPointIndex+=3)
			{
				// Offsets are read before the anchor moves, e.g. anchor (10,0,0) with handle
				// (12,0,0) and factor 0.3 gives anchor (3,0,0) and handle (3.6,0,0).
				Vector3 previousHandlePosition = Vector3.zero;
				if(controlPointIndex-1 >= 0)
					previousHandlePosition = bezierSpline.GetControlPoint(controlPointIndex-1) - bezierSpline.GetControlPoint(controlPointIndex);

				Vector3 nextHandlePosition = Vector3.zero;
				if(controlPointIndex+1 < bezierSpline.ControlPointCount)
					nextHandlePosition = bezierSpline.GetControlPoint(controlPointIndex+1) - bezierSpline.GetControlPoint(controlPointIndex);

				bezierSpline.SetControlPoint(controlPointIndex, bezierSpline.GetControlPoint(controlPointIndex) * scaleForSpline);

				if(controlPointIndex-1 >= 0)
					bezierSpline.SetControlPoint(controlPointIndex-1, bezierSpline.GetControlPoint(controlPointIndex) + scaleForSpline * previousHandlePosition);
				if(controlPointIndex+1 < bezierSpline.ControlPointCount)
					bezierSpline.SetControlPoint(controlPointIndex+1, bezierSpline.GetControlPoint(controlPointIndex) + scaleForSpline * nextHandlePosition);
			}
		}
		else
		{
			Debug.LogWarning("bezierSpline is null");
		}
	}
}
