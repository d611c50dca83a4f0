/*
 * Shows one opponent's first deck card, rank, name and honor-point value, and loads a profile
 * picture when a Facebook id is present. A click stores the opponent in GameDataManager and opens
 * the multiplayer gameplay screen. The selection screen calls SetOpponent repeatedly, and the card
 * object created the first time is reused.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpponentView : MonoBehaviour 
{
    public PlayerData OpponentData;

    public GameObject CardPrefab;
    public RectTransform CardPlaceHolder;
    public Text PlayerName;
    public Text RankText;
    public Text HonorPointsWorth;

    public ImageDownloadable FacebookProfileImageDownloadable;
    public FixedSizeRescaler Rescaler;

    public CollectionDeckCard deckCard;

    public void SetOpponent(PlayerData data)
    {

        OpponentData = data;

        // The card is instantiated only on the first call; later calls only swap its CardData.
        if(deckCard == null)
        {
            GameObject cardObj = Instantiate(CardPrefab) as GameObject;
            CollectionDeckCard card = cardObj.GetComponent<CollectionDeckCard>();
            deckCard = card;
            RectTransform newCardTransform = cardObj.transform as RectTransform;
            newCardTransform.SetParent(CardPlaceHolder, false);
        }

        // Requires the deck to hold at least one card, since only slot 0 is displayed.
        deckCard.CardData = data.Deck.Cards[0];

        // A rank of zero or less is shown as "-".
        if (data.Rank > 0)
        {
            RankText.text = data.Rank.ToString();
        }
        else
        {
            RankText.text = "-";
        }

        PlayerName.text = data.playerName;
        HonorPointsWorth.text = data.HonorPointsWorth.ToString();

        if (Rescaler != null)
        {
            Rescaler.Rescale();
        }

	    if (!string.IsNullOrEmpty(data.FacebookId))
	    {
			Debug.Log("get image url for " + data.FacebookId);
            // Requests a 64x64 picture; the download starts only when the URL callback fires.
            FacebookManager.Instance.GetPictureURL(data.FacebookId, 64, 64,null,
                (string url) =>
	            {
                    Debug.Log("Opponnent image url = " + url);
                    FacebookProfileImageDownloadable.SetDownload(url, data.FacebookId);
	            });

	    }
    }

    public void OnClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Stores the same object taken from the opponent list, so the honor points assigned by
        // SetOpponents travel with it into gameplay.
        GameDataManager.Instance.OpponentData = this.OpponentData;
        Debug.Log("GameDataManager.Instance.OpponentData cards = " + GameDataManager.Instance.OpponentData.Deck.Cards.Count);
        Debug.Log("GameDataManager.Instance.OpponentData honor points = " + GameDataManager.Instance.OpponentData.HonorPointsWorth);
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerGameplay);
    }

}
