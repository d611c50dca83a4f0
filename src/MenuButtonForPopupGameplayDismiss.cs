/*
 * Closes the topmost popup with a click sound, then unpauses the game if a TrialController
 * instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonForPopupGameplayDismiss : MenuButton
{
    protected override void OnValidClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PopPopupOnStack();

        if (TrialController.Instance != null) {
            TrialController.Instance.UnPauseGame();
        }
    }
}
