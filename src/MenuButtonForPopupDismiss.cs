/*
 * Button that plays the default click sound and closes the topmost popup on the stack.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonForPopupDismiss : MenuButton
{
    protected override void OnValidClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PopPopupOnStack();
    }
}
