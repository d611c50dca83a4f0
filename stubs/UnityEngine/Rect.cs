// Stand-in for Unity's Rect (x, y, width, height; y grows upwards) and Bounds (its extents only: nothing
// here makes bounds, so they stay empty).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size { get { return new Vector2(width, height); } }

		internal Vector2 min { get { return new Vector2(Math.Min(x, x + width), Math.Min(y, y + height)); } }
		internal Vector2 max { get { return new Vector2(Math.Max(x, x + width), Math.Max(y, y + height)); } }

		/// <summary>True when the point lies inside; the max edges are excluded, as in Unity.</summary>
		public bool Contains(Vector2 point)
		{
			Vector2 lo = min, hi = max;
			return point.x >= lo.x && point.x < hi.x && point.y >= lo.y && point.y < hi.y;
		}

		public bool Contains(Vector3 point) { return Contains(new Vector2(point.x, point.y)); }

		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	[Serializable]
	public struct Bounds
	{
		public Vector3 extents;
	}
}
