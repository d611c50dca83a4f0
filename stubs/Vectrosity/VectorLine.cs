// Stand-in for Vectrosity's VectorLine, as the stage and solo-mode maps call it: a line that keeps its
// points, colour and active flag, and the 3D camera and canvas it would be drawn with. Drawing is a
// renderer's: Draw3D draws nothing, and the name, texture and width are not kept.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public class VectorLine
	{
		static Camera camera3D;
		static Canvas vectorCanvas3D;

		Color color = Color.white;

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
				{
					GameObject canvasObject = new GameObject("VectorCanvas3D");
					vectorCanvas3D = canvasObject.AddComponent<Canvas>();
					vectorCanvas3D.worldCamera = camera3D;
				}
				return vectorCanvas3D;
			}
		}

		public static void SetCamera3D(Camera camera)
		{
			camera3D = camera;
			if (vectorCanvas3D != null)
				vectorCanvas3D.worldCamera = camera;
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}

		public void SetColor(Color color)
		{
			this.color = color;
		}

		public void Draw3D()
		{
		}
	}
}
