/*
 * Shows one stage in the carousel. SetLane fills in its number, name, stars, locked state, cup and
 * a friend picture from a StageData, and the controller calls PlayFocusAnimation and
 * PlayLosingFocusAnimation as the carousel stops and starts. All three share the TweenForUi on the
 * shining effect, which whichever of them runs first fetches and caches, and SetLane resets it to
 * its start. Start only logs missing references, and disabling the lane hides the shining effect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Binds StageData with interactive graphical components of the stage selection lane.
/// </summary>
public class StageSelectionLane : MonoBehaviour
{

	public GameObject stars, lockedItems;


    public Image friendImage;

	public Image shiningEffect;

    public List<Image> starsFull = new List<Image>(5);

	public MultipleImageFiller Stars;

    public Text stageName;

    public Text stageID;

	public Text starsToUnlockText;

    public ImageDownloadable FriendImageDownloadable;
    /// <summary>
    /// Holds the Locked value of the last StageData passed to SetLane, and is true until a lane is
    /// set.
    /// </summary>
    bool locked = true;

    public Image CupImage;

    /// <summary>
    /// Chosen by the player's rank on the stage: 1 gives gold, 2 silver and 3 bronze.
    /// </summary>
    public Sprite GoldCup, SilverCup, BronzeCup;

	int starsScored;

	/// <summary>
	/// Cached TweenForUi from the shining effect; each method that uses it fetches it first if it
	/// is still null.
	/// </summary>
	TweenForUi tween;

	/// <summary>
	/// Only reports unassigned references; nothing is disabled or replaced here.
	/// </summary>
	void Start()
	{
		if(stars == null)
		{
			Debug.Log("StageSelectionLane : stars == null");
		}
		if(lockedItems == null)
		{
			Debug.Log("StageSelectionLane : lockedItems == null");
		}
		if(friendImage == null)
		{
			Debug.Log("StageSelectionLane : friendImage == null");
		}
		if(shiningEffect == null)
		{
			Debug.Log("StageSelectionLane : shining == null");
		}
		if(stageName == null)
		{
			Debug.Log("StageSelectionLane : stageName == null");
		}
		if(stageID == null)
		{
			Debug.Log("StageSelectionLane : stageID == null");
		}
		if(starsToUnlockText == null)
		{
			Debug.Log("StageSelectionLane : starsToUnlockText == null");
		}
	}

	public void SetLane(StageData info)
	{
        // Uses the localized STAGE format with the stage number; an unlocked stage that shows a
        // cup replaces this with the number followed by a period.
        stageID.text = string.Format( Localization.Get("STAGE"), info.StageStaticData.StageNumber.ToString());
		stageName.text =  Localization.Get(info.StageStaticData.StageName);
       

		locked = info.Locked;

        if (locked)
        {
			//Lock setting
            stars.SetActive(false);
            lockedItems.SetActive(true);
			stageName.enabled = false;
            // Shows the stars needed to unlock the stage, such as x12 for 12.
            starsToUnlockText.text = "x" + info.StageStaticData.StarsToUnlock;
			CupImage.gameObject.SetActive(false);
        }
        else
        {
			//Unlocked stage setting
            stars.SetActive(true);
			lockedItems.SetActive(false);
			stageName.enabled = true;
			// The star fill comes from the player's fractional star count for this stage.
			Stars.SetFillAmount(Singleton<GameDataManager>.Instance.PlayerData.StarsForStage_Float(info.StageStaticData.Id));


            stageID.text = info.StageStaticData.StageNumber.ToString() + ".";

            CupImage.gameObject.SetActive(true);

			Singleton<GameDataManager>.Instance.PlayerData.GetLeaderboardDataForTrial(info.StageStaticData.Id);
			var stageResult = Singleton<GameDataManager>.Instance.PlayerData.GetDataForTrial(info.StageStaticData.Id);
			int rank = stageResult.playerRank;

			// Any rank other than 1, 2 or 3 hides the cup and restores the full localized stage
			// label set earlier.
			switch (rank)
            {
                case 1:
                    CupImage.sprite = GoldCup;
                    break;
                case 2:
                    CupImage.sprite = SilverCup;
                    break;
                case 3:
                    CupImage.sprite = BronzeCup;
                    break;
                default:
                    CupImage.gameObject.SetActive(false);
                    stageID.text = string.Format(Localization.Get("STAGE"), info.StageStaticData.StageNumber.ToString());
                    break;
            }

        }

		// Setting Friends


		if (info.Friends == null || info.Friends.Count == 0)
		{
			friendImage.enabled = false;
			FriendImageDownloadable.SetDownload(string.Empty, string.Empty);
		}
		else
		{
			friendImage.enabled = true;
			// Random.Range with ints excludes its upper bound, so with 3 friends the index is 0, 1
			// or 2, and each SetLane call may pick a different friend.
			int index = Random.Range(0, info.Friends.Count);

			FriendImageDownloadable.SetDownload(Singleton<FacebookManager>.Instance.GetFriendPictureURL(info.Friends[index].FacebookId),info.Friends[index].FacebookId);
		}

		if(tween == null)
		{
			tween = shiningEffect.gameObject.GetComponent<TweenForUi>();
		}
		// Resets the shine to its start, so a newly filled lane begins from the tween's initial
		// state until PlayFocusAnimation runs.
		tween.SetAtStart();
    }

	internal void PlayFocusAnimation() 
	{
		
		if(tween == null)
		{
			tween = shiningEffect.gameObject.GetComponent<TweenForUi>();
		}
		tween.Animate();
	}

	internal void PlayLosingFocusAnimation ()
	{
		if(tween == null)
		{
			tween = shiningEffect.gameObject.GetComponent<TweenForUi>();
		}
		tween.AnimateReversed();
	}

	private void OnDisable()
	{
		// Hides the shining effect object whenever the lane is disabled.
		shiningEffect.gameObject.SetActive(false);
    }
}
