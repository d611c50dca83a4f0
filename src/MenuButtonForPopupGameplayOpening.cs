/*
 * Opens the configured popup with a click sound and pauses the game when a TrialController
 * instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonForPopupGameplayOpening : MenuButton
{
    public PopupType popupName;

    protected override void OnValidClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PushPopupOnStackWithName(popupName);

        if (TrialController.Instance != null) {
            TrialController.Instance.PauseGame();
        }
    }

    /// <summary>
    /// Escape also opens the popup, but only while no popup is showing, so it doesn't stack another
    /// on top.
    /// </summary>
    private void Update() {
        if(MenusPopupsManager.Instance.CurrentMenuPopup() == null && Input.GetKeyDown (KeyCode.Escape))
        {
            OnValidClick ();
        }
    }
}
