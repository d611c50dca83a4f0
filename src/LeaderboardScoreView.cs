/*
 * Renders one leaderboard row from a Score. A card is created once under a placeholder and shows
 * the profile's LeaderCard, and the texts show rank, name and score. Each SetScore call hides the
 * card first and rewrites every text, so a reused row never keeps an earlier score's card.
 */
using UnityEngine;
using UnityEngine.UI;
using Belvinia.Entities;

public class LeaderboardScoreView : MonoBehaviour
{
    public GameObject CardPrefab;
    public RectTransform CardPlaceHolder;
    public Text PlayerName;
    public Text RankText;
    public Text HonorPointsWorth;
    public FixedSizeRescaler Rescaler;

    /// <summary>
    /// Created on the first SetScore call and reused for every later score shown by this row.
    /// </summary>
    private CollectionDeckCard collectionCard;

    public Image PlayerBackGround;

    /// <summary>
    /// Rank shows as "-" when it is null or not positive. The name falls back to profile.name when
    /// the Name property is missing or empty. The background, if assigned, shows only when the rank
    /// equals the cached own score's rank.
    /// </summary>
    public void SetScore(Score data)
    {
        // Init Card if needed
        if (collectionCard == null)
        {
            // The prefab must carry a CollectionDeckCard component, because everything below uses
            // collectionCard.
            GameObject tempGameobject = (GameObject)Instantiate(CardPrefab);
            collectionCard = tempGameobject.GetComponent<CollectionDeckCard>();

            RectTransform tempRectTransform = tempGameobject.transform as RectTransform;
            // Passing false keeps the prefab's local layout rather than its world position.
            tempRectTransform.SetParent(CardPlaceHolder, false);

            if(Rescaler!=null)
            {
                Rescaler.Rescale();
            }
        }

        //Modifying Card
        collectionCard.gameObject.SetActive(false);
        // The card is shown only when the profile properties hold a non-empty LeaderCard string.
        if (data.profile.properties != null)
            if (data.profile.properties.ContainsKey("LeaderCard"))
                if (!string.IsNullOrEmpty((string)data.profile.properties["LeaderCard"]))
                {
                    CardData cardData = new CardData();
                    cardData.LoadFromServerString((string)data.profile.properties["LeaderCard"]);
                    collectionCard.gameObject.SetActive(true);
                    collectionCard.CardData = cardData;
                }

        //Rank
        if (data.rank != null && data.rank > 0)
            RankText.text = data.rank.ToString();
        else
            RankText.text = "-";

        //Name
        if (data.profile.properties != null)
            if (data.profile.properties.ContainsKey("Name"))
                if (!string.IsNullOrEmpty((string)data.profile.properties["Name"]))
                    PlayerName.text = (string)data.profile.properties["Name"];
                else PlayerName.text = data.profile.name;
            else PlayerName.text = data.profile.name;
        else PlayerName.text = data.profile.name;

        //MP para ganar
        HonorPointsWorth.text=data.value.ToString();

        //Player BG
        if (PlayerBackGround != null)
            if(Singleton<GameDataManager>.Instance.MyScore != null && data.rank == Singleton<GameDataManager>.Instance.MyScore.rank)
                PlayerBackGround.gameObject.SetActive(true);
            else PlayerBackGround.gameObject.SetActive(false);
    }
}
