/*
 * Fades an overlay image in and out around menu changes with LeanTween on estimated (unscaled)
 * time, so Time.timeScale doesn't slow it. StartAnimation activates the object and fades to
 * opaque; StartReverseAnimation waits for that fade to finish, then fades to transparent and
 * deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GenericMenuTransition : MonoBehaviour {
	public Image ImageToFade;

	public float TransitionDuration = 0.25f;

	private bool animatingTransition;

	public void StartAnimation(System.Action callback = null)
	{
		Debug.Log ("GenericMenuTransition StartAnimation");
		this.gameObject.SetActive (true);
		// Cleared only in the completion callback, which StartReverseAnimation polls each frame.
		animatingTransition = true;
		LeanTween.alpha (ImageToFade.rectTransform, 1.0f, TransitionDuration).setOnComplete ((obj) => {
			animatingTransition = false;
			if (callback != null)
				callback ();
		}).setUseEstimatedTime (true);
	}

	public IEnumerator StartReverseAnimation()
	{
		Debug.Log ("GenericMenuTransition StartReverseAnimation");
		while(animatingTransition){yield return null;}
		LeanTween.alpha (ImageToFade.rectTransform, 0.0f, TransitionDuration).setOnComplete ((obj) => {
			this.gameObject.SetActive(false);
		}).setUseEstimatedTime(true);

	}
}
