// Stand-in for Unity's UI Image and RawImage: hold the sprite, the fill amount and the texture
// that the code sets. Nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }

		public float fillAmount { get; set; } = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
