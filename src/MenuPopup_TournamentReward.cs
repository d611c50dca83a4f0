/*
 * End-of-tournament popup that shows the player's final rank and prize, and lets them claim the
 * prize or share the result. SetReward picks one of four displays: reward not claimable yet, no
 * participation, participation with no prize, or a prize. A prize is shown either as a sprite or
 * as a card instantiated from CardPrefab. SetReward stores reward and hasBeenRewarded for
 * OkClicked, which claims a stored reward through GiveReward and then erases the old tournament
 * record through ResetOldTournament, or erases the record directly when there is no reward. A
 * loading popup is pushed first and popped in each completion and failure callback before this
 * popup closes.
 */
using UnityEngine;
using Belvinia.Entities;
using UnityEngine.UI;
using Facebook;

public class MenuPopup_TournamentReward : MenuPopup
{
	public Text ResultText;

	public Text RewardText;
	public Text RewardCountText;

	public Image	TournamentImage;
	public ImageDownloadable TournamentImageDownloadable;

	public GameObject ShareButton;
	public GameObject PlayButton;

	public Image RewardImage;
	public Sprite SoftCurrencyReward;
	public Sprite HardCurrencyReward;
	public Sprite NormalGachaReward;
	public Sprite SuperGachaReward;
	public Sprite HyperGachaReward;

	public GameObject CardPrefab;
	public Transform CardPlaceHolder;

	/// <summary>
	/// Reused across calls: it is created under CardPlaceHolder only the first time a card reward
	/// is shown, then reactivated and refilled.
	/// </summary>
	public GameObject CardObject;

	private TournamentStaticData.PrizeReward reward;
	/// <summary>
	/// When true, OkClicked shows a loader and settles the result with GameDataManager instead of
	/// just closing.
	/// </summary>
	private bool hasBeenRewarded;


	/// <summary>
	/// Fills the end-of-tournament popup; when the reward cannot be claimed yet, reward and
	/// hasBeenRewarded are cleared, so OkClicked only closes the popup.
	/// </summary>
	public void SetReward(TournamentStaticData.PrizeReward reward, bool hasBeenRewarded, bool rewardCanBeClaimed = true)
	{
		TournamentStaticData tournamentData = GameDataManager.Instance.OldTournament;
		// The tournament image download starts whichever display is chosen below.
		if (tournamentData != null && TournamentImageDownloadable != null)
		{
			string tournamentImageUrl = "http://static.example/images/tournaments/" + tournamentData.ImageId + ".png";
			TournamentImageDownloadable.SetDownload(tournamentImageUrl, tournamentData.ImageId);
		}

		if (rewardCanBeClaimed)
		{
			this.reward = reward;
			this.hasBeenRewarded = hasBeenRewarded;
			if (this.hasBeenRewarded)
			{
				// A null reward for a rewarded player means no prize, so the popup shows the rank
				// and no-reward text and offers Play instead of Share.
				if (reward == null)
				{
					ResultText.text = string.Format(Localization.Get("TOURNAMENT_OVER"), GameDataManager.Instance.OldTournament.Name) + "\n" +
						 string.Format(Localization.Get("FINAL_RANK"), GameDataManager.Instance.MyOldScore.rank.ToString()) + "\n\n" +
						  Localization.Get("TOURNAMENT_NO_REWARD");

					ShareButton.SetActive(false);
					PlayButton.SetActive(true);

					ResultText.gameObject.SetActive(true);
					RewardImage.gameObject.SetActive(false);
					RewardText.gameObject.SetActive(false);
					RewardCountText.gameObject.SetActive(false);
				}
				else
				{
					RewardImage.gameObject.SetActive(true);
					RewardCountText.gameObject.SetActive(false);
					// Hidden first so a card from an earlier call does not show alongside a
					// currency or gacha reward.
					if (CardObject != null)
						CardObject.SetActive(false);

					switch (reward.RewardType)
					{
						case RewardType.Card:
							if (CardObject == null)
							{
								CardObject = Instantiate(CardPrefab);
								CardObject.transform.SetParent(CardPlaceHolder, false);
							}
							CardObject.SetActive(true);
							// The card shows the static card data looked up by the reward's
							// CardId, and the generic reward image is hidden in favour of the
							// card.
							CardObject.GetComponent<CollectionCard>().CardData = new CardData(GameDataManager.Instance.GetCardStaticDataFromSerialNumber(reward.CardId));
							RewardImage.gameObject.SetActive(false);
							break;
						case RewardType.HardCurrency:
							RewardImage.sprite = HardCurrencyReward;
							break;
						case RewardType.SoftCurrency:
							RewardImage.sprite = SoftCurrencyReward;
							break;
						case RewardType.HyperGacha:
							RewardImage.sprite = HyperGachaReward;
							break;
						case RewardType.SuperGacha:
							RewardImage.sprite = SuperGachaReward;
							break;
						case RewardType.NormalGacha:
							RewardImage.sprite = NormalGachaReward;
							break;
						case RewardType.None:
							Debug.LogWarning("Should not be here");
							break;
					}

					ResultText.gameObject.SetActive(false);
					RewardText.gameObject.SetActive(true);
					// The count label appears only for positive amounts; for example, 50 gives
					// "50x". It was hidden above, so a zero amount leaves it hidden.
					if (reward.RewardAmount > 0)
					{
						RewardCountText.text = reward.RewardAmount.ToString() + "x";
						RewardCountText.gameObject.SetActive(true);
					}
					RewardText.text = string.Format(Localization.Get("TOURNAMENT_OVER"), GameDataManager.Instance.OldTournament.Name) + "\n" +
						 string.Format(Localization.Get("FINAL_RANK"), GameDataManager.Instance.MyOldScore.rank.ToString()) + "\n\n" + 
						  Localization.Get("TOURNAMENT_REWARD");

					ShareButton.SetActive(true);
					PlayButton.SetActive(false);
				}
			}
			else
			{
				ResultText.text = string.Format(Localization.Get("TOURNAMENT_OVER"), GameDataManager.Instance.OldTournament.Name) + "\n\n" +
					 Localization.Get("TOURNAMENT_NO_PARTICIPATION");

				ShareButton.SetActive(false);
				PlayButton.SetActive(true);

				ResultText.gameObject.SetActive(true);
				RewardImage.gameObject.SetActive(false);
				RewardText.gameObject.SetActive(false);
				RewardCountText.gameObject.SetActive(false);

				if (CardObject != null)
					CardObject.SetActive(false);
			}
		}
		else
		{
			this.reward = null;
			this.hasBeenRewarded = false;
			ResultText.text = string.Format(Localization.Get("TOURNAMENT_REWARD_LATER"), GameDataManager.Instance.OldTournament.Name);

			ShareButton.SetActive(false);
			PlayButton.SetActive(true);

			ResultText.gameObject.SetActive(true);
			RewardImage.gameObject.SetActive(false);
			RewardText.gameObject.SetActive(false);
			RewardCountText.gameObject.SetActive(false);

			if (CardObject != null)
				CardObject.SetActive(false);
		}
	}

