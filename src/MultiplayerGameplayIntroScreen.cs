/*
 * Multiplayer intro screen that shows the opponent's name and lays out the opponent's deck as
 * battle card views in five placeholders. Start needs at least four opponent cards: the first is
 * shown as the leader and cards 1 to 3 fill the next placeholders. If the friend slot is missing
 * or empty, a random rare card is written into the opponent's data first. PrepareOpponentCard
 * instantiates each view, resets it onto its placeholder and flags it as an opponent card.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerGameplayIntroScreen : GameplayIntroScreen {

    public Text OpponentName;
    
    public RectTransform OpponentCardPlaceholder1_leader;
    public RectTransform OpponentCardPlaceholder2;
    public RectTransform OpponentCardPlaceholder3;
    public RectTransform OpponentCardPlaceholder4;
    public RectTransform OpponentCardPlaceholder5;

    /// <summary>
    /// Set in code by Start, so hidden from the inspector; they are not assigned when the opponent
    /// has fewer than four cards.
    /// </summary>
    [HideInInspector]
    public CardRepresentationForBattle OpponentCardRepresentation1_leader;
    [HideInInspector]
    public CardRepresentationForBattle OpponentCardRepresentation2;
    [HideInInspector]
    public CardRepresentationForBattle OpponentCardRepresentation3;
    [HideInInspector]
    public CardRepresentationForBattle OpponentCardRepresentation4;
    [HideInInspector]
    public CardRepresentationForBattle OpponentCardRepresentation5;

    public TweenForUi OpponentsCardsAnimation;

	public void Start(){
		StartBase ();
        if(Singleton<GameDataManager>.Instance.OpponentData != null && Singleton<GameDataManager>.Instance.OpponentData.playerName != null)
        {
            // The opponent name is upper-cased and inserted into a localized format string.
            OpponentName.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), Singleton<GameDataManager>.Instance.OpponentData.playerName.ToUpper());
        }


		// Every link of the chain is null-checked and at least four cards are required, since
		// indexes 0 to 3 are read directly.
		if (Singleton<GameDataManager> .Instance != null && Singleton<GameDataManager> .Instance.OpponentData != null && Singleton<GameDataManager> .Instance.OpponentData.Deck != null
			&& Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards != null && Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards.Count >= 4) {
			OpponentCardRepresentation1_leader = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [0], OpponentCardPlaceholder1_leader, true);
			OpponentCardRepresentation2 = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [1], OpponentCardPlaceholder2, false);
			OpponentCardRepresentation3 = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [2], OpponentCardPlaceholder3, false);
			OpponentCardRepresentation4 = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [3], OpponentCardPlaceholder4, false);
			// The existing friend card is used only when the deck is full-size and that slot is
			// set.
			if (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards.Count >= Deck.DeckSize && Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [CardData.FRIEND_INDEX] != null) {
				OpponentCardRepresentation5 = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [CardData.FRIEND_INDEX], OpponentCardPlaceholder5, false);
			} else {
				// A missing fifth card is replaced by a random rare card that is added to the
				// opponent's collection and deck. The card fills the fifth slot, or is appended
				// when the deck has only four.
				CardData toAdd = new CardData (Singleton<GameDataManager> .Instance.GetRandomCardDataForRarity (CardRarity.Rare));
				Singleton<GameDataManager>.Instance.OpponentData.AddCardToCollection (toAdd);
				toAdd.indexInDeck = CardData.FRIEND_INDEX;
				if (Singleton<GameDataManager>.Instance.OpponentData.Deck.Cards.Count >= Deck.DeckSize) {
					Singleton<GameDataManager>.Instance.OpponentData.Deck.Cards [CardData.FRIEND_INDEX] = toAdd;
				} else {
					Singleton<GameDataManager>.Instance.OpponentData.Deck.Cards.Add (toAdd);
				}
				// Read back from the deck so the view shows the card just stored at FRIEND_INDEX.
				OpponentCardRepresentation5 = PrepareOpponentCard (Singleton<GameDataManager> .Instance.OpponentData.Deck.Cards [CardData.FRIEND_INDEX], OpponentCardPlaceholder5, false);
			}
		}
        // The intro tween runs even when no opponent cards were prepared.
        if (OpponentsCardsAnimation != null) {
			OpponentsCardsAnimation.Animate ();
		}
    }

	protected CardRepresentationForBattle PrepareOpponentCard(CardData cardData, RectTransform cardRepresentationForBattlePlaceholder, bool leader)
	{
		if(cardRepresentationForBattlePrefab != null)
		{
			GameObject cardRepresentationInstance = GameObject.Instantiate(cardRepresentationForBattlePrefab);
			
			RectTransform cardRepresentationInstanceRT = cardRepresentationInstance.GetComponent<RectTransform>();
			if(cardRepresentationInstanceRT != null)
			{
				// SetParent keeps the world transform here, so local position, rotation and scale
				// are reset to zero, zero and one right after.
				cardRepresentationInstanceRT.SetParent(cardRepresentationForBattlePlaceholder);
				cardRepresentationInstanceRT.anchoredPosition3D = Vector3.zero;
				cardRepresentationInstanceRT.localEulerAngles = Vector3.zero;
				cardRepresentationInstanceRT.localScale = Vector3.one;
                if (leader)
                {
                    // As first sibling, the leader is drawn before, and so beneath, the other
                    // children of its placeholder.
                    cardRepresentationInstanceRT.SetAsFirstSibling();
                }
			}
			else
			{
				Debug.LogWarning("cardRepresentationForBattlePrefab has no RectTransform in it.");
			}
			
			CardRepresentationForBattle cardRepresentationScript = cardRepresentationInstance.GetComponent<CardRepresentationForBattle>();
			if(cardRepresentationScript != null)
			{
				CardDataForTrial cardDataForTrial = cardRepresentationScript.cardDataForTrial;
				// Only a newly added CardDataForTrial is filled with cardData and the leader flag;
				// one already on the prefab is used as it is.
				if(cardDataForTrial == null)
				{
					cardDataForTrial = cardRepresentationScript.gameObject.AddComponent<CardDataForTrial>();
					cardDataForTrial.InitWithCardData(cardData);
					cardDataForTrial.SetLeader(leader);
				}
				
				cardRepresentationScript.InitWithCardDataForTrial(cardDataForTrial, true);
				cardRepresentationScript.SetIsOpponent(true);
				
				return cardRepresentationScript;
			}
			else
			{
				// A missing script and a missing prefab both return null; in the first case the
				// new instance is also destroyed.
				Debug.LogError("The new instantiated gameobject has no component CardRepresentationForBattle. Destroying it.");
				Destroy(cardRepresentationInstance);
				return null;
			}
		}
		else
		{
			Debug.LogError("cardRepresentationForBattlePrefab is null.");
			return null;
		}
	}
}
