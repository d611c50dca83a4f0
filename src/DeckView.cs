/*
 * Rebuilds the row of deck cards whenever a deck is assigned. Existing card objects are destroyed
 * first. Then one prefab instance is created for each deck card and parented to the matching
 * placeholder, stopping when either the cards or the placeholders run out. Assigning null, or
 * having no placeholder list, leaves the current cards untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckView : MonoBehaviour
{
	#region Public attributes
	public GameObject DeckCardPrefab = null;

	public Deck Deck
	{
		set
		{
			deck = value;
			if (deck != null && playerDeckPlaceholders != null) 
			{
			
				if (DeckCardList != null) 
				{
					// Entries whose objects are already destroyed compare equal to null under
					// Unity's object equality and are skipped.
					for (int i = DeckCardList.Count - 1; 0 <= i; --i) 
					{
						if (null != DeckCardList [i]) 
						{
							GameObject.Destroy (DeckCardList [i].gameObject);
						}
					}

					DeckCardList.Clear ();		
				} 
				else 
				{
					DeckCardList = new List<CollectionDeckCard> ();		
				}

				for (int i = 0; i < deck.Cards.Count  && i<playerDeckPlaceholders.Count; ++i) 
				{
					GameObject CardGo = GameObject.Instantiate (DeckCardPrefab) as GameObject;
					CollectionDeckCard card = CardGo.GetComponent<CollectionDeckCard> ();
					card.CardData = deck.Cards [i];
					RectTransform trans = CardGo.transform as RectTransform;
					// Passing false keeps the prefab's local layout inside the placeholder instead
					// of preserving its world position.
					trans.SetParent (playerDeckPlaceholders [i], false);
					DeckCardList.Add(CardGo.GetComponent<CollectionDeckCard>());

				}
			}
		}
	}

	public List<CollectionDeckCard>  DeckCardList;
	#endregion


	#region Private attributes

	Deck deck;
	public List<RectTransform> playerDeckPlaceholders;
	#endregion
}
