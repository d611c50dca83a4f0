/*
 * Invokes an Inspector-assigned click event when a click passes the transition check.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuButtonGeneric : MenuButton {
    public Button.ButtonClickedEvent onValidClick;

    protected override void OnValidClick() {
        onValidClick.Invoke();
    }
}
