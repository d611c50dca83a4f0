/*
 * Transition popup that plays its TweenForUi forwards when shown and in reverse when hidden,
 * waiting out each animation's duration. animatingTransition makes the hide coroutine wait until
 * the show animation has finished, so the reversed tween does not start over a running one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class MenuPopup_Transition : MenuPopup
{
	public TweenForUi startAnim;
    private bool animatingTransition;

    protected override IEnumerator InternalAnimationToDisplay()
    {
        animatingTransition = true;
        Debug.Log("InternalAnimToDisplay");
		if (startAnim != null)
		{
			
			startAnim.Animate();
			yield return new WaitForSeconds(startAnim.animationDuration);
		}

        yield return null;
        animatingTransition = false;
    }

	protected override IEnumerator InternalAnimationFromDisplay()
	{
        while(animatingTransition)
        {
            yield return null;
        }
		if (startAnim != null)
		{
			startAnim.AnimateReversed();
			yield return new WaitForSeconds(startAnim.animationDuration);
		}

		yield return null;
	}
}
