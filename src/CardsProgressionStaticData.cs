/*
 * Holds card level and evolution tables loaded from JSON and answers lookups by rarity, using the
 * rarity's enum value as the list index. XPNeeded holds the XP for each level step:
 * TotalXPNeededForLevel adds the steps up, and LevelForExperienceAndRarity subtracts them back
 * off.
 */
using UnityEngine;
using WyrmTale;
using System.Collections.Generic;

public class CardsProgressionStaticData 
{
	public const int EvolutionMax = 4;
	public List<int> MaximumLevel;
	public List<int> MaximumEvolution;
	public List<int> BaseXPGrantedByRarityByEvo;
	public List<int> XPNeeded;
	public float XPGrantedRatio;

	public int MaximumLevelForRarity(CardRarity rarity)
	{
		return MaximumLevel[(int)rarity];
	}

	public int MaximumEvolutionForRarity(CardRarity rarity)
	{
		return MaximumEvolution[(int)rarity];
	}

	public int BaseXPGrantedForRarityAndEvo(CardRarity rarity, int evolutionLevel)
	{
		// The table holds five entries per rarity, so rarity index 2 with evolution 3 reads entry
		// 13.
		return BaseXPGrantedByRarityByEvo[((int)rarity) * 5 + evolutionLevel];
	}

	public int TotalXPNeededForLevel(int level)
	{
		int total = 0;
		// The sum includes the given level, covering XPNeeded[0] through XPNeeded[level].
		for (int i = 0; i <= level; i++)
		{
			total += this.XPNeeded[i];
		}
		return total;
	}

	public int LevelForExperienceAndRarity(int experience, CardRarity rarity)
	{
		int maxLvl = MaximumLevelForRarity(rarity);
		int lvl = 0;
		// With XPNeeded starting 10, 20: 30 XP reaches exactly 0 at level 1 and returns 1, while
		// 25 XP overshoots at level 1 and returns 0. If the loop never breaks, lvl ends at maxLvl
		// + 1 and the result is maxLvl.
		for (lvl = 0; lvl <= maxLvl; lvl++)
		{
			experience -= this.XPNeeded[lvl];
			if (experience <= 0)
				break;
		}

		if (experience == 0)
			return lvl;

		return lvl-1;
	}

	//Conversions
	public static explicit operator CardsProgressionStaticData(JSON json)
	{
		CardsProgressionStaticData cardProgressionStaticData = new CardsProgressionStaticData();
		if (json != null)
		{
			cardProgressionStaticData.MaximumLevel = new List<int>(json.ToArray<int>("MaximumLevel"));
			cardProgressionStaticData.MaximumEvolution = new List<int>(json.ToArray<int>("MaximumEvolution"));
			cardProgressionStaticData.BaseXPGrantedByRarityByEvo = new List<int>(json.ToArray<int>("BaseXPGrantedByRarityByEvo"));
			cardProgressionStaticData.XPNeeded = new List<int>(json.ToArray<int>("XPNeeded"));
			cardProgressionStaticData.XPGrantedRatio = json.ToFloat("XPGrantedRatio");
		}
		else
		{
			Debug.LogWarning("json is null");
		}
		return cardProgressionStaticData;
	}
}
