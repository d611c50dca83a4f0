/*
 * Keeps the pair of cards chosen for an evolution: the card to evolve and the card to sacrifice.
 * Each is shown through one deck card instance that is created on first use under its placeholder
 * and reused afterward. Choosing the card to evolve looks up its cost, resets any sacrifice choice
 * and writes the cost to the collection scene's label. Choosing the same sacrifice card twice
 * toggles it off. EvolutionAnimation reads the cards and their data through the properties, so
 * Start must register this view with it before any evolution animation runs.
 */
using UnityEngine;

public class EvolutionView : MonoBehaviour
{
	public EvolutionAnimation EvoAnim;
	public GameObject DeckCardPrefab;
	public GameObject DetailedCardPrefab;
	public RectTransform CardToEvolvePlaceHolder;
	public RectTransform CardToSacrificePlaceHolder;
	private CollectionDeckCard collectionCardToEvolve;
	private CollectionDeckCard collectionCardToSacrifice;
	
	private CardData cardDataToEvolve;
	private CardData cardDataToSacrifice;
	
	public int CostToEvolve;
	
	public CollectionDeckCard CollectionCardToEvolve { get { return collectionCardToEvolve; } }
	public CollectionDeckCard CollectionCardToSacrifice { get { return collectionCardToSacrifice; } }
	public CardData CardDataToEvolve { get { return cardDataToEvolve; } }
	public CardData CardDataToSacrifice { get { return cardDataToSacrifice; } }
	
	void Start()
	{
		EvoAnim.SetEvolutionView (this);
	}
	
	public void SetCardToEvolve( CardData cardToEvolve )
	{
		// Create an instance of the deck card
		if ( collectionCardToEvolve == null )
		{
			GameObject deckCardGao = GameObject.Instantiate( DeckCardPrefab ) as GameObject;
			CollectionDeckCard deckCardToEvolve = deckCardGao.GetComponent<CollectionDeckCard>();
			collectionCardToEvolve = deckCardToEvolve;
			
			RectTransform deckCardToEvolveTransform = ( deckCardGao.transform ) as RectTransform;
			deckCardToEvolveTransform.SetParent( this.CardToEvolvePlaceHolder, false );
		}
		
		// Attach the card data
		collectionCardToEvolve.CardData = cardToEvolve;
		
		cardDataToEvolve = cardToEvolve;
		// The cost table is indexed by rarity minus one, so a rarity whose integer value is 3
		// reads EvolutionCost[2]; outside the table CostToEvolve keeps whatever value it already
		// had, and that value is what gets shown.
		int index = (int)cardToEvolve.StaticData.rarity - 1;
		if ( index >= 0 && index < Singleton<GameDataManager>.Instance.EconomyData.EvolutionCost.Length )
		{
			CostToEvolve = Singleton<GameDataManager>.Instance.EconomyData.EvolutionCost[index];
		}
		
		// Remove previous card to be sacrificed.
		if ( collectionCardToSacrifice != null )
		{
			// A new card to evolve drops the previous sacrifice, so its display is hidden and its
			// data cleared.
			collectionCardToSacrifice.gameObject.SetActive( false );
			cardDataToSacrifice = null;
		}
		
		
		CollectionSceneController.Instance.EvolutionCost.text = CostToEvolve.ToString();
	}

	// Returns true if the card is selected, false if it got unselected
	public bool SetCardToSacrifice( CardData cardToSacrifice )
	{
		// Create an instance of the remains card
		if ( collectionCardToSacrifice == null )
		{
			GameObject deckCardGao = GameObject.Instantiate( DeckCardPrefab ) as GameObject;
			CollectionDeckCard deckCardToSacrifice = deckCardGao.GetComponent<CollectionDeckCard>();
			collectionCardToSacrifice = deckCardToSacrifice;
			
			RectTransform deckCardToSacrificeTransform = ( deckCardGao.transform ) as RectTransform;
			deckCardToSacrificeTransform.SetParent( this.CardToSacrificePlaceHolder, false );
		}
		
		// Card is selected if it is new or if it was previously unselected
		bool newCardSelected = cardDataToSacrifice != cardToSacrifice;
		// Selecting card A returns true, selecting A again hides it and returns false, and a third
		// time returns true again because the stored data was set to null.
		if ( newCardSelected )
		{
			collectionCardToSacrifice.gameObject.SetActive( true );
			
			// Attach the card data
			collectionCardToSacrifice.CardData = cardToSacrifice;
			
			cardDataToSacrifice = cardToSacrifice;

			Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.DrawCard, false );
		}
		else
		{
			// fixes problem where card are reselected
			collectionCardToSacrifice.gameObject.SetActive( false );

			cardDataToSacrifice = null;

		}
		
		return newCardSelected;
	}

}
