/*
 * Moves a popup in and out of the popups stack layer and plays its animations. Showing reparents
 * the popup under the stack layer, puts it last so it draws on top, activates it and runs its
 * display coroutine; hiding runs the hide coroutine, deactivates it and reparents it back under
 * this loader. The animating flag, exposed by IsInTransition, is true from the call until the
 * callback fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPopupLoader : MonoBehaviour {
	public delegate void PopupDisplayed();
	public delegate void PopupHidden();

	public PopupType popupName;

	[SerializeField]
	private MenuPopup popup;
	public MenuPopup Popup { get { return popup; } set { popup = value; } }

	private bool animating = false;

	public bool IsInTransition()
	{
		return animating;
	}

	public void AnimatePopupToDisplay(PopupDisplayed callback)
	{
		animating = true;
		StartCoroutine(AnimatePopupToDisplay_Coroutine(callback));
	}

	IEnumerator AnimatePopupToDisplay_Coroutine(PopupDisplayed callback)
	{
		// A null popup only logs an error; the flag is still cleared and the callback still runs.
		if(popup == null)
		{
			Debug.LogError("popup is null");
		}
		else
		{
			popup._transform.SetParent(MenusPopupsManager.Instance.popupsStackLayer);

			popup._transform.SetAsLastSibling();
			popup.gameObject.SetActive (true);

			yield return StartCoroutine(popup.AnimationToDisplay());
		}

		animating = false;

		if (callback != null)
			callback();
	}

	public void BringPopupToFront()
	{
		if(popup != null)
		{
			popup._transform.SetAsLastSibling();
		}
	}

	public void AnimatePopupFromDisplay(PopupHidden callback)
	{
		animating = true;
		StartCoroutine(AnimatePopupFromDisplay_Coroutine(callback));
	}

	IEnumerator AnimatePopupFromDisplay_Coroutine(PopupHidden callback)
	{
		if(popup == null)
		{
			Debug.LogError("popup is null");
		}
		else
		{
			yield return StartCoroutine(popup.AnimationFromDisplay());

			popup.gameObject.SetActive(false);

			popup._transform.SetParent(this.transform);
		}

		animating = false;

		if (callback != null)
			callback();
	}

}
