using UnityEngine;

/// <summary>
/// A chain of cubic Bezier curves that share their end points: points 0-3 make the first curve,
/// 3-6 the second, and so on. The control points are stored in the spline's local space; GetPoint,
/// GetVelocity and GetDirection answer in world space for t from 0 (start) to 1 (end), each curve
/// taking an equal share of t.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    [SerializeField]
    private Vector3[] points = new Vector3[]
    {
        new Vector3(1f, 0f, 0f),
        new Vector3(2f, 0f, 0f),
        new Vector3(3f, 0f, 0f),
        new Vector3(4f, 0f, 0f)
    };

    public int ControlPointCount
    {
        get { return points.Length; }
    }

    public int CurveCount
    {
        get { return (points.Length - 1) / 3; }
    }

    public Vector3 GetControlPoint(int index)
    {
        return points[index];
    }

    public void SetControlPoint(int index, Vector3 point)
    {
        points[index] = point;
    }

    public Vector3 GetPoint(float t)
    {
        int i = GetCurveStart(ref t);
        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    /// <summary>
    /// The derivative of GetPoint with respect to t, so its length is the distance covered per
    /// unit of t there.
    /// </summary>
    public Vector3 GetVelocity(float t)
    {
        int i = GetCurveStart(ref t);
        Vector3 localVelocity = Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t) * CurveCount;
        return transform.TransformPoint(localVelocity) - transform.position;
    }

    public Vector3 GetDirection(float t)
    {
        return GetVelocity(t).normalized;
    }

    /// <summary>
    /// Turns the spline's t into the index of the first point of its curve, and t into that
    /// curve's own 0..1 parameter. t is clamped to [0,1]; 1 falls on the end of the last curve.
    /// </summary>
    private int GetCurveStart(ref float t)
    {
        if (t >= 1f)
        {
            t = 1f;
            return points.Length - 4;
        }

        t = Mathf.Clamp01(t) * CurveCount;
        int curve = (int)t;
        t -= curve;
        return curve * 3;
    }
}
