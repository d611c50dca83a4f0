/*
 * Renders one race card in the carousel. SetLane fills the name, star score and progress bar,
 * picks a random friend picture, and chooses among three visual states: counting down, locked or
 * open. The two focus methods play the shining tween forward or reversed. Start only logs an error
 * for each missing serialized reference.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public class RaceSelectionLane : MonoBehaviour
{
    public Text raceName;
    public Text maxScore;
    public Text score;
    public Text ClockTimer;
    public Image progressBar;
    public Image friendProfilePicture;
    public Image shiningEffect;
    public GameObject locker;
    public GameObject centerElement;
    public GameObject lockedItems;
    public ImageDownloadable FriendProfilePictureDownloadable;

    /// <summary>
    /// Fetched on the first focus or losing-focus call and reused after that.
    /// </summary>
    TweenForUi shiningEffectTween;

    void Start()
    {
        if (this.name == null)
            Debug.LogError("RaceSelectionLane Prefab : lane == null");

        if (maxScore == null)
            Debug.LogError("RaceSelectionLane Prefab : maxScore == null");

        if (score == null)
            Debug.LogError("RaceSelectionLane Prefab : score == null");

        if (progressBar == null)
            Debug.LogError("RaceSelectionLane Prefab : progressBar == null");

        if (friendProfilePicture == null)
            Debug.LogError("RaceSelectionLane Prefab : friendProfilePicture == null");

        if (locker == null)
            Debug.LogError("RaceSelectionLane Prefab : locker == null");

        if (lockedItems == null)
            Debug.LogError("RaceSelectionLane Prefab : lockedItems == null");

        if (centerElement == null)
            Debug.LogError("RaceSelectionLane Prefab : centerElement == null");

        if (shiningEffect == null)
            Debug.LogError("RaceSelectionLane Prefab : shinningEffect == null");
    }

    public void SetLane(RaceData data)
    {
        if (data != null)
        {
            raceName.text = Localization.Get(data.RaceStaticData.RaceName.ToString());

            score.text = data.EarnedStars.ToString();
            maxScore.text = "/" + data.TotalStars.ToString();

            // Float division gives the filled fraction: 12 of 48 stars sets anchorMax.x to 0.25.
            float percentage = (float)data.EarnedStars / (float)data.TotalStars;
            progressBar.rectTransform.anchorMax = new Vector2(percentage, 1);

            if (data.Friends == null || data.Friends.Count == 0)
            {
                friendProfilePicture.enabled = false;
                // With no friends, the picture is hidden and the download gets empty strings.
                FriendProfilePictureDownloadable.SetDownload(String.Empty, string.Empty);
            }
            else
            {
                friendProfilePicture.enabled = true;

                // The integer upper bound is exclusive, so any index from 0 to Count - 1 can be
                // picked, and a fresh pick is made on each SetLane.
                int randomNumber = UnityEngine.Random.Range(0, data.Friends.Count);

                FriendProfilePictureDownloadable.SetDownload(Singleton<FacebookManager>.Instance.GetFriendPictureURL(data.Friends[randomNumber].FacebookId),
                                              data.Friends[randomNumber].FacebookId);
            }

            // Remaining wait time takes priority over the locked flag.
            if (data.TimeLeftToUnlock() != TimeSpan.Zero)
            {
                // Whole days plus one, truncated, so 2.3 days shows 3, followed by the lower-cased
                // first letter of the localized DAY word.
                ClockTimer.text = (int)(data.TimeLeftToUnlock().TotalDays + 1) + Localization.Get("DAY").Substring(0, 1).ToLower();
                locker.SetActive(false);
                lockedItems.SetActive(true);
                // The countdown group is snapped to its tween's end and the locker is hidden, so
                // nothing animates here.
                lockedItems.GetComponent<TweenForUi>().SetAtEnd();
                centerElement.SetActive(false);
            }
            else
            {
                // With no time left, a locked race shows the locker at its tween's end and resets
                // locked items to the start; an open race shows only the centre element.
                if (data.Locked)
                {
                    locker.SetActive(true);
                    locker.GetComponent<TweenForUi>().SetAtEnd();
                    lockedItems.SetActive(false);
                    lockedItems.GetComponent<TweenForUi>().SetAtStart();
                    centerElement.SetActive(false);
                }
                else
                {
                    locker.SetActive(false);
                    lockedItems.SetActive(false);
                    centerElement.SetActive(true);
                }
            }
        }
        else
        {
            Debug.LogWarning("data == null in SetLane");
        }
    }

    public void SetLane(string raceName, int progress, int maxProgress, RaceSelectionFriendInfo friend = null)
    {

    }

    internal void PlayFocusAnimation()
    {
        if (shiningEffectTween == null)
        {
            shiningEffectTween = shiningEffect.gameObject.GetComponent<TweenForUi>();
        }

        shiningEffectTween.Animate();
    }

    internal void PlayLosingFocusAnimation()
    {
        if (shiningEffectTween == null)
        {
            shiningEffectTween = shiningEffect.gameObject.GetComponent<TweenForUi>();
        }

        shiningEffectTween.AnimateReversed();
    }

    void OnDisable()
    {
        // Hides the shining effect whenever the lane is disabled.
        shiningEffect.gameObject.SetActive(false);
    }
}
