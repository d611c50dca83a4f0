/*
 * Shows one card in a detail popup. SetPopupCardDetailed creates the animated card from
 * DetailedCardPrefab the first time it runs and reuses it afterwards, gives the card and the info
 * box the same card data, and sets the card's height and scale for the current screen ratio. The
 * hide animation deactivates the card, clears its sprite and asks Unity to unload unused assets.
 * SetPopupCardDetailed must have created the card before the popup is hidden, because the hide
 * step dereferences DetailedCard without a null check.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Specific part of the PopupCardDetail script
/// </summary>
public class MenuPopup_CardDetail : MenuPopup 
{
    public GameObject DetailedCardPrefab;                ///< Card prefab with animation
    public DetailViewCardInfoBox DetailedInfoBox;        ///< Infobox with card characteristics
    private DetailCollectionCard DetailedCard;           ///< Card with animation

    /// <summary>
    /// Each ratio has a position and scale pair, but only the y of the position is read; the card
    /// keeps the x of its current local position.
    /// </summary>
    private Vector2 detailPosition_3_4 = new Vector2(0,175);
    private float detailScale_3_4 = 1f;

    private Vector2 detailPosition_9_16 = new Vector2(0, 220);
    private float detailScale_9_16 = 1.5f;

    private Vector2 detailPosition_10_16 = new Vector2(0, 190);
    private float detailScale_10_16 = 1.3f;


    /// <summary>
    /// Used to set the popup card detailed when compute card is expected
    /// </summary>
    /// <param name="cardData">Card data</param>
    public void SetPopupCardDetailed(CardData cardData)
    {
        // The card is built once and reused on later calls; if the prefab is unassigned and no
        // card exists yet, the code falls through to the error log.
        if (this.DetailedCard == null && this.DetailedCardPrefab != null)
        {
            GameObject goNewCard = GameObject.Instantiate(DetailedCardPrefab);
            // Passing false keeps the prefab's local layout under the popup, and first sibling
            // draws the card behind the popup's other children.
            goNewCard.transform.SetParent(this.transform, false);
            goNewCard.transform.SetAsFirstSibling();
            this.DetailedCard = goNewCard.GetComponent<DetailCollectionCard>();
            // The popup's own DetailedInfoBox shows the characteristics, so the card's built-in
            // info box is turned off.
            this.DetailedCard.HasInfoBox = false;
        }
        if (this.DetailedCard != null)
        {
            this.DetailedCard.gameObject.SetActive(true);
            this.DetailedCard.CardData = cardData;
            this.DetailedInfoBox.SetCard(cardData);

            Vector3 newPosition = this.DetailedCard.transform.localPosition;
            // For example, a 9:16 screen gives y 220 and scale 1.5, and any ratio other than 9:16
            // or 10:16 falls back to the 3:4 values.
            switch (UIUtil.GetScreenRatio())
            {
                case UIUtil.ScreenRatio._9_16:
                    newPosition.y = detailPosition_9_16.y;
                    DetailedCard.transform.localScale = new Vector3(detailScale_9_16, detailScale_9_16, 1);
                break;
                case UIUtil.ScreenRatio._10_16:
                    newPosition.y = detailPosition_10_16.y;
                    DetailedCard.transform.localScale = new Vector3(detailScale_10_16, detailScale_10_16, 1);
                    break;
                default:
                    newPosition.y = detailPosition_3_4.y;
                    DetailedCard.transform.localScale = new Vector3(detailScale_3_4, detailScale_3_4, 1);
                    break;
            }

            // localPosition is a struct, so the edited copy has to be assigned back.
            this.DetailedCard.transform.localPosition = newPosition;
        }
        else
        {
            Debug.LogError("DetailedCard == Null");
        }
    }

    /// <summary>
    /// Animations to unload the popup
    /// </summary>
    /// <returns>Animation enumeration</returns>
    protected override IEnumerator InternalAnimationFromDisplay()
    {
        this.DetailedCard.gameObject.SetActive(false);
        // Clearing the sprite reference first lets the unload call below release that image if
        // nothing else still refers to it.
        this.DetailedCard.CardImage.sprite = null;
        Resources.UnloadUnusedAssets();

        yield return null;
    }
}
