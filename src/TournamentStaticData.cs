/*
 * Builds tournament definitions from JSON. List casts each array element through the explicit
 * operator. The operator copies the scalar keys, parses the start and end dates, splits the
 * semicolon-separated stage ids into EtapesId, and builds one ParticipationReward or PrizeReward
 * per element of the participationRewards and prizes arrays. Reward type strings are mapped to
 * RewardType by exact match. A null element gives a warning and a null entry in the list, while an
 * unparsable date or id throws out of the cast. The stored name is a localization key that Name
 * translates on each read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

[Serializable]
public class TournamentStaticData
{
    public class ParticipationReward
    {
        public RewardType RewardType;
        public int ParticipationNumber;
        public int RewardAmount;
    }

    public class PrizeReward
    {
        public int Rank;
        public int HigherRank;
        public int LowerRank;
        public int RewardAmount;
        public RewardType RewardType;
        /// <summary>
        /// Set only when RewardType is Card; otherwise it stays 0.
        /// </summary>
        public int CardId;
    }

    private string name;
    public string Name
    {
        get
        {
            // Each read looks the stored key up through Localization.Get. The setter stores the
            // raw key.
            return Localization.Get(name);
        }
        set
        {
            name = value;
        }
    }

    public string LeaderboardTag;

    public string ImageId;

    public string InfoPageURL;

    public DateTime StartTime;

    public DateTime EndTime;

    public int[] EtapesId;

    public string TypeOfTournament;

    public ParticipationReward[] Participations;

    public PrizeReward[] Prizes;

    /// <summary>
    /// The JSON conversion leaves this at -1.
    /// </summary>
    public int ScoreCount = -1;

    /// <summary>
    /// Gets a list of tournaments from an array of Json objects
    /// </summary>
    /// <returns>The list.</returns>
    /// <param name="array">Array.</param>
    public static List<TournamentStaticData> List(JSON[] array)
    {
        List<TournamentStaticData> list = new List<TournamentStaticData>();
        for (int i = 0; i < array.Length; i++)
        {
            list.Add((TournamentStaticData)array[i]);
        }
        return list;
    }

    /// <summary>
    /// Converts a Json object into a TournamentStaticData
    /// </summary>
    /// <returns>The tournament static data.</returns>
    /// <param name="json">Json.</param>
    public static explicit operator TournamentStaticData(JSON json)
    {
        if (json != null)
        {
            TournamentStaticData tournament = new TournamentStaticData();
            tournament.Name = json.ToString("name");
            tournament.ImageId = json.ToString("imageID");
            tournament.InfoPageURL = json.ToString("infoPageURL");
            tournament.LeaderboardTag = json.ToString("leaderboardTag");
            // DateTime.Parse throws on a string it cannot read.
            tournament.StartTime = DateTime.Parse( json.ToString("startDate"));
            tournament.EndTime = DateTime.Parse(json.ToString("endDate"));
            string id = json.ToString("etapeID");
            // For example, "3;7;12" gives EtapesId [3, 7, 12]. An empty segment, such as one from
            // a trailing ';', makes Convert.ToInt32 throw.
            string[] idList = id.Split(';');
            tournament.EtapesId = new int[idList.Length];
            int counter = 0;
            foreach(string s in idList)
            {
                tournament.EtapesId[counter] = Convert.ToInt32(s);
                counter++;
            }
            tournament.TypeOfTournament = json.ToString("typeOfTournament");
            // Sized to the participation reward array, so every slot is filled.
            JSON[] par = json.ToArray<JSON>("participationRewards");
            tournament.Participations = new ParticipationReward[par.Length];
            counter = 0;
            foreach (JSON participations in par)
            {
                ParticipationReward reward = new ParticipationReward();
                reward.ParticipationNumber = participations.ToInt("nbparticipations");
                reward.RewardAmount = participations.ToInt("reward_amount");
                string myRewardType = participations.ToString("reward_type");
                // Strings other than these five, "energy" and "card" included, leave RewardType at
                // the enum's default value.
                if (myRewardType == "soft_currency")
                    reward.RewardType = RewardType.SoftCurrency;
                else if (myRewardType == "hard_currency")
                    reward.RewardType = RewardType.HardCurrency;
                else if (myRewardType == "gacha")
                    reward.RewardType = RewardType.NormalGacha;
                else if (myRewardType == "super_gacha")
                    reward.RewardType = RewardType.SuperGacha;
                else if (myRewardType == "hyper_gacha")
                    reward.RewardType = RewardType.HyperGacha;
                tournament.Participations[counter] = reward;
                counter++;
            }
            JSON[] rw = json.ToArray<JSON>("prizes");
            // One PrizeReward per element, in array order.
            tournament.Prizes = new PrizeReward[rw.Length];
            counter = 0;
            foreach (JSON prizes in rw)
            {
                PrizeReward reward = new PrizeReward();
                reward.Rank = prizes.ToInt("rank");
                reward.HigherRank = prizes.ToInt("higher_rank");
                reward.LowerRank = prizes.ToInt("lower_rank");
                reward.RewardAmount = prizes.ToInt("reward_amount");
                string myRewardType = prizes.ToString("reward_type");
                if (myRewardType == "soft_currency")
                    reward.RewardType = RewardType.SoftCurrency;
                else if (myRewardType == "hard_currency")
                    reward.RewardType = RewardType.HardCurrency;
                else if (myRewardType == "gacha")
                    reward.RewardType = RewardType.NormalGacha;
                else if (myRewardType == "super_gacha")
                    reward.RewardType = RewardType.SuperGacha;
                else if (myRewardType == "hyper_gacha")
                    reward.RewardType = RewardType.HyperGacha;
                else if (myRewardType == "card")
                    reward.RewardType = RewardType.Card;
                // This check runs after the mapping, so cardID is read only when reward_type was
                // exactly "card".
                if (reward.RewardType == RewardType.Card)
                {
                    reward.CardId = prizes.ToInt("cardID");
                }
                tournament.Prizes[counter] = reward;
                counter++;
            }

            return tournament;
        }
        else
        {
            Debug.LogWarning("json is null");
            // Unlike the race and stage casts, a null object gives null here rather than an empty
            // instance.
            return null;
        }
    }
}
