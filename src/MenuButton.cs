/*
 * Base for menu buttons that forwards a pointer click to OnValidClick only when no screen
 * transition is running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class MenuButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (MenusScreensManager.Instance.IsInTransition() == false)
        {
            OnValidClick();
        }
    }

    protected abstract void OnValidClick();
}
