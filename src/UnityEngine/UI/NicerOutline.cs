/*
 * Outlines a UI graphic with eight offset copies of its vertices: the four diagonals plus the four
 * axis directions, so both corners and edges get covered. The colour, distance and alpha-mode
 * setters mark the graphic's vertices dirty so that the mesh is rebuilt. ModifyVertices scales the
 * distance by the best-fit font ratio, then chains eight ApplyShadow passes.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	/// <summary>
	/// Similiar to UnityEngine.UI.Shadow. This is meant to be added to a UI.Text object when 'BestFit' is selected.
	/// </summary>
	[AddComponentMenu("UI/Effects/NicerOutline", 15)]
	public class NicerOutline: BaseVertexEffect
	{
		[SerializeField]
		private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		[SerializeField]
		private Vector2 m_EffectDistance = new Vector2(1f, -1f);

		[SerializeField]
		private bool m_UseGraphicAlpha = true;

		public Color effectColor
		{
			get { return m_EffectColor; }
			set
			{
				m_EffectColor = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			set
			{
				// Each component is clamped to plus or minus 600, e.g. (800, -5) becomes (600,
				// -5); an unchanged value skips the dirty mark.
				if (value.x > 600)
					value.x = 600;
				if (value.x < -600)
					value.x = -600;

				if (value.y > 600)
					value.y = 600;
				if (value.y < -600)
					value.y = -600;

				if (m_EffectDistance == value)
					return;

				m_EffectDistance = value;

				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		public bool useGraphicAlpha
		{
			get { return m_UseGraphicAlpha; }
			set
			{
				m_UseGraphicAlpha = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		public NicerOutline()
		{}

		protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			// Reserving double the current count avoids repeated growth while the loop appends one
			// copy per vertex.
			var neededCpacity = verts.Count * 2;
			if (verts.Capacity < neededCpacity)
				verts.Capacity = neededCpacity;

			for (int i = start; i < end; ++i)
			{
				var vt = verts[i];
				// The untouched copy goes to the end, and the original slot becomes the shifted,
				// recoloured shadow. The newest copies therefore stay the plain glyphs, drawn
				// after the shadows.
				verts.Add(vt);

				Vector3 v = vt.position;
				v.x += x;
				v.y += y;
				vt.position = v;
				var newColor = color;
				if(m_UseGraphicAlpha)
					newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
				vt.color = newColor;
				verts[i] = vt;
			}
		}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;

			var text = GetComponent<Text>();
			float percent = 1;
			if (text && text.resizeTextForBestFit)
			{
				percent = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
			}
			var x = effectDistance.x * percent;
			var y = effectDistance.y * percent;
			// With N vertices, the passes cover 0 to N, then N to 2N, and so on. The list ends at
			// 9N, with eight shadow sets ahead of the text.
			int start = 0;
			int end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, -y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, -y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, 0);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, 0);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, 0, y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, 0, -y);
		}
	}
} // namespace UnityEngine.UI
