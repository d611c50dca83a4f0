/*
 * Screen-change button that first pushes the Transition popup, waits half a second, then opens the
 * target screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuButtonForScreenChangeWithTransition : MenuButtonForScreenChange
{
    Coroutine transitionCoroutine = null;

    /// <summary>
    /// Repeat clicks are ignored once a transition coroutine has started, because the handle is not
    /// reset afterwards.
    /// </summary>
    protected override void OnValidClick()
    {
        if (transitionCoroutine == null)
        {
            transitionCoroutine = StartCoroutine(TransitionBeforeScreenChange());
        }
    }

    IEnumerator TransitionBeforeScreenChange()
    {
        yield return null;
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Transition);
        yield return new WaitForSeconds(0.5f);
        MenusScreensManager.Instance.OpenScreenWithName(nameOfScreenToChangeTo, shouldUseBreadcrumbs);
        yield return null;
    }
}
