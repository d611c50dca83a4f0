/*
 * Outlines UI text with four diagonal shadow copies, shrinking the offset when Text best fit picks
 * a smaller font.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	/// <summary>
	/// Similiar to UnityEngine.UI.Shadow. This is meant to be added to a UI.Text object when 'BestFit' is selected.
	/// </summary>
	[AddComponentMenu("UI/Effects/BestFit Outline", 15)]
	public class BestFitOutline : Shadow
	{
		protected BestFitOutline()
		{
		}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;

			var text = GetComponent<Text>();
			float percent = 1;
			if (text && text.resizeTextForBestFit)
			{
				// The scale is the fitted size over the maximum size minus one. With a maximum of
				// 30, a fitted size of 29 gives 1 and a size of 14 gives about 0.48.
				percent = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
			}
			int start = 0;
			int end = verts.Count;
			// Each later pass starts at the previous pass's end, so it works on the vertices that
			// the previous pass appended.
			ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * percent, effectDistance.y * percent);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * percent, -effectDistance.y * percent);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x * percent, effectDistance.y * percent);


			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x * percent, -effectDistance.y * percent);
		}
	}
} // namespace UnityEngine.UI
