/*
 * A race-selection button that invokes its inspector click event before the base screen-change
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton_RaceSelection : MenuButtonForScreenChangeWithTransition
{
    public Button.ButtonClickedEvent OnCLick;

    protected override void OnValidClick()
    {
        OnCLick.Invoke();
        base.OnValidClick();
    }

}
