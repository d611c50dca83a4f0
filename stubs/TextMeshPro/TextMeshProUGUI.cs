// Stand-in for TextMesh Pro's UI text component (TMPro.TextMeshProUGUI): holds the text the game sets.
// Nothing is laid out or drawn.
using UnityEngine;

namespace TMPro
{
	public class TextMeshProUGUI : MonoBehaviour
	{
		public string text { get; set; }
	}
}
