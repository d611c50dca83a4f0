// Stand-in for Unity's RenderTexture: a texture of the given size that a camera can target and
// that can be made the active one. Nothing is ever rendered into it.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			widthValue = width;
			heightValue = height;
		}
	}
}
