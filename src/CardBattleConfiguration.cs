/*
 * Holds the settings of one card battle, from its localized name and scene to the stats it is
 * fought on and where its foe cards come from, and converts them to and from WyrmTale JSON.
 * Writing covers every setting except the runtime list of trial foe cards, and reading fills
 * missing or unparsable values with defaults. Before a battle, PrepareFoeCardData picks the foe
 * card source. It either keeps the caller's list or calls Shuffle on the configured list, and the
 * getters then read from that source by index or at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CardBattleConfiguration {

	public enum FoeTeamNumber {
		BATTLE_AGAINST_1 = 1,
		BATTLE_AGAINST_2,
		BATTLE_AGAINST_3,
		BATTLE_AGAINST_4,
		BATTLE_AGAINST_5
	};

    public string   name = "Battle";
    public string 	battleType = string.Empty;
    public bool 	isMandatory = true;
    public float 	probability = 1f;
    public float 	elevation = 100;
    public string	sceneName = "CardBattle";
    public int		splinesId = 1;
    
    public float								kmPosition;
    public CardData.StatType      	battleStat;
    /// <summary>
    /// Only when true is battleSecondStat written to JSON, and the reader sets this flag from
    /// whether that key is present and parses.
    /// </summary>
    public bool                		battleWithTwoStats;
    public CardData.StatType  	battleSecondStat = CardData.StatType.CLIMBER;

    public FoeTeamNumber    	foeTeamNumber = FoeTeamNumber.BATTLE_AGAINST_3;			// Foe Team

    public bool         		hideFoeCardValues;
    public bool					chooseBestCard;
    public bool 				useFoe1AsLeader;

    public bool 				useFoeCardDataForTrialFromController;
    public bool					getFoeCardDataFromList;
    public List<CardData>   	foeCardDataList;
    /// <summary>
    /// Set only by PrepareFoeCardData, which stores the caller's list reference rather than a copy.
    /// It is never written to JSON, so a loaded configuration keeps it null until that call.
    /// </summary>
    protected List<CardDataForTrial> foeCardDataForTrialFromController;

    public string GetCardBattleName()
    {
        return Localization.Get(name);
    }
    
    public string GetCardBattleSceneName()
    {
        return sceneName;
    }

    /// <summary>
    /// The enum values equal the foe card counts, so the cast is the count: BATTLE_AGAINST_5 gives
    /// 5.
    /// </summary>
    public static int GetFoeTeamNumberNbCards(CardBattleConfiguration.FoeTeamNumber ftn)
 	{
 		return (int) ftn;
 	}

    /// <summary>
    /// An unset list or an index outside 0..Count-1 gives null rather than an exception.
    /// </summary>
    public CardDataForTrial GetFoeCardDataForTrialFromController(int index)
    {
        if (foeCardDataForTrialFromController != null && 0 <= index && index < foeCardDataForTrialFromController.Count)
            return foeCardDataForTrialFromController[index];
        return null;
    }

    /// <summary>
    /// Needs PrepareFoeCardData to have stored a non-empty list. The integer Random.Range excludes
    /// its upper bound, so the pick is one of indices 0..Count-1. The entry is marked usable before
    /// it is returned, and nothing is removed, so later calls can return the same entry.
    /// </summary>
    public CardDataForTrial GetFoeRandomCardDataForTrialFromController()
    {
        CardDataForTrial cardData = foeCardDataForTrialFromController[UnityEngine.Random.Range(0, foeCardDataForTrialFromController.Count)];
        cardData.SetUsable(true);
        return cardData;
    }

    public CardData GetFoeCardData(int index)
    {
        if (foeCardDataList != null && 0 <= index && index < foeCardDataList.Count)
            return foeCardDataList[index];
        return null;
    }
    
    /// <summary>
    /// With the controller flag set, the passed list is kept and foeCardDataList is ignored.
    /// Otherwise, with getFoeCardDataFromList set, Shuffle runs only when the list holds at least
    /// as many cards as the team needs, e.g. 3 for BATTLE_AGAINST_3. A shorter or null list is left
    /// as it is and only a warning is logged. With neither flag set, nothing changes.
    /// </summary>
    public void PrepareFoeCardData(List<CardDataForTrial> foeCardDataForTrialFromTrialController)
    {
        if (useFoeCardDataForTrialFromController)
            foeCardDataForTrialFromController = foeCardDataForTrialFromTrialController;
        else
        {
            int nbFoeCards = CardBattleConfiguration.GetFoeTeamNumberNbCards(foeTeamNumber);
            if (getFoeCardDataFromList)
            {
                if (foeCardDataList != null && foeCardDataList.Count >= nbFoeCards)
                {
                    foeCardDataList.Shuffle();
                }
                else
                {
                    Debug.LogWarning("foeCardDataListForRandomGeneration has not enough elements (" + (foeCardDataList == null ? "NULL" : foeCardDataList.Count.ToString()) + ")");
                }
            }
        }

    }

    public String GetChallengeDesc()
    {
        return Localization.Get(battleType);
    }

    /// <summary>
    /// Handles four stat types; any other value falls through the switch and yields an empty label.
    /// </summary>
    private string GetStatStr(CardData.StatType statType)
    {
        string statStr = string.Empty;

        switch (statType)
        {
            case CardData.StatType.SPRINTER: statStr = Localization.Get("CHALLENGE_STAT_SPRINTER"); break;
            case CardData.StatType.CLIMBER: statStr = Localization.Get("CHALLENGE_STAT_CLIMBER"); break;
			case CardData.StatType.BAROUDEUR: statStr = Localization.Get("CHALLENGE_STAT_STUNT"); break;
            case CardData.StatType.ROULEUR: statStr = Localization.Get("CHALLENGE_STAT_WHEELER");  break;
        }

        return statStr;
    }

    /// <summary>
    /// With two stats, e.g. SPRINTER then CLIMBER, both labels fill the two-stat format; otherwise
    /// battleSecondStat is ignored.
    /// </summary>
    public String GetStatBattleDesc()
    {
        string first_stat = GetStatStr(battleStat);
        if (battleWithTwoStats)
        {
            string second_stat = GetStatStr(battleSecondStat);
            return Localization.Format("CHALLENGE_TWO_STAT_STRING", first_stat, second_stat);
        }
        return Localization.Format("CHALLENGE_STAT_STRING", first_stat);
    }

    #region Serialisation
    
    public static CardBattleConfiguration[] Array(WyrmTale.JSON[] array)
    {
        return List(array).ToArray();
    }

    /// <summary>
    /// Each element goes through the explicit operator below, so output order matches input order
    /// and a null element becomes a default-valued configuration with a warning.
    /// </summary>
    public static List<CardBattleConfiguration> List(WyrmTale.JSON[] array)
    {
        List<CardBattleConfiguration> list = new List<CardBattleConfiguration>();
        for (int i = 0; i < array.Length; i++)
        {
            list.Add((CardBattleConfiguration) array[i]);
        }
        return list;
    }
    
    /// <summary>
    /// A null configuration gives an empty JSON object. Enums are stored by member name and
    /// splinesId as text. Leaving out battleSecondStat when battleWithTwoStats is false is how the
    /// reader recovers that flag. Foe cards are converted one by one.
    /// </summary>
    public static implicit operator WyrmTale.JSON(CardBattleConfiguration cardBattleConfiguration)
    {
        WyrmTale.JSON json = new WyrmTale.JSON();

        if (cardBattleConfiguration != null)
        {
            json["name"] = cardBattleConfiguration.name;
            json["battleType"] = cardBattleConfiguration.battleType;
            json["isMandatory"] = cardBattleConfiguration.isMandatory;
            json["probability"] = cardBattleConfiguration.probability;
            json["elevation"] = cardBattleConfiguration.elevation;
            json["sceneName"] = cardBattleConfiguration.sceneName;
            json["splinesId"] = cardBattleConfiguration.splinesId.ToString();

            json["kmPosition"] = cardBattleConfiguration.kmPosition;
			json["battleStat"] = cardBattleConfiguration.battleStat.ToString();
            if (cardBattleConfiguration.battleWithTwoStats)
            {
				json["battleSecondStat"] = cardBattleConfiguration.battleSecondStat.ToString();        
            }
			json["hideFoeCardValues"] = cardBattleConfiguration.hideFoeCardValues;
            json["chooseBestCard"] = cardBattleConfiguration.chooseBestCard;
            json["useFoe1AsLeader"] = cardBattleConfiguration.useFoe1AsLeader;

            json["useFoeCardDataForTrialFromController"] = cardBattleConfiguration.useFoeCardDataForTrialFromController;

            json["getFoeCardDataFromList"] = cardBattleConfiguration.getFoeCardDataFromList;
            json["foeTeamNumber"] = cardBattleConfiguration.foeTeamNumber.ToString();

            WyrmTale.JSON[] foeCardData = new WyrmTale.JSON[cardBattleConfiguration.foeCardDataList.Count];
            for (int i = 0; i < cardBattleConfiguration.foeCardDataList.Count; i++)
            {
                foeCardData[i] = cardBattleConfiguration.foeCardDataList[i];
            }
            json["foeCardDataList"] = foeCardData;
        }

        return json;
    }

    /// <summary>
    /// Starts from a new instance, so a null json returns the field defaults; missing probability
    /// and splinesId fall back to 1.
    /// </summary>
    public static explicit operator CardBattleConfiguration(WyrmTale.JSON json)
    {
        CardBattleConfiguration data = new CardBattleConfiguration();

        if (json != null)
        {
            data.name = json.ToString("name");
            data.battleType = json.ToString("battleType");
            data.isMandatory = json.ToBoolean("isMandatory");
            if (json.fields.ContainsKey("probability"))
                data.probability = json.ToFloat("probability");
            else
                data.probability = 1f;
            data.elevation = json.ToFloat("elevation");
            data.sceneName = json.ToString("sceneName");
        
            if (json.fields.ContainsKey("splinesId"))
                data.splinesId = json.ToInt("splinesId");
            else
                data.splinesId = 1;
            
            data.kmPosition = json.ToFloat("kmPosition");

            // Enum.Parse ignores case here, so "climber" matches CLIMBER. An unknown or missing
            // name throws, and SPRINTER is used with a logged warning.
            try
            {
                data.battleStat = (CardData.StatType) (Enum.Parse(typeof(CardData.StatType), json.ToString("battleStat"), true));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Exception(" + (ex != null ? ex.ToString() : "NULL") + ")Parsed CardData.StatType is incorrect : " + json.ToString("battleStat"));
                data.battleStat = CardData.StatType.SPRINTER;
            }

            // The flag is raised before parsing and dropped if the parse throws. The failed
            // assignment then leaves battleSecondStat at its CLIMBER default.
            if (json.fields.ContainsKey("battleSecondStat"))
            {
                try
                {
                    data.battleWithTwoStats = true;
                    data.battleSecondStat = (CardData.StatType) (Enum.Parse(typeof(CardData.StatType), json.ToString("battleSecondStat"), true));
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Exception(" + (ex != null ? ex.ToString() : "NULL") + ")Parsed CardData.StatType is incorrect : " + json.ToString("battleSecondStat"));
                    data.battleWithTwoStats = false;
                }
            }
            else
                data.battleWithTwoStats = false;
			
			data.hideFoeCardValues = json.ToBoolean("hideFoeCardValues");
            data.chooseBestCard = json.ToBoolean("chooseBestCard");
            data.useFoe1AsLeader = json.ToBoolean("useFoe1AsLeader");

            data.useFoeCardDataForTrialFromController = json.ToBoolean("useFoeCardDataForTrialFromController");

            data.getFoeCardDataFromList = json.ToBoolean("getFoeCardDataFromList");

            // Read by member name, e.g. "battle_against_4" means 4 foe cards. A bad value falls
            // back to BATTLE_AGAINST_3, the field default.
            try
            {
                data.foeTeamNumber = (FoeTeamNumber) (Enum.Parse(typeof (FoeTeamNumber), json.ToString("foeTeamNumber"), true));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Exception(" + (ex != null ? ex.ToString() : "NULL") + ")Parsed FoeTeamNumber is incorrect : " + json.ToString("foeTeamNumber"));
                data.foeTeamNumber = FoeTeamNumber.BATTLE_AGAINST_3;
            }

            data.foeCardDataList = CardData.List(json.ToArray<WyrmTale.JSON>("foeCardDataList"));
        }
        else
        {
            Debug.LogWarning("json is null");
        }

        return data;
    }

    #endregion
}
