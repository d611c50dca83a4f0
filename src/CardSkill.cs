/*
 * Turns a card's skill name into a SkillId and sets its localized title, description, type and
 * cumulative flag. Effects are applied in two ways: ComputeEffects adds passive and leader bonuses
 * to the trial data of the other cards in a battle list, and ComputeActiveEffects runs active
 * skills and returns an ActiveSkillResult telling the caller which cards to refresh. The owner is
 * found by comparing each card's GetIndexInDeckForBattle with the owning CardData's, so the owner
 * never receives its own bonus. Battle state is reached through TrialController,
 * CardBattleController and GameDataManager singletons.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardSkill {
    public enum SkillId
    {
        None = 0,
        Altruist = 1,
        Balanced = 2,
        Charismatic = 3,
        DraftingMaster = 4,
        SprintExpertise = 5,
        ClimbExpertise = 6,
        StuntExpertise = 7,
        RideExpertise = 8,
        Inspiring = 9,
        NeverGiveUp = 10,
        Obstructive = 11,
        Specialist = 12,
        WheelToWheel = 13,
        Trickster = 14,
    }

    public enum SkillType
    {
        Passive,
        Active,
        LeaderSkill
    }
    
    /// <summary>
    /// Failed is returned when an active skill's condition is not met, and also for ids that have
    /// no active branch.
    /// </summary>
    public enum ActiveSkillResult {
        Failed,
        DoNothing,
        UpdateLauncher,
        UpdateLauncherTeam,
        UpdateOpponentTeam,
        UpdateEveryone
    }

    private string name = string.Empty;
    private SkillId id;
    /// <summary>
    /// Strength taken from the static SkillStat; its meaning depends on the id (stat bonus, gacha
    /// chance, or an amount split across stats).
    /// </summary>
    private float paramValue;
    private string description = string.Empty;
    private SkillType type;
    /// <summary>
    /// Set to true only for DraftingMaster in Init.
    /// </summary>
    private bool isCumulative = false;
    private CardData.StatType activeStat;
    /// <summary>
    /// Owning card, used for its battle index, family and name.
    /// </summary>
    private CardData cardData;

    public CardSkill(CardData data, string skillIdStr, float param) {
        cardData = data;
        Init(skillIdStr, param);
    }

    public SkillId ID { get { return id; } }
    public string Name { get { return name; } }
    public float ParamValue { get { return paramValue; } }
    public SkillType Type { get { return type; } }
    public bool IsCumulative { get { return isCumulative; } }
    public string Description { get { return description; } }
    public int IndexInDeck { get { return cardData.GetIndexInDeckForBattle(); } }

    /// <summary>
    /// Enum.Parse is case-sensitive and also accepts numeric strings. An undefined number such as
    /// "99" parses and then reaches the default warning. On a parse failure the id becomes None and
    /// the method returns before paramValue, name or description are set, so the type keeps its
    /// default, Passive.
    /// </summary>
    public void Init(string skillIdStr, float param) {
        try {
            id = (SkillId) System.Enum.Parse(typeof(SkillId), skillIdStr);
        }
        catch (System.Exception) {
            Debug.LogError("invalid skill ID " + skillIdStr);
            id = SkillId.None;
            return;
        }

        paramValue = param;
        switch (id)
        {
            case SkillId.Altruist:
                name = Localization.Get("SKILL_ALTRUIST_TITLE");
                description = Localization.Format("SKILL_ALTRUIST_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.Passive;
                break;
            case SkillId.Balanced:
                name = Localization.Get("SKILL_BALANCED_TITLE");
                description = Localization.Format("SKILL_BALANCED_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.Charismatic:
                name = Localization.Get("SKILL_CHARISMATIC_TITLE");
                description = Localization.Get("SKILL_CHARISMATIC_DESCRIPTION");
                isCumulative = false;
                type = SkillType.Active;
                break;
            case SkillId.DraftingMaster:
                name = Localization.Get("SKILL_DRAFTING_MASTER_TITLE");
                description = Localization.Format("SKILL_DRAFTING_MASTER_DESCRIPTION", paramValue);
                isCumulative = true;
                type = SkillType.Passive;
                break;
            case SkillId.SprintExpertise:
                name = Localization.Get("SKILL_SPRINT_EXPERTISE_TITLE");
                description = Localization.Format("SKILL_SPRINT_EXPERTISE_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.ClimbExpertise:
                name = Localization.Get("SKILL_CLIMB_EXPERTISE_TITLE");
                description = Localization.Format("SKILL_CLIMB_EXPERTISE_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.StuntExpertise:
                name = Localization.Get("SKILL_STUNT_EXPERTISE_TITLE");
                description = Localization.Format("SKILL_STUNT_EXPERTISE_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.RideExpertise:
                name = Localization.Get("SKILL_RIDE_EXPERTISE_TITLE");
                description = Localization.Format("SKILL_RIDE_EXPERTISE_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.Inspiring:
                name = Localization.Get("SKILL_INSPIRING_TITLE");
                description = Localization.Format("SKILL_INSPIRING_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.NeverGiveUp:
                name = Localization.Get("SKILL_NEVER_GIVE_UP_TITLE");
                description = Localization.Format("SKILL_NEVER_GIVE_UP_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.Active;
                break;
            case SkillId.Specialist:
                name = Localization.Get("SKILL_SPECIALIST_TITLE");
                description = Localization.Format("SKILL_SPECIALIST_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.LeaderSkill;
                break;
            case SkillId.WheelToWheel:
                name = Localization.Get("SKILL_WHEEL_TO_WHEEL_TITLE");
                description = Localization.Format("SKILL_WHEEL_TO_WHEEL_DESCRIPTION");
                isCumulative = false;
                type = SkillType.Active;
                break;
            case SkillId.Obstructive:
                name = Localization.Get("SKILL_OBSTRUCTIVE_TITLE");
                description = Localization.Format("SKILL_OBSTRUCTIVE_DESCRIPTION", paramValue);
                isCumulative = false;
                type = SkillType.Active;
                break;
            case SkillId.Trickster:
                name = Localization.Get("SKILL_TRICKSTER_TITLE");
                description = Localization.Format("SKILL_TRICKSTER_DESCRIPTION");
                isCumulative = false;
                type = SkillType.Active;
                break;
            default:
                Debug.LogWarning("Unimplemented skill ID " + id);
                break;
        }
    }

    /// <summary>
    /// Reads the type through the owner's Skill rather than this instance. Any type that is neither
    /// Active nor Passive is labelled as a leader skill.
    /// </summary>
    public string GetSkillTypeStr()
    {
        string typeStr = Localization.Get("SKILL_LEADER");
        if (cardData.Skill.Type == CardSkill.SkillType.Active) typeStr = Localization.Get("SKILL_ACTIVE");
        else if (cardData.Skill.Type == CardSkill.SkillType.Passive) typeStr = Localization.Get("SKILL_PASSIVE");

        return typeStr;
    }

    /// <summary>
    /// LCards is expected to hold the owner as well. Bonuses are added to the existing values, so
    /// each call stacks on top of earlier ones. Any card whose battle index equals the owner's is
    /// skipped.
    /// </summary>
    public void ComputeEffects(List<CardRepresentationForBattle> LCards)
    {
        Debug.Log("Computing effects for skill " + id + " of the card at position " + IndexInDeck+ "("+cardData.CardName+")");
        switch (id)
        {
            // Altruist and DraftingMaster both add paramValue to every stat of each other card.
            case SkillId.Altruist:
            case SkillId.DraftingMaster:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_AllStats += paramValue;
                    }
                }
                break;

            case SkillId.Balanced:
                // Counts the distinct families among all listed cards, the owner included, and
                // gives each other card count × paramValue. For example, Offroad, Offroad, Technic
                // and Specialist give 3, so with a paramValue of 2 each card gets +6.
                int balancedValue = 0;
                Dictionary<CardData.CardFamily, bool> ld = new Dictionary<CardData.CardFamily, bool>();
                for (int i = 0; i < LCards.Count; i++)
                {
                    CardRepresentationForBattle card = LCards[i];
                    CardData.CardFamily family = card.cardDataForTrial.GetCardData().Family;
                    if (!ld.ContainsKey(family))
                        ld.Add(family, true);
                }
                foreach (KeyValuePair<CardData.CardFamily, bool> kvp in ld) if (kvp.Value) balancedValue++;

                for (int i = 0; i < LCards.Count; i++)
                {
                    CardRepresentationForBattle card = LCards[i];
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_AllStats += balancedValue * paramValue;
                    }
                }
                break;

            case SkillId.SprintExpertise:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_Sprint += paramValue;
                    }
                }
                break;

            case SkillId.ClimbExpertise:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_Climb += paramValue;
                    }
                }
                break;
            case SkillId.RideExpertise:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_Ride += paramValue;
                    }
                }
                break;
            case SkillId.StuntExpertise:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        card.cardDataForTrial.SkillBonus_Stunt += paramValue;
                    }
                }
                break;

            // Splits paramValue over each card's weakest stats and rounds each share. For example,
            // 10 over two stats gives 5 each, while 10 over three gives RoundToInt(3.33) = 3 each,
            // 9 in total. BAROUDEUR maps to the Stunt bonus and ROULEUR to the Ride bonus.
            case SkillId.Inspiring:
                foreach (CardRepresentationForBattle card in LCards)
                {
                    if (card.cardDataForTrial.GetCardData().GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        List<CardData.StatType> l = card.cardDataForTrial.GetWeakestStatList();
                        foreach (CardData.StatType st in l)
                        {
                            int itemValue = Mathf.RoundToInt(paramValue / l.Count);
                            switch (st)
                            {
                                case CardData.StatType.SPRINTER:
                                    card.cardDataForTrial.SkillBonus_Sprint += itemValue;
                                    break;
                                case CardData.StatType.CLIMBER:
                                    card.cardDataForTrial.SkillBonus_Climb += itemValue;
                                    break;
                                case CardData.StatType.BAROUDEUR:
                                    card.cardDataForTrial.SkillBonus_Stunt += itemValue;
                                    break;
                                case CardData.StatType.ROULEUR:
                                    card.cardDataForTrial.SkillBonus_Ride += itemValue;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                break;
            case SkillId.Specialist:
                // The reference family is the first listed card's, so an empty list throws here.
                // The test compares the owner's family, not each receiving card's, so either every
                // other card gets the bonus or none does.
                CardData.CardFamily teamsCardFamily = LCards[0].cardDataForTrial.GetCardData().Family;
                foreach (CardRepresentationForBattle card in LCards)
                {
                    CardData cd = card.cardDataForTrial.GetCardData();
                    if (cd.GetIndexInDeckForBattle() != IndexInDeck)
                    {
                        if (cardData.Family == teamsCardFamily)
                        {
                            card.cardDataForTrial.SkillBonus_AllStats += paramValue;
                        }
                    }
                }
                break;
            case SkillId.None:
                break;
            // Active ids such as Charismatic reach this warning if they are passed here.
            default:
                Debug.LogWarning(id + " skill is not yet implemented");
                break;
        }
    }
    
    /// <summary>
    /// card is the launcher. The result starts as Failed and changes only when a branch applies its
    /// effect.
    /// </summary>
    public ActiveSkillResult ComputeActiveEffects(CardRepresentationForBattle card, List<CardRepresentationForBattle> LTeamCards, List<CardRepresentationForBattle> LOpponentCards)
    {
        Debug.Log("Computing effects for active skill "+id+" of the card at position "+IndexInDeck+"("+cardData.CardName+")");
        ActiveSkillResult result = ActiveSkillResult.Failed;
        switch (id)
        {
            case SkillId.Charismatic:
                // Only a player-controlled launcher adds gacha chance; an opponent launcher leaves
                // the result as Failed.
                if (!card.IsOpponent)
                {
                    Singleton<GameDataManager>.Instance.PlayerData.AddGachaChance(paramValue);
                    result = ActiveSkillResult.DoNothing;
                }
                break;
            case SkillId.NeverGiveUp:
                if ((TrialController.Instance.battleWinner == TrialController.BattleWinner.Opponent && !card.IsOpponent && LTeamCards.Contains(card)) ||  //In solo, case when the player lose but the card is under the opponent control but belongs to the player team
					(TrialController.Instance.IsMultiplayer && TrialController.Instance.battleWinner == TrialController.BattleWinner.Player && card.IsOpponent && LTeamCards.Contains(card))) { //In multi, case when the player win but the card is under the opponent control but belongs to the player team
                    // The bonus goes to the launcher only; if neither condition holds, the result
                    // stays Failed.
                    card.cardDataForTrial.SkillBonus_AllStats += paramValue;
                    result = ActiveSkillResult.UpdateLauncherTeam;
                }
                break;
            case SkillId.Obstructive:
                // The effect is handed to TrialController together with the launcher's side, so
                // nothing is changed here and DoNothing is returned.
                TrialController.Instance.ActivateObstructiveSkill(card.IsOpponent, this);
                result = ActiveSkillResult.DoNothing;
                break;
            case SkillId.Trickster:
                // Uses the stat of the current battle, and every opponent card switches using that
                // same stat.
                CardData.StatType type = CardBattleController.Instance.GetBattleStat();
                foreach(CardRepresentationForBattle c in LOpponentCards)
                    c.SwitchStatsWithSkillBonus(type);
                result = ActiveSkillResult.UpdateOpponentTeam;
                break;
            case SkillId.WheelToWheel:
                // Clears the skill bonuses of both teams, the launcher's side included.
                foreach(CardRepresentationForBattle c in LTeamCards)
                    c.ResetSkillBonus();
                foreach (CardRepresentationForBattle c in LOpponentCards)
                    c.ResetSkillBonus();
                result = ActiveSkillResult.UpdateEveryone;
                break;
            case SkillId.None:
                break;
            default:
                Debug.LogWarning(id + " skill is not yet implemented");
                break;
        }
        return result;
    }
}
