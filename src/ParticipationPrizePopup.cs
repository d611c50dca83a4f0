/*
 * Shows a participation reward popup that makes visible only the icon matching the reward's type,
 * shows the amount and a localized congratulation text, and hides itself when closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticipationPrizePopup : MonoBehaviour
{
	public Image Coin;
	public Image Gem;
	public Image nGacha;
	public Image sGacha;
	public Image hGacha;
	public Text congrats;
	public Text RewardCount;

	public void ResetPopupTo(TournamentStaticData.ParticipationReward reward)
	{
		// If any of the five icons is unassigned, nothing changes, not even the texts.
		if (Coin != null && Gem != null && nGacha != null && sGacha != null && hGacha != null)
		{
			// Hiding every icon first leaves only the matching one visible; a reward type not
			// listed below leaves all hidden.
			Coin.gameObject.SetActive(false);
			Gem.gameObject.SetActive(false);
			nGacha.gameObject.SetActive(false);
			sGacha.gameObject.SetActive(false);
			hGacha.gameObject.SetActive(false);

			switch (reward.RewardType)
			{
				case RewardType.SoftCurrency:
					Coin.gameObject.SetActive(true);
					break;
				case RewardType.HardCurrency:
					Gem.gameObject.SetActive(true);
					break;
				case RewardType.NormalGacha:
					nGacha.gameObject.SetActive(true);
					break;
				case RewardType.SuperGacha:
					sGacha.gameObject.SetActive(true);
					break;
				case RewardType.HyperGacha:
					hGacha.gameObject.SetActive(true);
					break;
			}
			if(RewardCount != null)
			{
				// An amount of 5 shows as "x5".
				RewardCount.text = string.Format("x{0}", reward.RewardAmount.ToString());
			}

			congrats.text = Localization.Get("participation_congrats");
		}
	}
	public void ClosePopup()
	{
		// Hiding the popup does not reset it; ResetPopupTo never re-activates this object.
		this.gameObject.SetActive (false);
	}
}
