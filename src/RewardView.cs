/*
 * Fills one rank prize row. A card prize gets a card view spawned under the placeholder and a
 * label with its name and amount. Other types get an "xN" label and their icon. The row also shows
 * the rank range it covers.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardView : MonoBehaviour
{
    public GameObject CardPrefab;
    public RectTransform CardPlaceHolder;
    
    public Image Coin;
    public Image Gem;
    public Image nGacha;
    public Image sGacha;
    public Image hGacha;
    public Text PrizeName;
    public Text RanksText;

    public void SetReward(TournamentStaticData.PrizeReward reward)
    {
        switch(reward.RewardType)
        {
            case RewardType.Card:
                // The card view gets a fresh CardData built from the static data found by the
                // prize's CardId.
                GameObject newCard = GameObject.Instantiate(CardPrefab);
                CollectionDeckCard cardScript = newCard.GetComponent<CollectionDeckCard>();
                CardData tempCard = new CardData(Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(reward.CardId));
                cardScript.CardData = tempCard;

                RectTransform rectTransform = newCard.transform as RectTransform;
                // Parented with worldPositionStays false, so the card keeps its prefab layout
                // relative to the placeholder.
                rectTransform.SetParent(CardPlaceHolder, false);
               
                PrizeName.text = string.Format("{0} x{1}", cardScript.CardData.CardName,reward.RewardAmount.ToString());

                break;
            case RewardType.SoftCurrency:
                PrizeName.text = string.Format("x{0}", reward.RewardAmount.ToString());
                // Each icon is optional; an unassigned one is skipped while the label is still
                // set.
                if(Coin != null)
                    Coin.gameObject.SetActive(true);
                break;
            case RewardType.HardCurrency:
                PrizeName.text = string.Format("x{0}", reward.RewardAmount.ToString());
                if(Gem != null)
                    Gem.gameObject.SetActive(true);
                break;
            case RewardType.NormalGacha:
                PrizeName.text = string.Format("x{0}", reward.RewardAmount.ToString());
                if(nGacha != null)
                    nGacha.gameObject.SetActive(true);
                break;
            case RewardType.SuperGacha:
                PrizeName.text = string.Format("x{0}", reward.RewardAmount.ToString());
                if(sGacha != null)
                    sGacha.gameObject.SetActive(true);
                break;
            case RewardType.HyperGacha:
                PrizeName.text = string.Format("x{0}", reward.RewardAmount.ToString());
                if(hGacha != null)
                    hGacha.gameObject.SetActive(true);
                break;
            // Unlisted types leave the prize label and all icons as they were.
            default:
                break;
        }
        // HigherRank 1 and LowerRank 3 show "1-3".
        RanksText.text = string.Format("{0}-{1}", reward.HigherRank.ToString(), reward.LowerRank.ToString());
    }
}
