// Stand-in for Vectrosity's VectorLine, as the stage and solo-mode maps call it: a line that keeps its
// points and active flag, and the canvas it would be drawn on (made on first use). Drawing is a
// renderer's: Draw3D draws nothing, and the camera, name, texture, width and colour are not kept.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public class VectorLine
	{
		static Canvas vectorCanvas3D;

		public List<Vector3> points3;
		public bool active = true;

		public VectorLine(string name, Vector3[] points, Texture texture, float width)
		{
			points3 = new List<Vector3>(points);
		}

		public static Canvas canvas3D
		{
			get
			{
				if (vectorCanvas3D == null)
					vectorCanvas3D = new GameObject("VectorCanvas3D").AddComponent<Canvas>();
				return vectorCanvas3D;
			}
		}

		public static void SetCamera3D(Camera camera)
		{
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}

		public void SetColor(Color color)
		{
		}

		public void Draw3D()
		{
		}
	}
}
