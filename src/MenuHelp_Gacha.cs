/*
 * Gacha-screen help that pauses the tutorial when the normal gacha stack is clicked and resumes it
 * after a drawn card is validated.
 */
using UnityEngine;

public class MenuHelp_Gacha : MenuHelp
{
    /// <summary>
    /// Subscribes only if the gacha screen instance exists at Awake; OnDestroy removes the same two
    /// handlers.
    /// </summary>
    private void Awake()
    {
        if (MenuScreen_Gacha.instance != null)
        {
            MenuScreen_Gacha.instance.onCardDrawedValidation += ResumeTutoAfterAnimation;
            MenuScreen_Gacha.instance.gachaNormal.onGachaStackClicked += PauseBeforeAnimation;
        }
    }

    private void ResumeTutoAfterAnimation()
    {
        HelpManager.Instance.ResumeHelp();
    }
    private void PauseBeforeAnimation()
    {
        HelpManager.Instance.TutoClicked();
        HelpManager.Instance.Pausehelp();
    }
    private void OnDestroy()
    {
		if (MenuScreen_Gacha.instance != null)
		{
            MenuScreen_Gacha.instance.onCardDrawedValidation -= ResumeTutoAfterAnimation;
        	MenuScreen_Gacha.instance.gachaNormal.onGachaStackClicked -= PauseBeforeAnimation;
		}
    }
}
