// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: hold the world camera, the group's
// alpha and raycast flags, and the renderer's colour and alpha that the code sets and reads.
// Nothing is drawn and no raycast is made, so the flags block nothing.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;

		public bool blocksRaycasts { get; set; } = true;

		public bool interactable { get; set; } = true;
	}

	public class CanvasRenderer : Component
	{
		internal Color color = Color.white;

		public float GetAlpha()
		{
			return color.a;
		}

		public void SetAlpha(float alpha)
		{
			color.a = alpha;
		}
	}
}
