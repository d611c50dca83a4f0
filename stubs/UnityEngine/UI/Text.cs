// Stand-in for Unity's UI Text, with the TextGenerator and FontStyle it uses: holds the string and
// the font settings that the code sets. No font is loaded and nothing is laid out: the preferred
// width is 0, best fit is off (nothing turns it on) and keeps the text's own font size.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text { get; set; } = "";

		public int fontSize { get; set; } = 14;

		public FontStyle fontStyle { get; set; }

		public bool resizeTextForBestFit { get; }

		public int resizeTextMaxSize { get; } = 40;

		public float preferredWidth
		{
			get { return 0f; }
		}

		public TextGenerator cachedTextGenerator
		{
			get { return new TextGenerator(fontSize); }
		}
	}
}

namespace UnityEngine
{
	public class TextGenerator
	{
		internal TextGenerator(int fontSizeUsedForBestFit)
		{
			this.fontSizeUsedForBestFit = fontSizeUsedForBestFit;
		}

		public int fontSizeUsedForBestFit { get; private set; }
	}

	public enum FontStyle
	{
		Bold = 1
	}
}
