/*
 * Shows one participation milestone reward: an icon chosen by reward type, the amount as "xN" and
 * the participation count needed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticipationRewardView : MonoBehaviour
{
    public Image goldImage;

    public Image normalGacha;
    public Image superGacha;
    public Image hyperGacha;
    public Image gem;

    public Text RewardAmountText;
    public Text ParticipationNeeded;

    public void SetReward(TournamentStaticData.ParticipationReward reward)
    {
        // Icons are only switched on here, never off. A type not listed falls back to the gold
        // icon.
        switch (reward.RewardType)
        {
            case RewardType.SoftCurrency:
                goldImage.gameObject.SetActive(true);
                break;
            case RewardType.NormalGacha:
                normalGacha.gameObject.SetActive(true);
                break;
            case RewardType.SuperGacha:
                superGacha.gameObject.SetActive(true);
                break;
            case RewardType.HyperGacha:
                hyperGacha.gameObject.SetActive(true);
                break;
            case RewardType.HardCurrency:
                gem.gameObject.SetActive(true);
                break;
            default:
                goldImage.gameObject.SetActive(true);
                Debug.Log("Nothing to do here !");
                break;
        }
        // An amount of 50 shows "x50".
        RewardAmountText.text = "x" + reward.RewardAmount.ToString();
        ParticipationNeeded.text = reward.ParticipationNumber.ToString();
    }
}
