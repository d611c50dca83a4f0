/*
 * Models one owned card: it points to the shared CardStaticData for its kind and keeps its own
 * progress (training level, experience, evolution level) and four minimum stats. Reading methods
 * combine the two, so GetTrueStat scales the minimums by training progress and CardRarity can step
 * one rarity up once the card has evolved as far as its base rarity allows. Level caps, XP tables,
 * the player's collection and the deck are all read through Singleton<GameDataManager>, so most
 * methods need that manager to be loaded. GetEvolvedCard builds a new card from two cards, and the
 * training and evolution checks search the collection for cards that can be used. Cards are saved
 * as an underscore-separated string (ToServerString and LoadFromServerString share the same
 * nine-field order) or as JSON, which holds only the ID, the minimum stats and the deck index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using WyrmTale;

public class CardData {
	public enum StatType {
		SPRINTER,
		CLIMBER,
		BAROUDEUR,
		ROULEUR
	};
    public enum CardFamily
    {
        Offroad,
        Polyvalent,
        Specialist,
        Technic
    };

    /// <summary>
    /// Marks a card that is outside the deck; CanCardBeUsedForEvolutionForCard tests with &lt;=, so
    /// any negative index counts as outside there.
    /// </summary>
    public const int NOT_IN_DECK_INDEX = -1;
    /// <summary>
    /// Slot a friend card reports in battle; GetTrainingCardList treats deck slots 0 to 3 as the
    /// player's own four cards.
    /// </summary>
    public const int FRIEND_INDEX = 4;

    /// <summary>
    /// Assign through StaticData so that the skill is rebuilt to match.
    /// </summary>
    private CardStaticData cardStaticData;
	public bool isFriendCard;
	public int trainingLevel;
	public int evolutionLevel;
	public int experience;
	/// <summary>
	/// Stat values at training level 0; GetTrueStat adds up to the same amount again as training
	/// reaches the cap.
	/// </summary>
	public int minStatSprinter;
	public int minStatClimber;
	public int minStatBaroudeur;
	public int minStatRouleur;
    public int indexInDeck = NOT_IN_DECK_INDEX;
    private CardSkill skill;
    private bool selected = false;
    private CardBattleController.CardBattleResultType cardBattleResult = CardBattleController.CardBattleResultType.NONE;

    /// <summary>
    /// Leaves StaticData and the skill null; the JSON operator and GetEvolvedCard fill in the
    /// fields afterwards.
    /// </summary>
    public CardData() {
		indexInDeck = NOT_IN_DECK_INDEX;
	}

	/// <summary>
	/// Starts the minimum stats at the kind's base stats, with training, evolution and experience
	/// all at 0.
	/// </summary>
	public CardData(CardStaticData cardData) {
		StaticData = cardData;
		minStatSprinter = cardData.baseStatSprinter;
		minStatClimber = cardData.baseStatClimber;
		minStatBaroudeur = cardData.baseStatBaroudeur;
		minStatRouleur = cardData.baseStatRouleur;
		indexInDeck = NOT_IN_DECK_INDEX;
	}

	/// <summary>
	/// Copies progress and stats but not isFriendCard, Selected or CardBattleResult; setting
	/// StaticData builds a new CardSkill bound to the copy instead of sharing the source's skill.
	/// </summary>
	public CardData(CardData cardData){
		StaticData = cardData.StaticData;
		minStatSprinter = cardData.minStatSprinter;
		minStatClimber = cardData.minStatClimber;
		minStatBaroudeur = cardData.minStatBaroudeur;
		minStatRouleur = cardData.minStatRouleur;
		indexInDeck = cardData.indexInDeck;
		trainingLevel = cardData.trainingLevel;
		evolutionLevel = cardData.evolutionLevel;
		experience = cardData.experience;
	}

    public CardStaticData StaticData {
        get { return cardStaticData; }
        set {
            cardStaticData = value;
            CreateCardSkill();
        }
    }

    public string CardName {
        get {
            if(cardStaticData != null) {
                return cardStaticData.CardName;
            }
            return "NO NAME";
        }
    }

    /// <summary>
    /// CardSkill uses this value to tell the skill owner apart from the other cards, so a friend
    /// card always reports 4 whatever indexInDeck holds.
    /// </summary>
    public int GetIndexInDeckForBattle()
    {
        if (isFriendCard)
            return CardData.FRIEND_INDEX;
        else
            return indexInDeck;
    }

    /// <summary>
    /// Effective rarity, which is one step above the base rarity once evolutionLevel reaches the
    /// evolution cap for that base rarity. For example, a Rare card at the Rare cap reads as
    /// Super_Rare. Common cards never step up, and the card moves at most one step. With no static
    /// data the result is Common.
    /// </summary>
    public CardRarity CardRarity
    {
		get {
            if(cardStaticData != null) {
				CardRarity currentRarity = cardStaticData.rarity;
				if (currentRarity == CardRarity.Common || evolutionLevel < GetMaxEvolutionsAvailableForRarity (currentRarity))
					return currentRarity;
				else
					return GetBetterRarity (currentRarity);
			}
			return CardRarity.Common;
		}
    }

    public string ImageName {
        get {
            if(cardStaticData != null) {
                return cardStaticData.ImageName;
            }
            Debug.LogWarning("cardStaticData is null. Default ImageName should be used.");
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns total experience that we can get back in case the card is sold.
    /// </summary>
    /// <returns>Current card total experience.</returns>
    public int TotalExperience() {
        // Cumulative XP needed to reach the current level plus the progress already made inside
        // that level.
        return Singleton<GameDataManager>.Instance.CardsProgress.TotalXPNeededForLevel(trainingLevel) + experience;
    }

	/// <summary>
	/// Rebuilds the level from cumulative XP. For example, if level 2 needs 100 in total,
	/// experience is 30 and 50 is added, the total is 180. If 180 maps to level 3 and level 3 needs
	/// 150, experience becomes 30. At the cap for the effective rarity, leftover XP is dropped.
	/// </summary>
	public void AddExperience(int exp) {
		int totalExp = TotalExperience() + exp;
		trainingLevel = Singleton<GameDataManager>.Instance.CardsProgress.LevelForExperienceAndRarity(totalExp, CardRarity);
		if (trainingLevel == GetMaxTrainingLevelForRarity(CardRarity)) {
			experience = 0;
		} else {
			experience = totalExp - Singleton<GameDataManager>.Instance.CardsProgress.TotalXPNeededForLevel(trainingLevel);
		}
	}

    public static int GetMaxTrainingLevelForRarity(CardRarity cardRarity)
    {
        int MaxTrainingLevelForRarity = Singleton<GameDataManager>.Instance.CardsProgress.MaximumLevelForRarity(cardRarity);
        return MaxTrainingLevelForRarity;
    }

    public static int GetMaxEvolutionsAvailableForRarity(CardRarity cardRarity)
    {
        int MaxEvolutionsAvailableForRarity = Singleton<GameDataManager>.Instance.CardsProgress.MaximumEvolutionForRarity(cardRarity);
        return MaxEvolutionsAvailableForRarity;
    }

	public static float GetStatMultiplierForEvolutionFromNumberOfEvolutionAlreadyDone(int numberOfEvolutionAlreadyDone)
	{
		// 0 evolutions done gives 1.2, 1 gives 1.4 and 2 gives 1.6.
		float multiplier = 1f + 0.2f * (numberOfEvolutionAlreadyDone + 1);
		return multiplier;
	}


	/// <summary>
	/// Moves one step up the rarity ladder. Legendary stays Legendary with a warning, and a value
	/// outside the cases gives Uncommon.
	/// </summary>
	public static CardRarity GetBetterRarity(CardRarity cardRarity)
	{
		CardRarity betterRarity = cardRarity;
		
		switch (betterRarity)
		{
		    case CardRarity.Common:
		        betterRarity = CardRarity.Uncommon;
		        break;
		    case CardRarity.Uncommon:
		        betterRarity = CardRarity.Rare;
		        break;
		    case CardRarity.Rare:
		        betterRarity = CardRarity.Super_Rare;
		        break;
		    case CardRarity.Super_Rare:
		        betterRarity = CardRarity.Ultra_Rare;
		        break;
		    case CardRarity.Ultra_Rare:
				betterRarity = CardRarity.Epic;
		        break;
			case CardRarity.Epic:
				betterRarity = CardRarity.Legendary;
				break;
		    case CardRarity.Legendary:
                Debug.LogWarning("Should not ask for better rarity than " + cardRarity + ".");
		        betterRarity = CardRarity.Legendary;
		        break;
		    default:
                Debug.LogWarning("Should not be in default case.");
		        betterRarity = CardRarity.Uncommon;
		        break;
		}
		return betterRarity;
	}


	/// <summary>
	/// Returns null with a warning when either card or its static data is null, when the base
	/// rarities differ, when cardData1 is already at the evolution cap, or when both cards are in
	/// the deck. Only cardData1's evolution level is checked. The result takes cardData1's static
	/// data and restarts training and experience at 0.
	/// </summary>
	public static CardData GetEvolvedCard(CardData cardData1, CardData cardData2)
	{
		if (cardData1 == null) {
			Debug.LogWarning("cardData1 is null");
			return null;
		}
		if (cardData2 == null) {
			Debug.LogWarning("cardData2 is null");
			return null;
		}
		if (cardData1.cardStaticData == null) {
			Debug.LogWarning("cardData1.cardStaticData is null");
			return null;
		}
		if (cardData2.cardStaticData == null) {
            Debug.LogWarning("cardData2.cardStaticData is null");
			return null;
		}

		if (cardData1.StaticData.rarity != cardData2.StaticData.rarity) {
            Debug.LogWarning("cardData1 and cardData2 are not the same rarity(cardData1 serial number : " + cardData1.cardStaticData.rarity + ", cardData2 serial number : " + cardData2.cardStaticData.rarity +")");
			return null;
		}

		int numberOfEvolutionAlreadyDone = cardData1.evolutionLevel;
		if (numberOfEvolutionAlreadyDone >= GetMaxEvolutionsAvailableForRarity(cardData1.cardStaticData.rarity)) {
            Debug.LogWarning("cardData1 or cardData2 has already evolved at its maximum potential " +
                "(cardData1 evolutions done : " + cardData1.evolutionLevel +
                ", cardData2 evolutions done : " + cardData2.evolutionLevel + ")");
			return null; 
		}

		if (cardData1.indexInDeck != NOT_IN_DECK_INDEX && cardData2.indexInDeck != NOT_IN_DECK_INDEX) {
			Debug.LogWarning("cardData1 or cardData2 are both in the deck " +
				"(cardData1 indexInDeck : " + cardData1.indexInDeck +
				", cardData2 indexInDeck : " + cardData2.indexInDeck + ")");
			return null;
		}
		
		
		// Try to keep in the deck the index of a card already in it
		int deckIndex = NOT_IN_DECK_INDEX;
		// Both cards cannot be in the deck at this point, so at most one of these branches finds
		// an index.
		if (cardData1.indexInDeck != NOT_IN_DECK_INDEX) {
			deckIndex = cardData1.indexInDeck;
		}
		else if (cardData2.indexInDeck != NOT_IN_DECK_INDEX) {
			deckIndex = cardData2.indexInDeck;
		}

        CardData evolvedCard = new CardData();
		evolvedCard.StaticData = cardData1.StaticData;
		evolvedCard.trainingLevel = 0;
		evolvedCard.experience = 0;
		evolvedCard.evolutionLevel = numberOfEvolutionAlreadyDone + 1;
		evolvedCard.minStatSprinter =  GetNewMinStatValue(StatType.SPRINTER, numberOfEvolutionAlreadyDone, cardData1, cardData2);
		evolvedCard.minStatBaroudeur = GetNewMinStatValue(StatType.BAROUDEUR, numberOfEvolutionAlreadyDone, cardData1, cardData2);	
		evolvedCard.minStatClimber = GetNewMinStatValue(StatType.CLIMBER, numberOfEvolutionAlreadyDone, cardData1, cardData2);
		evolvedCard.minStatRouleur = GetNewMinStatValue(StatType.ROULEUR, numberOfEvolutionAlreadyDone, cardData1, cardData2);
		evolvedCard.indexInDeck = deckIndex;

		return evolvedCard;
	}

    /// <summary>
    /// Adds the base stat times the evolution multiplier to 10% of each card's true stat if that
    /// card is at the training cap, or 5% if it is not. Both caps are taken from cardData1's base
    /// rarity. For example, a base of 50 with no evolution done gives 60. A cardData1 at the cap
    /// with true stat 100 adds 10, and a cardData2 below the cap with true stat 80 adds 4, so
    /// floor(74) = 74.
    /// </summary>
    private static int GetNewMinStatValue(CardData.StatType statType, int numberOfEvolutionAlreadyDone, CardData cardData1, CardData cardData2)
	{
        int maxTrainingLevelForRarity1 = GetMaxTrainingLevelForRarity(cardData1.cardStaticData.rarity);

        return Mathf.FloorToInt(
			cardData1.cardStaticData.GetBaseStat(statType) *
			GetStatMultiplierForEvolutionFromNumberOfEvolutionAlreadyDone(numberOfEvolutionAlreadyDone) +
            (cardData1.trainingLevel >= maxTrainingLevelForRarity1 ? 0.1f : 0.05f) * cardData1.GetTrueStat(statType) +
            (cardData2.trainingLevel >= maxTrainingLevelForRarity1 ? 0.1f : 0.05f) * cardData2.GetTrueStat(statType));
	}

    public static int GetXPNeededForLevel(int crtLevel)
    {
        int XPNeeded = 0; // Should never happen

        // Levels past the end of the XPNeeded table give 0.
        if (crtLevel < Singleton<GameDataManager>.Instance.CardsProgress.XPNeeded.Count)
        {
            XPNeeded = Singleton<GameDataManager>.Instance.CardsProgress.XPNeeded[crtLevel];
        }
        
        return XPNeeded;
    }

    public static int GetXPNeededForNextLevel(int crtLevel)
    {
        return GetXPNeededForLevel(crtLevel + 1);
    }

    /// <summary>
    /// Floor of cumulative XP times XPGrantedRatio, plus a base amount for the base rarity and
    /// evolution level. For example, 200 XP at a ratio of 0.5 gives 100 plus the base. The instance
    /// overload below computes the same thing for this card.
    /// </summary>
    public static int GetXPGranted(CardData card)
    {
        int baseXPGranted = GetBaseXPGranted(card.cardStaticData.rarity, card.evolutionLevel);

        float XPGrantedRatio = Singleton<GameDataManager>.Instance.CardsProgress.XPGrantedRatio;
        int XPGranted = Mathf.FloorToInt(card.TotalExperience() * XPGrantedRatio) + baseXPGranted;

        return XPGranted;
    }

    public int GetXPGranted()
    {
        int baseXPGranted = GetBaseXPGranted(cardStaticData.rarity, evolutionLevel);

        float XPGrantedRatio = Singleton<GameDataManager>.Instance.CardsProgress.XPGrantedRatio;
        int XPGranted = Mathf.FloorToInt(TotalExperience() * XPGrantedRatio) + baseXPGranted;

        return XPGranted;
    }

    private static int GetBaseXPGranted(CardRarity cardRarity, int evoLevel)
    {
        return Singleton<GameDataManager>.Instance.CardsProgress.BaseXPGrantedForRarityAndEvo(cardRarity, evoLevel);
    }

    /// <summary>
    /// False at the evolution cap for the base rarity; otherwise true if any card in the collection
    /// passes CanCardBeUsedForEvolutionForCard.
    /// </summary>
    public bool CanBeEvolved()
    {
		int evolvesNeeded = 0;
		if (evolutionLevel >= GetMaxEvolutionsAvailableForRarity(cardStaticData.rarity))
			return false;

        for (int i = 0; i < Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count; i++)
        {
            if (CanCardBeUsedForEvolutionForCard(Singleton<GameDataManager>.Instance.PlayerData.CardCollection[i], this))
                evolvesNeeded++;
        }

        return (evolvesNeeded >= 1);
    }

    /// <summary>
    /// Get all the cards that can be used for evolving this card
    /// </summary>
    /// <returns></returns>
    public List<CardData> GetEvolutionCardList()
    {
        List<CardData> cardList = new List<CardData>();

        for (int i = 0; i < Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count; i++)
        {
            if (CanCardBeUsedForEvolutionForCard(Singleton<GameDataManager>.Instance.PlayerData.CardCollection[i], this))
                cardList.Add(Singleton<GameDataManager>.Instance.PlayerData.CardCollection[i]);
        }

        return cardList;
    }

    /// <summary>
    /// Reads only its arguments. A usable card is a different object with the same base rarity, an
    /// evolution level no higher than the target's, and no deck slot.
    /// </summary>
    public bool CanCardBeUsedForEvolutionForCard(CardData cardDataToTest, CardData cardDataToEvolve)
    {
		if (cardDataToTest != cardDataToEvolve &&
			cardDataToTest.StaticData.rarity == cardDataToEvolve.cardStaticData.rarity && 
			cardDataToTest.evolutionLevel <= cardDataToEvolve.evolutionLevel &&
			cardDataToTest.indexInDeck <= NOT_IN_DECK_INDEX)
			return true;
		
		return false;
    }



    /// <summary>
    /// A deck card needs at least 4 other cards in the collection. For a card outside the deck,
    /// Count - 5 + 1 &gt;= 2 means at least 6 cards, so a collection of 5 gives 1 and fails.
    /// </summary>
    public bool CanBeTrained() {
        if (trainingLevel >= GetMaxTrainingLevelForRarity(CardRarity))
            return false;

        // 4 -> Number of card in deck
        if (indexInDeck != NOT_IN_DECK_INDEX)
            return ((Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count - 1) >= 4);
        else
            return ((Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count - 5 + 1) >= 2);    // -5 card in deck + 1 for the card we want to train
    }

    public List<CardData> GetTrainingCardList() {
        // Works on a copy, so the player's collection is not changed.
        List<CardData> cardList = new List<CardData>(Singleton<GameDataManager>.Instance.PlayerData.CardCollection);

        // List.Remove removes the first matching reference and does nothing when the card is
        // absent.
        if (indexInDeck == NOT_IN_DECK_INDEX)
            cardList.Remove(this);

        for (int i = 0; i < 4; i++)
        {
            cardList.Remove(Singleton<GameDataManager>.Instance.PlayerData.Deck.Cards[i]);
        }

        return cardList;
    }

    public int GetStatAtLevelZero(StatType st) {
        // The value 10 is returned only for a StatType outside the four cases.
        int result = 10;
        switch(st) {
            case StatType.SPRINTER:
                result = minStatSprinter;
                break;
            case StatType.CLIMBER:
                result = minStatClimber;
                break;
            case StatType.BAROUDEUR:
                result = minStatBaroudeur;
                break;
            case StatType.ROULEUR:
                result = minStatRouleur;
                break;
        }
        return result;
    }

    /// <summary>
    /// t is trainingLevel / cap, clamped to 0..1, and each stat is min + floor(min * t). For
    /// example, a minimum of 40 at level 5 of 10 gives 60, and at the cap it gives 80. When the cap
    /// is 0, InverseLerp returns 0 and the stat stays at its minimum.
    /// </summary>
    public int GetTrueStat(StatType st) {
        int MaxTrainingLevel = GetMaxTrainingLevelForRarity(CardRarity);
        int result = 10;

        float t = Mathf.InverseLerp (0, MaxTrainingLevel, trainingLevel);
        
        switch(st) {
            case StatType.SPRINTER:
                result = minStatSprinter + Mathf.FloorToInt(minStatSprinter * t);
                break;
            case StatType.CLIMBER:
                result = minStatClimber + Mathf.FloorToInt(minStatClimber * t);
                break;
            case StatType.BAROUDEUR:
                result = minStatBaroudeur + Mathf.FloorToInt(minStatBaroudeur * t);
                break;
            case StatType.ROULEUR:
                result = minStatRouleur + Mathf.FloorToInt(minStatRouleur * t);
                break;
        }

        return result;
    }

    public int GetTotalStatsValue() {
		return GetTrueStat(StatType.SPRINTER) + GetTrueStat(StatType.CLIMBER) + GetTrueStat(StatType.BAROUDEUR) + GetTrueStat(StatType.ROULEUR);
	}

    public CardSkill Skill {
        get { return skill; }
    }

    /// <summary>
    /// Passes this card so the skill can read the owner's battle index, family and name. No skill
    /// is created when SkillName is empty.
    /// </summary>
    private void CreateCardSkill() {
        if(cardStaticData != null) {
            if(cardStaticData.SkillName != string.Empty) {
                skill = new CardSkill(this, cardStaticData.SkillName, cardStaticData.SkillStat);
            }
        }
    }

    public string SkillDescription {
        get {
            if(Skill != null) {
                return Skill.Description;
            }
            return string.Empty;
        }
    }

    public CardFamily Family
    {
        get
        {
            if (cardStaticData != null) return cardStaticData.family;
            // Cards without static data count as Specialist.
            return CardFamily.Specialist;
        }
    }

    public string Nationality {
        get {
            if(cardStaticData != null) {
                return cardStaticData.nationality;
            }
            return "NO NATIONALITY";
        }
    }
    public string Team {
        get {
            if(cardStaticData != null) {
                return cardStaticData.team;
            }
            return "NO TEAM";
        }
    }

	public bool Selected {
		get{ return selected; }
		set{ selected = value; }
	}

    public CardBattleController.CardBattleResultType CardBattleResult
    {
        get { return cardBattleResult; }
        set { cardBattleResult = value; }
    }


    public static CardData[] Array(JSON[] array) {			
		return List(array).ToArray();
	}

	/// <summary>
	/// Each element goes through the explicit JSON-to-CardData operator, which resolves static data
	/// by serial number.
	/// </summary>
	public static List<CardData> List(JSON[] array) {			
		List<CardData> list = new List<CardData>();
		for (int i = 0; i < array.Length; i++)
			list.Add ((CardData)array [i]);
		return list;
	}

    /// <summary>
    /// Field order: serial number, evolution, training, experience, sprinter, climber, baroudeur,
    /// rouleur, deck index. LoadFromServerString reads the same order. Static data must be set, and
    /// isFriendCard is not stored.
    /// </summary>
    public string ToServerString()
    {
        System.Text.StringBuilder cardStr = new StringBuilder();
        cardStr.AppendFormat("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}", cardStaticData.serialNumber, evolutionLevel, trainingLevel, experience, minStatSprinter, minStatClimber, minStatBaroudeur, minStatRouleur, indexInDeck);
        return cardStr.ToString();
    }

    public void LoadFromServerString(string cardString)
    {
        // Fewer than nine fields throws IndexOutOfRangeException, and a non-numeric field makes
        // Convert.ToInt32 throw FormatException.
        string[] fields = cardString.Split('_');

        // Set before the other fields so that the skill is rebuilt for the loaded kind.
        StaticData = Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(Convert.ToInt32(fields[0]));
        evolutionLevel = Convert.ToInt32(fields[1]);
        trainingLevel = Convert.ToInt32(fields[2]);
        experience = Convert.ToInt32(fields[3]);
        minStatSprinter = Convert.ToInt32(fields[4]);
        minStatClimber = Convert.ToInt32(fields[5]);
        minStatBaroudeur = Convert.ToInt32(fields[6]);
        minStatRouleur = Convert.ToInt32(fields[7]);
        indexInDeck = Convert.ToInt32(fields[8]);
    }

	/// <summary>
	/// Writes only the ID, the four minimum stats and the deck index; training, evolution and
	/// experience are not saved. A null card gives an empty JSON, and the ID is left out when there
	/// is no static data.
	/// </summary>
	public static implicit operator JSON (CardData cardData) {
		JSON json = new JSON();
        if(cardData != null) {
            if (cardData.cardStaticData != null)
                json ["ID"] = cardData.cardStaticData.serialNumber;
            json ["sprint"] = cardData.minStatSprinter;
            json ["climb"] = cardData.minStatClimber;
            // "stayer" carries the rouleur stat and "adventurer" the baroudeur stat; the reverse
            // operator reads the same keys.
            json ["stayer"] = cardData.minStatRouleur;
            json ["adventurer"] = cardData.minStatBaroudeur;
            json ["indexInDeck"] = cardData.indexInDeck;
        }
		return json;
	}

	/// <summary>
	/// A null json gives a blank card with a warning. Training, evolution and experience always
	/// stay at 0, and the stats are read whether or not their keys are present.
	/// </summary>
	public static explicit operator CardData (JSON json) {
		CardData cardData = new CardData ();	
        if(json != null) {
            // ID
            if (json.fields.ContainsKey("ID")) {
                cardData.StaticData = Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(json.ToInt ("ID"));
            } else {
                // Should not happen unless cards have to be fetched from server without the ID
                cardData.StaticData = null;
            }

            // indexInDeck
            if (json.fields.ContainsKey("indexInDeck")) {
                cardData.indexInDeck = json.ToInt ("indexInDeck");
            } else {
                // Should not happen unless cards have to be fetched from server without the indexInDeck
                cardData.indexInDeck = NOT_IN_DECK_INDEX;
            }

            cardData.minStatSprinter = json.ToInt ("sprint");
            cardData.minStatClimber = json.ToInt ("climb");
            cardData.minStatRouleur = json.ToInt ("stayer");
            cardData.minStatBaroudeur = json.ToInt ("adventurer");
        } else {
            Debug.LogWarning ("json is null");
        }
		return cardData;
	}
}
