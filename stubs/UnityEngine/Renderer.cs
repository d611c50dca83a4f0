// Stand-in for Unity's Renderer, SkinnedMeshRenderer and TrailRenderer: hold the material, the
// bounds and the trail settings that the code sets and reads. Nothing is drawn: the bounds stay
// empty (no mesh) and no trail is left behind.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material material { get; set; }

		public Bounds bounds { get; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public bool autodestruct { get; set; }

		public float time { get; set; } = 5f;
	}
}
