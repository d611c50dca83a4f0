// Stand-in for Unity's UI BaseVertexEffect and Shadow, with UIVertex: the bases of the project's
// own outline effects (src/UnityEngine/UI). ApplyShadow does the vertex work those effects build
// on; nothing builds a mesh or calls ModifyVertices here, since nothing is drawn, and Shadow is
// abstract: only the project's effects derive from it. Its colour and distance keep Unity's defaults.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class BaseVertexEffect : UIBehaviour
	{
		protected Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		public abstract void ModifyVertices(List<UIVertex> verts);
	}

	public abstract class Shadow : BaseVertexEffect
	{
		public Color effectColor { get; } = new Color(0f, 0f, 0f, 0.5f);

		public Vector2 effectDistance { get; } = new Vector2(1f, -1f);

		/// <summary>
		/// Appends a copy of each vertex in [start, end), then moves the vertex itself by (x, y)
		/// and gives it the shadow colour, its alpha scaled by the vertex's own.
		/// </summary>
		protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			for (int i = start; i < end; i++)
			{
				UIVertex shadow = verts[i];
				verts.Add(shadow);
				Color32 shadowColor = color;
				shadowColor.a = (byte)(color.a * shadow.color.a / 255);
				shadow.color = shadowColor;
				shadow.position += new Vector3(x, y, 0f);
				verts[i] = shadow;
			}
		}
	}
}

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}
}
