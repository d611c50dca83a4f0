/*
 * Plays a click sound and asks the screens manager to open the configured screen, passing whether
 * breadcrumbs should be used.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonForScreenChange : MenuButton
{
    public MenuScreenType nameOfScreenToChangeTo;
    public bool shouldUseBreadcrumbs;

    protected override void OnValidClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

        MenusScreensManager.Instance.OpenScreenWithName(nameOfScreenToChangeTo, shouldUseBreadcrumbs);
    }
}
