/*
 * Base menu screen with coroutines that wrap overridable show and hide animations, plus Escape
 * handling that returns to the previous screen. Update triggers the back action only when no popup
 * is open and help is neither displayed nor just clicked through the tutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuScreen : MonoBehaviour_CustomBase
{
    public MenuScreenType screenName;

    bool animating = false;
	public List<MenuHelp.GameObjects> ObjectToDisplayInHelp;


	public IEnumerator AnimationToDisplay()
    {
        // A second call during an animation only logs a warning and ends after one frame, unlike
        // MenuPopup, which restarts.
        if (!animating)
        {
            animating = true;
            yield return StartCoroutine(InternalAnimationToDisplay());
            animating = false;
        }
        else
        {
			Debug.LogWarning("Already animating");
			yield return null;
        }
    }

    protected virtual IEnumerator InternalAnimationToDisplay()
    {
        yield return null;
    }

    public IEnumerator AnimationFromDisplay()
    {
        if (!animating)
        {
            animating = true;
            yield return StartCoroutine(InternalAnimationFromDisplay());
            animating = false;
        }
        else
        {
            Debug.LogWarning("Already animating");
			yield return null;
        }
    }

    protected virtual IEnumerator InternalAnimationFromDisplay()
    {
        yield return null;
    }

	/// <summary>
	/// Opens PreviousScreenForBackButton without breadcrumbs, and only if the popups manager allows
	/// back handling.
	/// </summary>
	public virtual void BackButtonClicked()
	{
		if (MenusPopupsManager.Instance.CanComputeMenuBackButton())
		{
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

			MenusScreensManager.Instance.OpenScreenWithName(MenusScreensManager.Instance.PreviousScreenForBackButton, false);
		}
	}

	protected virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && MenusPopupsManager.Instance.CurrentMenuPopup() == null)
		{
			if(HelpManager.Instance == null || (!HelpManager.Instance.IsDisplayingHelp() && !HelpManager.Instance.IsTutoJustClicked))
			{
	            BackButtonClicked();
			}
		}
	}
}
