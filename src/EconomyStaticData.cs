/*
 * Reads game economy settings from a single JSON object into plain fields, fixed-size arrays and
 * reward lists. Each field comes from one named key, and numbered keys are filled in loops. The
 * nested daily and coupon reward arrays become DailyReward entries by mapping type strings to
 * RewardType. When the JSON is null, only a warning is logged, and the returned object keeps its
 * starting values: zeroed arrays and empty lists.
 */
using UnityEngine;
using WyrmTale;
using System;
using System.Collections.Generic;

public class EconomyStaticData 
{
	/// <summary>
	/// Holds the coin and gacha amounts for one solo tier. StageRewards stores tiers 1 to 4 at
	/// indices 0 to 3.
	/// </summary>
	public struct StageReward
	{
		public int Coins;
		public int Gacha;
	}

	public struct DailyReward
	{
		public RewardType Type;
		public int Amount;
		/// <summary>
		/// Filled only for daily rewards; coupon rewards leave it at 0.
		/// </summary>
		public float Probability;
	}

	/// <summary>
	/// Wraps the day-by-day rewards of one rank. Entries of RanksDailyReward follow the order of
	/// the outer dailyRewards array.
	/// </summary>
	public struct RankDailyReward
	{
		public List<DailyReward> DailyRewards;
	}

	public int MaxEnergy;
	public int OneEnergyRefillSeconds;
	public int CardLimit;
	public int SoloPlayEnergyCost;
	public int MultiPlayEnergyCost;
	public int MultiRefreshEnergyCost;
	public int FBFriendEnergyReward;

	/// <summary>
	/// Index 0 is the hardest difficulty and 3 the easiest, as filled in the JSON cast.
	/// </summary>
	public int[] MultiHonorPoints = new int[4];
	public StageReward[] StageRewards = new StageReward[4];
	public int RewardNormalGachaMultiWin;
	public int RewardNormalGachaMultiDraw;
	public int RewardNormalGachaMultiLoose;
	public int RewardSuperGachaSoloMissionFirstComplete;
	public int RewardSuperGachaSoloRaceFirstComplete;
	/// <summary>
	/// Indexed 0 to 4 in the order evolutionUCCost, evolutionRCost, evolutionSRCost,
	/// evolutionURCost, evolutionECost.
	/// </summary>
	public int[] EvolutionCost = new int[5];
	public int TrainingCostPerXP;
	public int RaceUnlockWaitDays;

	public int[] StarsProgression = new int[5];
	public int[] NPCScores = new int[3];
	public int[] GachaCosts = new int[3];

	public float CoinCost, EnergyCost;

	public int XpToCoin;

	public List<int> HonorPointsPerLvl = new List<int>();
	public List<RankDailyReward> RanksDailyReward = new List<RankDailyReward>();
	public List<DailyReward> CouponsReward = new List<DailyReward>();