	public void OkClicked()
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);

		if (hasBeenRewarded)
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
			if (reward != null)
			{
				GiveReward();
			}
			else
			{
				ResetOldTournament();
			}
		}
		else
		{
			// Without a result to settle, nothing is sent and the popup simply closes.
			MenusPopupsManager.Instance.PopPopupOnStack();	
		}
	}

	void ResetOldTournament()
	{
		// Whichever callback runs, the loading popup is removed first and then this popup.
		GameDataManager.Instance.EraseOldTournamentInfo(delegate ()
		{
			MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
			MenusPopupsManager.Instance.PopPopupOnStack();
		}, delegate ()
		{
			MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
			MenusPopupsManager.Instance.PopPopupOnStack();
		});
	}

	void GiveReward()
	{
		// On success the old tournament record is erased next; on failure the record is kept and
		// both popups close.
		GameDataManager.Instance.ClaimReward(reward.RewardType, reward.RewardAmount, reward.CardId, GameDataManager.Instance.OldTournament.LeaderboardTag, delegate ()
		{
			ResetOldTournament();
		}, delegate ()
		{
			MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
			MenusPopupsManager.Instance.PopPopupOnStack();
		});
	}

	public void ShareAndMailBoxClick()
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);

		string linkName = Localization.Get("share_end_of_tournament_linkname");
		string caption = Localization.Get("share_end_of_tournament_caption");
		string description = Localization.Get("share_end_of_tournament_description");
		string imageUrl = Localization.Get("share_end_of_tournament_pictureURL");

		// The description template takes the final rank as {0} and the tournament name as {1}.
		description = string.Format(description, GameDataManager.Instance.MyOldScore.rank.ToString(), GameDataManager.Instance.OldTournament.Name);

		// Runs when a post completes; it logs the result and sends an fb_share analytics event
		// with tournament_reward as its source.
		FacebookDelegate onPostFinished = delegate (FBResult result)
		{
			Debug.Log("post finished... " + result);
			AnalyticsEvent.Create("fb_share")
						  .SetParam("where", "tournament_reward")
						  .Send();

		};
		// If sharing is off or the user is logged out, login is requested behind a loader. The
		// post is made only if login succeeds; on failure, only the loader closes.
		if (BelviniaManager.Instance.FacebookEnabled && FacebookManager.Instance.IsLoggedIn)
		{
			FacebookManager.Instance.PostFeed(linkName, caption, description, imageUrl, onPostFinished);
		}
		else
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
			BelviniaManager.Instance.EnableFacebookLogin(delegate ()
			{
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
				FacebookManager.Instance.PostFeed(linkName, caption, description, imageUrl, onPostFinished);
			}, delegate ()
			{
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
			});
		}
	}
}
