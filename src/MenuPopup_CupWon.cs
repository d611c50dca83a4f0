/*
 * Shows the popup for a bronze, silver or gold cup and lets the player share it. SetPopup plays a
 * sound, fills the description and title, shows the matching cup object and wires the Notify
 * button to DoPostMessage. It also stores the race name in stageName for the share text used
 * later. DoPostMessage posts a Facebook feed entry only when the tutorial is done and race 1 is
 * unlocked. If the player is not logged in, a loading popup stays open while the login runs, and
 * the post is sent only if the login succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook;
using Belvinia;

public class MenuPopup_CupWon : MenuPopup
{
    public GameObject goldCup;
    public GameObject silverCup;
    public GameObject bronzeCup;

    public Text titleText;
    public Text descText;
    public string stageName;

    public Text ShareButtonText;

    public enum CupPopuptype
    {
        Bronze,
        Silver,
        Gold
    }

    public void SetPopup(CupPopuptype cupType, string raceName)
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.BigAchievement);
        // The child path "Window/Notify Button" must exist; otherwise Find returns null and
        // GetComponent throws.
        Button notify = gameObject.transform.Find("Window/Notify Button").GetComponent<Button>();

        // Kept on the instance because DoPostMessage runs later, on click, and formats the share
        // description with it.
        stageName = raceName;

        if (descText != null)
        {
            descText.text = string.Format(Localization.Get("CONGRATS_CHAMP"), raceName);
        }

        if (ShareButtonText != null)
        {
			// This is the same test DoPostMessage repeats, so the button reads "POST" exactly when
			// a click would share and "OK" when a click does nothing. The && short-circuits, so
			// Races[1] is read only once MaxRaceId is at least 1.
			if (GameDataManager.Instance.PlayerData.TutorialProgression >= (int)PlayerData.TutorialState.Done &&
			    GameDataManager.Instance.PlayerData.MaxRaceId >= 1 && GameDataManager.Instance.Races[1].TimeLeftToUnlock() == TimeSpan.Zero )
			  {
				ShareButtonText.text = Localization.Get("POST");
			  }
			  else
			  {
				  ShareButtonText.text = Localization.Get("OK");
			  }
        }

        // All three cup objects must be assigned; if any is missing, no cup is shown, no title is
        // set and no click listener is added.
        if (goldCup != null && silverCup != null && bronzeCup != null)
        {
            goldCup.SetActive(false);
            silverCup.SetActive(false);
            bronzeCup.SetActive(false);

			// AddListener adds to any existing listeners, so calling SetPopup twice on one
			// instance makes a single click run DoPostMessage twice.
			notify.onClick.AddListener(() => 
			                           {
					DoPostMessage(cupType);
					});

            // For example, Gold shows goldCup and formats the CUP_WON text with the localized GOLD
            // string.
            switch (cupType)
            {
                case CupPopuptype.Gold:
                    goldCup.SetActive(true);
                    if (titleText != null)
                    {
                        titleText.text = String.Format(Localization.Get("CUP_WON"), Localization.Get("GOLD"));
                    }


                    break;

                case CupPopuptype.Silver:
                    silverCup.SetActive(true);
                    if (titleText != null)
                    {
                        titleText.text = String.Format(Localization.Get("CUP_WON"), Localization.Get("SILVER"));
                    }


                    break;

                case CupPopuptype.Bronze:
                    bronzeCup.SetActive(true);
                    if (titleText != null)
                    {
                        titleText.text = String.Format(Localization.Get("CUP_WON"), Localization.Get("BRONZE"));
                    }


                    break;
            }
        }

    }

    private void DoPostMessage(CupPopuptype cupType)
    {
		// The condition is checked again at click time, because progression may have changed since
		// the label was set.
		if (GameDataManager.Instance.PlayerData.TutorialProgression >= (int)PlayerData.TutorialState.Done &&
		    GameDataManager.Instance.PlayerData.MaxRaceId >= 1 && GameDataManager.Instance.Races[1].TimeLeftToUnlock() == TimeSpan.Zero )
        {
            string linkName = string.Empty;
            string caption = string.Empty;
            string description = string.Empty;
            string imageUrl = string.Empty;
            switch (cupType)
            {
                case CupPopuptype.Gold:
                    linkName = Localization.Get("share_cup_won_gold_linkname");
                    caption = Localization.Get("share_cup_won_gold_caption");
                    description = Localization.Get("share_cup_won_gold_desc");
                    imageUrl = Localization.Get("share_cup_won_gold_pictureURL");
                    break;
                case CupPopuptype.Silver:
                    linkName = Localization.Get("share_cup_won_silver_linkname");
                    caption = Localization.Get("share_cup_won_silver_caption");
                    description = Localization.Get("share_cup_won_silver_desc");
                    imageUrl = Localization.Get("share_cup_won_silver_pictureURL");
                    break;
                case CupPopuptype.Bronze:
                    linkName = Localization.Get("share_cup_won_bronze_linkname");
                    caption = Localization.Get("share_cup_won_bronze_caption");
                    description = Localization.Get("share_cup_won_bronze_desc");
                    imageUrl = Localization.Get("share_cup_won_bronze_pictureURL");
                    break;
            }


            // The localized description is a format string whose {0} is filled with the stored
            // stage name.
            description = String.Format(description, stageName);

            // The callback logs the result and sends the fb_share analytics event with
            // where=cup_won for whatever result comes back.
            FacebookDelegate onPostFinished = (FBResult result) =>
            {
                Debug.Log("post finished... " + result.ToString() );
                AnalyticsEvent
                    .Create("fb_share")
                    .SetParam("where", "cup_won")
                    .Send();
            };
            // If Facebook is enabled and the player is logged in, the post goes out directly.
            if (BelviniaManager.Instance.FacebookEnabled && FacebookManager.Instance.IsLoggedIn)
            {
                FacebookManager.Instance.PostFeed(linkName, caption, description, imageUrl, onPostFinished);
            }
            else
            {
                // Both login callbacks pop the loading popup; only the success callback goes on to
                // post.
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                BelviniaManager.Instance.EnableFacebookLogin(() =>
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        FacebookManager.Instance.PostFeed(linkName, caption, description, imageUrl, onPostFinished);
                    }, 
                    () => 
                    { 
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading); 
                    });
            }
        }
    }
}
