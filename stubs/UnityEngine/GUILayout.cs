// Stand-in for Unity's immediate-mode GUILayout, as the debug OnGUI code calls it: nothing is
// drawn, no button is ever pressed, and a scroll view keeps the position it is given.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void BeginHorizontal()
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(string style)
		{
		}

		public static void EndVertical()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text)
		{
			return false;
		}

		public static void Space(float pixels)
		{
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}
	}

	public class GUILayoutOption
	{
	}
}
