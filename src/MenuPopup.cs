/*
 * Base popup whose show and hide coroutines wrap overridable animation steps that subclasses
 * replace. An animating flag guards against overlapping runs, and animToDisplayDone makes a hide
 * wait until the show has finished. ClosePopup and the Escape handler ComputeBackButton pop the
 * popup stack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuPopup : MonoBehaviour_CustomBase
{
	public PopupType popupName;
	/// <summary>
	/// Reset to zero whenever hiding starts.
	/// </summary>
	public int PopupCount = 0;
	public bool Stackable =false;
	bool animating = false;
	bool animToDisplayDone = false;

	public IEnumerator AnimationToDisplay()
	{
		if(!animating)
		{
			animating = true;
			yield return StartCoroutine(InternalAnimationToDisplay());
			animating = false;
		}
		else
		{
			// When a run is already active, all coroutines are stopped and the display is started
			// again.
			Debug.LogWarning("Already animating");
			CancelAnimations();
			yield return StartCoroutine(AnimationToDisplay());
			yield return null;
		}
		animToDisplayDone = true;
	}

	protected virtual IEnumerator InternalAnimationToDisplay()
	{
		yield return null;
	}


	public IEnumerator AnimationFromDisplay()
	{
		PopupCount = 0;
		while(!animToDisplayDone)
		{
			yield return null;
		}
		if(!animating)
		{
			animating = true;
			yield return StartCoroutine(InternalAnimationFromDisplay());
			animating = false;
		}
		else
		{
			Debug.LogWarning("Already animating");
			CancelAnimations();
			yield return StartCoroutine(AnimationFromDisplay());
			yield return null;
		}
		animToDisplayDone = false;
	}

	protected virtual IEnumerator InternalAnimationFromDisplay()
	{
		yield return null;
	}

	/// <summary>
	/// Marking display as done lets a waiting AnimationFromDisplay continue.
	/// </summary>
	public void CancelAnimations()
	{
		StopAllCoroutines();
		animating = false;
		animToDisplayDone = true;
	}

	public virtual void ClosePopup()
	{
		MenusPopupsManager.Instance.PopPopupOnStack();
	}

	protected void ComputeBackButton()
	{
		if(Input.GetKeyDown (KeyCode.Escape))
		{
			// Escape is ignored while help is displayed.
			if(HelpManager.Instance == null || !HelpManager.Instance.IsDisplayingHelp())
			{
				Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
				ClosePopup();
			}
		}
	}
}
