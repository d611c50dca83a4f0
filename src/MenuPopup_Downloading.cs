using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the downloading popup
/// </summary>
public class MenuPopup_Downloading : MenuPopup
{
    /// <summary>
    /// Loading text
    /// </summary>
    public Text LoadingText;

    /// <summary>
    /// Initializes the downloading popup
    /// </summary>
    private void Start()
    {
        if (LoadingText != null)
        {
            // The text shows 0% before any progress is reported.
            LoadingText.text = Localization.Get("DOWNLOADING") + " 0%";
        }
    }

    /// <summary>
    /// Sets the percentage the popup is at
    /// </summary>
    /// <param name="percent">Percent to set</param>
    public void SetProgress(int percent)
    {
        if (LoadingText != null)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Localization.Get("DOWNLOADING"));
            sb.Append(" ");
            sb.Append(percent);
            sb.Append("%");
            LoadingText.text = sb.ToString();
        }
    }

    /// <summary>
    /// Animation to display
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        SetProgress(0);
        HintBar.Instance.ShowHintBar(false);
        // The hint bar is shown before the base display animation runs, and hidden again on
        // removal.
        return base.InternalAnimationToDisplay();
    }

    /// <summary>
    /// Animation to destroy
    /// </summary>
    protected override IEnumerator InternalAnimationFromDisplay()
    {
        // The text is forced to 100% as the popup leaves, whatever the last reported value was.
        SetProgress(100);
        HintBar.Instance.HideHintBar(false);
        return base.InternalAnimationFromDisplay();
    }
}
