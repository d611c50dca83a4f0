/*
 * Holds the fixed definition of each card and converts it to and from WyrmTale JSON. The explicit
 * JSON cast is the only parsing path: the Array, List and Dictionary helpers each run every
 * element through it. The implicit cast writes the same keys back, so a key name must be changed
 * in both casts together. Family strings round-trip through the two family helpers, and unknown
 * values fall back to the specialist family.
 */
using UnityEngine;
using WyrmTale;
using System;
using System.Collections.Generic;
using System.Linq;

public class CardStaticData
{
	public int serialNumber;

	public string CardName;

	public string nationality;

	public string team;

	public CardData.CardFamily family;

	public CardRarity rarity;

	public int baseStatSprinter;

	public int baseStatClimber;

	public int baseStatBaroudeur;

	public int baseStatRouleur;

    public string SkillName = string.Empty;

	public float SkillStat;

	public CardSkill Skill;

    public string ImageName;

	/// <summary>
	/// Returns the stored stat for the given type. The value 10 is returned only when the type
	/// matches none of the four cases, and that case also logs a warning.
	/// </summary>
	public int GetBaseStat(CardData.StatType st)
	{
		int result = 10;

		switch (st)
		{
			case CardData.StatType.SPRINTER: result = this.baseStatSprinter; break;
			case CardData.StatType.CLIMBER: result = this.baseStatClimber; break;
			case CardData.StatType.BAROUDEUR: result = this.baseStatBaroudeur; break;
			case CardData.StatType.ROULEUR: result = this.baseStatRouleur; break;
			default: Debug.LogWarning("Should not be in default state"); break;
		}

		return result;
	}

	/// <summary>
	/// A value outside the four cases maps to "specialist", so the result is always a string that
	/// GetCardFamilyFromStr accepts.
	/// </summary>
	public static string GetCardFamilyStr(CardData.CardFamily family)
	{
		switch (family)
		{
			case CardData.CardFamily.Offroad: return "off-roader";
			case CardData.CardFamily.Polyvalent: return "polyvalent";
			case CardData.CardFamily.Specialist: return "specialist";
			case CardData.CardFamily.Technic: return "technic";
		}

		return "specialist";
	}

	/// <summary>
	/// Matching is exact and case-sensitive. Any other string, including null, yields Specialist.
	/// </summary>
	public static CardData.CardFamily GetCardFamilyFromStr(string familyStr)
	{
		switch(familyStr)
		{
			case "off-roader": return CardData.CardFamily.Offroad;
			case "polyvalent": return CardData.CardFamily.Polyvalent;
			case "specialist": return CardData.CardFamily.Specialist;
			case "technic" : return CardData.CardFamily.Technic;
		}

		return CardData.CardFamily.Specialist;
	}

	public static CardStaticData[] Array(JSON[] array)
	{
		return CardStaticData.List(array).ToArray();
	}

	public static List<CardStaticData> List(JSON[] array)
	{
		List<CardStaticData> this_list = new List<CardStaticData>();
		for (int this_i = 0; this_i < array.Length; this_i++)
		{
			this_list.Add((CardStaticData)array[this_i]);
		}
		return this_list;
	}

	/// <summary>
	/// Entries are keyed by serialNumber. Dictionary.Add throws if two entries share an ID, so
	/// duplicate IDs stop the whole build.
	/// </summary>
	public static Dictionary<int, CardStaticData> Dictionary(JSON[] array)
	{
		Dictionary<int, CardStaticData> this_dictionnary = new Dictionary<int, CardStaticData>();
		CardStaticData this_nKey;
		for (int this_i = 0; this_i < array.Length; this_i++)
		{
			this_nKey = ((CardStaticData)array[this_i]);
			this_dictionnary.Add(this_nKey.serialNumber, this_nKey);
		}
		return this_dictionnary;
	}

	//Conversions
	public static implicit operator JSON(CardStaticData cardStaticData)
	{
		// A null card yields an empty JSON object rather than null. ImageName and Skill are not
		// written; ImageName is rebuilt from the ID when the JSON is read back.
		JSON json = new JSON();

		if (cardStaticData != null)
		{
			json["ID"] = cardStaticData.serialNumber;
			json["name"] = cardStaticData.CardName;
			json["nationality"] = cardStaticData.nationality;
			json["team"] = cardStaticData.team;
			json["rarity"] = cardStaticData.rarity.ToString();
			// The key is spelled "familly", the same spelling the reading cast uses.
			json["familly"] = GetCardFamilyStr(cardStaticData.family);
			json["sprint"] = cardStaticData.baseStatSprinter;
			json["climb"] = cardStaticData.baseStatClimber;
			json["stayer"] = cardStaticData.baseStatRouleur;
			json["adventurer"] = cardStaticData.baseStatBaroudeur;
			json["type"] = cardStaticData.SkillName;
			json["base1"] = cardStaticData.SkillStat;
		}

		return json;
	}

	public static explicit operator CardStaticData(JSON json)
	{
		CardStaticData cardStaticData = new CardStaticData();
		if(json != null)
		{
			cardStaticData.serialNumber = json.ToInt("ID");
			// Zero-pads the ID to at least three digits, so ID 7 gives "007" and 1234 stays
			// "1234".
			cardStaticData.ImageName = string.Format("{0:000}", cardStaticData.serialNumber);
			cardStaticData.CardName = json.ToString("name");
			cardStaticData.nationality = json.ToString("nationality");
			cardStaticData.team = json.ToString("team");
			try
			{
				// Spaces become underscores and case is ignored before matching enum names. If
				// Enum.Parse throws on an unrecognised value, the rarity falls back to Common with
				// a warning.
				cardStaticData.rarity = (CardRarity)Enum.Parse(typeof(CardRarity), json.ToString("rarity").Replace(" ", "_"), true);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception(" + e + ")Parsed card rarity is incorrect : " + json.ToString("rarity"));
				cardStaticData.rarity = CardRarity.Common;
			}
			cardStaticData.family = CardStaticData.GetCardFamilyFromStr(json.ToString("familly"));
			cardStaticData.baseStatSprinter = json.ToInt("sprint");
			cardStaticData.baseStatClimber = json.ToInt("climb");
			cardStaticData.baseStatRouleur = json.ToInt("stayer");
			cardStaticData.baseStatBaroudeur = json.ToInt("adventurer");
            cardStaticData.SkillName = json.ToString("type");
			// base1 is read as a string and then parsed. If parsing fails, SkillStat keeps its
			// default of 0.
			string stringValueSkillStat = json.ToString("base1");
			float value = 0;
			if (float.TryParse(stringValueSkillStat, out value))
			{
				cardStaticData.SkillStat = value;
			}
		}
		else
		{
			Debug.LogWarning("json is null");

		}
		return cardStaticData;
	}
}
