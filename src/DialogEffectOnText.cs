using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes a dialog into the Text of its object letter by letter, over the frames. Nothing is
/// written until Writing is set; FullTextDiplayedEvent fires once the whole dialog shows.
/// </summary>
[RequireComponent(typeof(Text))]
public class DialogEffectOnText : MonoBehaviour
{
	public delegate void FullTextDisplayed();
	public event FullTextDisplayed FullTextDiplayedEvent;

	public float lettersPerSecond = 30f;
	public bool Writing = false;

	private Text dialogText;
	private string dialog = string.Empty;
	private float lettersWritten;
	private bool fullTextDisplayed = true;

	private Text DialogText
	{
		get
		{
			if (dialogText == null)
			{
				dialogText = GetComponent<Text>();
			}
			return dialogText;
		}
	}

	public void SetDialogToDisplay(string dialogToDisplay)
	{
		dialog = dialogToDisplay ?? string.Empty;
		lettersWritten = 0f;
		fullTextDisplayed = false;
		DialogText.text = string.Empty;
	}

	void Update()
	{
		if (!Writing || fullTextDisplayed)
		{
			return;
		}
		lettersWritten += lettersPerSecond * Time.deltaTime;
		int letterCount = Mathf.Min(Mathf.FloorToInt(lettersWritten), dialog.Length);
		DialogText.text = dialog.Substring(0, letterCount);
		if (letterCount == dialog.Length)
		{
			fullTextDisplayed = true;
			if (FullTextDiplayedEvent != null)
			{
				FullTextDiplayedEvent();
			}
		}
	}
}
