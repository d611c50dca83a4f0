/*
 * Switches the race selection screen among three top bars: trophies, unlock and locked.
 * ChangeBarToMode plays the forward tween on the bar that matches the requested state and the
 * reversed tween on the other two. It does nothing when the state equals the last one requested.
 */
using UnityEngine;

public class RaceSelectionTopBarController : MonoBehaviour
{
    public enum RaceSelectionTopBarState
    {
        FirstInit,
        RaceLocked,
        RaceUnlocking,
        RaceUnlocked,
    };

    public GameObject TrophyBar;
    public GameObject UnlockBar;
    public GameObject LockedBar;

    /// <summary>
    /// Starts at FirstInit so the first RaceLocked, RaceUnlocking or RaceUnlocked request always
    /// animates.
    /// </summary>
    RaceSelectionTopBarState previousState = RaceSelectionTopBarState.FirstInit;


    TweenForUi trophyBarTween;
    TweenForUi unlockBarTween;
    TweenForUi lockedBarTween;

    public void ChangeBarToMode(RaceSelectionTopBarState newState)
    {
        // Tweens are fetched on the first call, so each bar object needs a TweenForUi component.
        if (trophyBarTween == null)
        {
            trophyBarTween = TrophyBar.GetComponent<TweenForUi>();
        }

        if (unlockBarTween == null)
        {
            unlockBarTween = UnlockBar.GetComponent<TweenForUi>();
        }

        if (lockedBarTween == null)
        {
            lockedBarTween = LockedBar.GetComponent<TweenForUi>();
        }

        if (newState != previousState)
        {
            switch (newState)
            {
                case RaceSelectionTopBarState.FirstInit:
                    Debug.LogWarning("Should not be here");
                    break;
                case RaceSelectionTopBarState.RaceLocked:
                    lockedBarTween.Animate();
                    trophyBarTween.AnimateReversed();
                    unlockBarTween.AnimateReversed();
                    break;
                case RaceSelectionTopBarState.RaceUnlocking:
                    lockedBarTween.AnimateReversed();
                    trophyBarTween.AnimateReversed();
                    unlockBarTween.Animate();
                    break;
                case RaceSelectionTopBarState.RaceUnlocked:
                    lockedBarTween.AnimateReversed();
                    trophyBarTween.Animate();
                    unlockBarTween.AnimateReversed();
                    break;
            }

            // Also recorded for FirstInit, which only logs a warning.
            previousState = newState;
        }
    }

    /// <summary>
    /// Deactivates two bars without changing previousState, so a later request for the same state
    /// plays no tween.
    /// </summary>
    public void Disable()
    {
        UnlockBar.SetActive(false);
        TrophyBar.SetActive(false);
    }
}