	//Conversions
	public static explicit operator EconomyStaticData(JSON json)
	{
		EconomyStaticData economyStaticData = new EconomyStaticData();
		if (json != null)
		{
			economyStaticData.MaxEnergy = json.ToInt("maxEnergy");
			economyStaticData.OneEnergyRefillSeconds = json.ToInt("oneEnergyRefillSeconds");
			economyStaticData.CardLimit = json.ToInt("cardLimit");
			economyStaticData.SoloPlayEnergyCost = json.ToInt("soloPlayEnergyCost");
			economyStaticData.MultiPlayEnergyCost = json.ToInt("multiPlayEnergyCost");
			economyStaticData.MultiRefreshEnergyCost = json.ToInt("multiRefreshEnergyCost");
			economyStaticData.FBFriendEnergyReward = json.ToInt("fbFriendEnergyReward");
			
			economyStaticData.MultiHonorPoints[0] = json.ToInt("rewardMultiHonorHardest");
			economyStaticData.MultiHonorPoints[1] = json.ToInt("rewardMultiHonorHarder");
			economyStaticData.MultiHonorPoints[2] = json.ToInt("rewardMultiHonorNormal");
			economyStaticData.MultiHonorPoints[3] = json.ToInt("rewardMultiHonorEasy");

			economyStaticData.RewardNormalGachaMultiWin = json.ToInt("rewardNormalGachaMultiWin");
			economyStaticData.RewardNormalGachaMultiDraw = json.ToInt("rewardNormalGachaMultiDraw");
			economyStaticData.RewardNormalGachaMultiLoose = json.ToInt("rewardNormalGachaMultiLoose");
			economyStaticData.RewardSuperGachaSoloMissionFirstComplete = json.ToInt("rewardSuperGachaSoloMissionFirstComplete");
			economyStaticData.RewardSuperGachaSoloRaceFirstComplete = json.ToInt("rewardSuperGachaSoloRaceFirstComplete");

			// Array elements of a struct type are variables, so assigning Coins and Gacha here
			// updates the stored entries directly. Keys are numbered from 1, so i = 0 reads
			// rewardCoinsSoloTier1.
			for(int i = 0; i < 4; i++)
			{
				economyStaticData.StageRewards[i].Coins = json.ToInt("rewardCoinsSoloTier" + (i+1));
				economyStaticData.StageRewards[i].Gacha = json.ToInt("rewardNormalGachaSoloTier" + (i + 1));
			}

			economyStaticData.TrainingCostPerXP = json.ToInt("trainingCostPerXP");
			economyStaticData.EvolutionCost[0] = json.ToInt("evolutionUCCost");
			economyStaticData.EvolutionCost[1] = json.ToInt("evolutionRCost");
			economyStaticData.EvolutionCost[2] = json.ToInt("evolutionSRCost");
			economyStaticData.EvolutionCost[3] = json.ToInt("evolutionURCost");
			economyStaticData.EvolutionCost[4] = json.ToInt("evolutionECost");
			economyStaticData.RaceUnlockWaitDays = json.ToInt("raceUnlockWaitDays");

			// scoreStar1 to scoreStar5 fill indices 0 to 4. The loop bound equals the array size
			// set where the field is declared, so raising one without the other throws
			// IndexOutOfRangeException.
			for(int i = 0; i < 5; i++)
			{
				economyStaticData.StarsProgression[i] = json.ToInt("scoreStar" + (i+1));
			}

			for(int i = 0; i < 3; i++)
			{
				economyStaticData.NPCScores[i] = json.ToInt("soloScoreNPC" + (i+1));
			}

			// Indices follow the order normal, super, hyper.
			economyStaticData.GachaCosts[0] = json.ToInt("normalGachaCost");
			economyStaticData.GachaCosts[1] = json.ToInt("superGachaCost");
			economyStaticData.GachaCosts[2] = json.ToInt("hyperGachaCost");

			economyStaticData.CoinCost = json.ToFloat("coinCost");
			economyStaticData.EnergyCost = json.ToFloat("energyCost");
			economyStaticData.XpToCoin = json.ToInt("xpToCoin");

			economyStaticData.HonorPointsPerLvl = new List<int>(json.ToArray<int>("rankings"));

			economyStaticData.RanksDailyReward = new List<RankDailyReward>();
			// dailyRewards is an array of arrays: the outer index is the rank, and each inner
			// array lists that rank's rewards by day.
			List<JSON[]> ranksArray = new List<JSON[]>(json.ToArray<JSON[]>("dailyRewards"));
			for(int i = 0; i < ranksArray.Count; ++i)
			{
				RankDailyReward rankDailyReward = new RankDailyReward();
				rankDailyReward.DailyRewards = new List<DailyReward>();
				JSON[] dailyRewards = ranksArray[i];
				for(int day = 0; day < dailyRewards.Length; ++day)
				{
					DailyReward dailyReward = new DailyReward();
					// Daily entries read their type from the "Reward" key, while coupons use
					// "Type". An unknown string only logs a warning and leaves Type at
					// default(RewardType); the entry is still added.
					string rewardType = dailyRewards[day].ToString("Reward");
					if (rewardType == "soft_currency")
					{
						dailyReward.Type = RewardType.SoftCurrency;
					}
					else if (rewardType == "hard_currency")
					{
						dailyReward.Type = RewardType.HardCurrency;
					}
					else if (rewardType == "gacha")
					{
						dailyReward.Type = RewardType.NormalGacha;
					}
					else if (rewardType == "super_gacha")
					{
						dailyReward.Type = RewardType.SuperGacha;
					}
					else if (rewardType == "hyper_gacha")
					{
						dailyReward.Type = RewardType.HyperGacha;
					}
					else
					{
						Debug.LogWarning("Unknown reward type");
					}
					dailyReward.Amount = dailyRewards[day].ToInt("Amount");
					dailyReward.Probability = dailyRewards[day].ToFloat("Probability");
					rankDailyReward.DailyRewards.Add(dailyReward);
				}
				economyStaticData.RanksDailyReward.Add(rankDailyReward);
			}

			// Coupons are a flat array with one reward per entry, and no Probability key is read
			// for them.
			List<JSON> couponDatas = new List<JSON>(json.ToArray<JSON>("couponsRewards"));
			economyStaticData.CouponsReward = new List<DailyReward>();
			for (int coupon = 0; coupon < couponDatas.Count; ++coupon)
			{
				DailyReward dailyReward = new DailyReward();
				string rewardType = couponDatas[coupon].ToString("Type");
				if (rewardType == "soft_currency")
				{
					dailyReward.Type = RewardType.SoftCurrency;
				}
				else if (rewardType == "hard_currency")
				{
					dailyReward.Type = RewardType.HardCurrency;
				}
				else if (rewardType == "gacha")
				{
					dailyReward.Type = RewardType.NormalGacha;
				}
				else if (rewardType == "super_gacha")
				{
					dailyReward.Type = RewardType.SuperGacha;
				}
				else if (rewardType == "hyper_gacha")
				{
					dailyReward.Type = RewardType.HyperGacha;
				}
				else
				{
					Debug.LogWarning("Unknown reward type");
				}
				dailyReward.Amount = couponDatas[coupon].ToInt("Amount");
				economyStaticData.CouponsReward.Add(dailyReward);
			}
		}
		else
		{
			Debug.LogWarning("json is null");
		}
		return economyStaticData;
	}
}
