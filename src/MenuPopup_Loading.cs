using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the loading popup
/// </summary>
public class MenuPopup_Loading : MenuPopup
{
    /// <summary>
    /// Loading text
    /// </summary>
    public Text LoadingText;

    /// <summary>
    /// Called on start
    /// </summary>
    private void Start()
    {
        if (LoadingText != null)
        {
            // Static text only; the loading popup reports no progress.
            LoadingText.text = Localization.Get("LOADING") + "...";
        }
    }

    /// <summary>
    /// Sets the popup when the popup is appearing
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        // Mirrors the downloading popup: the hint bar is shown while this popup is displayed and
        // hidden when it goes.
        HintBar.Instance.ShowHintBar(false);
        return base.InternalAnimationToDisplay();
    }

    /// <summary>
    /// Sets the popup when the popup is disappearing
    /// </summary>
    protected override IEnumerator InternalAnimationFromDisplay()
    {
        HintBar.Instance.HideHintBar(false);
        return base.InternalAnimationFromDisplay();
    }
}
