// Stand-in for Unity's UI Graphic, the base of Image and Text: holds the colour and hands on the
// object's CanvasRenderer and RectTransform, which adding a Graphic adds. Nothing is drawn: no
// mesh is built, so SetVerticesDirty, SetNativeSize and OnPopulateMesh change nothing, and the cross-fades set
// the canvas renderer's alpha or colour at once instead of over the given duration.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>(); }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}

		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			CanvasRenderer renderer = canvasRenderer;
			if (!useAlpha)
				targetColor.a = renderer.color.a;
			renderer.color = targetColor;
		}

		public void SetNativeSize()
		{
		}

		public void SetVerticesDirty()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
		}
	}

	// The mesh a Graphic fills; nothing is drawn here, so it holds no vertices.
	public class VertexHelper
	{
		public void Clear()
		{
		}
	}
}
