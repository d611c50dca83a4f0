/*
 * Holds a fixed five-slot deck of CardData and computes its power from the cards' stats.
 */
using UnityEngine;
using System.Collections.Generic;

public class Deck
{
	public const int DeckSize = 5;
	public List<CardData> Cards;

	public Deck() 
	{
		// Slots are pre-filled with empty CardData so SetCard can replace them by index. An
		// out-of-range index only logs an error and leaves the deck unchanged.
		this.Cards = new List<CardData>(DeckSize);
		for(int i = 0; i < DeckSize; i++)
		{
			CardData cardData = new CardData();
			this.Cards.Add(cardData);
		}
	}

	public void SetCard(CardData cardData, int index)
	{ 
		if(index >= 0 && index < Deck.DeckSize)
		{
			this.Cards[index] = cardData;
		}
		else
		{
			Debug.LogError("Deck error : Invalid card index " + index);
		}
	}

	public int GetPower()
	{
		int power = 0;
		// Only the first DeckSize - 1 cards (four) are summed, each adding its four true stats.
		// With fewer than four cards the power is 0.
		if(this.Cards.Count >= DeckSize - 1)
		{
			for(int i = 0; i < (DeckSize - 1); i++)
			{
				power += this.Cards[i].GetTrueStat(CardData.StatType.BAROUDEUR);
				power += this.Cards[i].GetTrueStat(CardData.StatType.ROULEUR);
				power += this.Cards[i].GetTrueStat(CardData.StatType.SPRINTER);
				power += this.Cards[i].GetTrueStat(CardData.StatType.CLIMBER);
			}
		}
		return power;
	}
}
