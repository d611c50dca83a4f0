/*
 * Extends FriendSelection to show the opponent's team. On Start it writes the opponent's name
 * through a localized format and builds a battle card view in each placeholder for deck cards 0 to
 * 3, then fills the friend slot. If the deck has no friend card there, a random rare card is made
 * and written into the opponent's collection and deck. PrepareOpponentCard does the instantiation,
 * placement and opponent setup for each slot. The reveal animation then plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendSelectionMulti : FriendSelection {
	
	public GameObject cardRepresentationForBattlePrefab;
	public Text OpponentName;

	public RectTransform OpponentCardPlaceholder1_leader;
	public RectTransform OpponentCardPlaceholder2;
	public RectTransform OpponentCardPlaceholder3;
	public RectTransform OpponentCardPlaceholder4;
	public RectTransform OpponentCardPlaceholder5;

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


	public void Start()
	{
		// The base setup runs first, before the opponent panel is filled.
		base.Start();

		// The name is written only when the manager, the opponent data and the name all exist;
		// otherwise OpponentName keeps its current text.
		if (GameDataManager.Instance != null && GameDataManager.Instance.OpponentData != null && GameDataManager.Instance.OpponentData.playerName != null)
			OpponentName.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), GameDataManager.Instance.OpponentData.playerName.ToUpper());

		// With fewer than four cards no opponent card is built, not even the friend slot, but the
		// animation below still plays.
		if (GameDataManager.Instance != null && GameDataManager.Instance.OpponentData != null && GameDataManager.Instance.OpponentData.Deck != null && GameDataManager.Instance.OpponentData.Deck.Cards != null && GameDataManager.Instance.OpponentData.Deck.Cards.Count >= 4)
		{
			OpponentCardRepresentation1_leader = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[0], OpponentCardPlaceholder1_leader, true);
			OpponentCardRepresentation2 = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[1], OpponentCardPlaceholder2, false);
			OpponentCardRepresentation3 = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[2], OpponentCardPlaceholder3, false);
			OpponentCardRepresentation4 = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[3], OpponentCardPlaceholder4, false);
			// The deck's own friend card is used only when the list has at least Deck.DeckSize
			// entries and that entry is non-null; any other case builds a replacement.
			if (GameDataManager.Instance.OpponentData.Deck.Cards.Count >= Deck.DeckSize && GameDataManager.Instance.OpponentData.Deck.Cards[CardData.FRIEND_INDEX] != null)
			{
				OpponentCardRepresentation5 = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[CardData.FRIEND_INDEX], OpponentCardPlaceholder5, false);
			}
			else {
                // The generated card is added to OpponentData itself, so the opponent's collection
                // and deck are changed, not only this view.
                CardData newCard = new CardData(GameDataManager.Instance.GetRandomCardDataForRarity(CardRarity.Rare) );
				GameDataManager.Instance.OpponentData.AddCardToCollection(newCard);
				// Tags the new card with the friend slot index so its deck position matches where
				// it is stored below.
				newCard.indexInDeck = CardData.FRIEND_INDEX;
                // Fills the slot at index 4, adding it when the Cards list has only four entries.
                if (GameDataManager.Instance.OpponentData.Deck.Cards.Count > 4)
                    GameDataManager.Instance.OpponentData.Deck.Cards[CardData.FRIEND_INDEX] = newCard;
                else
                    GameDataManager.Instance.OpponentData.Deck.Cards.Add(newCard);
				OpponentCardRepresentation5 = PrepareOpponentCard(GameDataManager.Instance.OpponentData.Deck.Cards[CardData.FRIEND_INDEX], OpponentCardPlaceholder5, false);
			}
		}

		// Runs whether or not any opponent card was built.
		if (OpponentsCardsAnimation != null)
			OpponentsCardsAnimation.Animate();
	}

	/// <summary>
	/// Returns the initialized card view, or null when the prefab is unset or the instance has no
	/// CardRepresentationForBattle, in which case the instance is destroyed. A missing
	/// RectTransform only logs a warning; the card is still returned but is never placed under the
	/// placeholder.
	/// </summary>
	protected CardRepresentationForBattle PrepareOpponentCard(CardData cardData, RectTransform cardRepresentationForBattlePlaceholder, bool leader)
	{
		if (cardRepresentationForBattlePrefab != null)
		{
			GameObject newCardRepresentationForBattleGO = GameObject.Instantiate(cardRepresentationForBattlePrefab) as GameObject;
			RectTransform newCardRepresentationForBattleRT = newCardRepresentationForBattleGO.GetComponent<RectTransform>();
			if (newCardRepresentationForBattleRT != null)
			{
				// Position, rotation and scale are reset after parenting so the card sits exactly
				// on the placeholder's anchor whatever its world transform was.
				newCardRepresentationForBattleRT.SetParent(cardRepresentationForBattlePlaceholder);
				newCardRepresentationForBattleRT.anchoredPosition3D = Vector3.zero;
				newCardRepresentationForBattleRT.localEulerAngles = Vector3.zero;
				newCardRepresentationForBattleRT.localScale = Vector3.one;
				if (leader)
				{
					// The leader card becomes the first sibling, so it is drawn behind the
					// placeholder's other children.
					newCardRepresentationForBattleRT.SetAsFirstSibling();
				}
			}
			else
			{
				Debug.LogWarning("cardRepresentationForBattlePrefab has no RectTransform in it.");
			}
			CardRepresentationForBattle newCard = newCardRepresentationForBattleGO.GetComponent<CardRepresentationForBattle>();
			if (newCard != null)
			{
				CardDataForTrial cardDataForTrial = newCard.cardDataForTrial;
				// A CardDataForTrial is added and set up from cardData and the leader flag only
				// when the instance does not already carry one.
				if (cardDataForTrial == null)
				{
					cardDataForTrial = newCard.gameObject.AddComponent<CardDataForTrial>();
					cardDataForTrial.InitWithCardData(cardData);
					cardDataForTrial.SetLeader(leader);
				}
				newCard.InitWithCardDataForTrial(cardDataForTrial, true);
				newCard.SetIsOpponent(true);
				return newCard;
			}
			else
			{
				Debug.LogError("The new instantiated gameobject has no component CardRepresentationForBattle. Destroying it.");
				Destroy(newCardRepresentationForBattleGO);
			}
		}
		else
		{
			Debug.LogError("cardRepresentationForBattlePrefab is null.");
		}
		return null;
	}

}
