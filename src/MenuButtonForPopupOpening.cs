/*
 * Plays the default click sound and pushes the popup chosen in popupName onto the popup stack.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonForPopupOpening : MenuButton
{
    public PopupType popupName;

    protected override void OnValidClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PushPopupOnStackWithName(popupName);
    }
}
