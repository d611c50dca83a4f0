// Stand-ins for Unity's asset types the game holds: Texture, Texture2D (size only: LoadImage reads the
// size from PNG/JPEG headers, no pixels are kept), Sprite, Material (a colour), AudioClip (no sound) and
// TextAsset (text and bytes of a file under Resources). Nothing is drawn or played.
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int widthValue;
		internal int heightValue;

		public int width { get { return widthValue; } }
		public int height { get { return heightValue; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			widthValue = width;
			heightValue = height;
		}

		/// <summary>Takes the size of the PNG or JPEG in data; false (size unchanged) for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
				return false;
			widthValue = w;
			heightValue = h;
			return true;
		}

		/// <summary>No pixels are kept: nothing is read.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		public void Apply(bool updateMipmaps) { }

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
				return false;
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments to a start-of-frame marker.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					int marker = d[i + 1];
					int length = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public enum TextureWrapMode
	{
		Clamp
	}

	public sealed class Sprite : Object
	{
		/// <summary>A sprite that keeps only its texture: nothing is drawn.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }

		public Texture2D texture { get; private set; }
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;

		internal Material() { }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		/// <summary>The bytes as UTF-8, without a byte order mark.</summary>
		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public byte[] bytes { get { return data; } }
	}
}
