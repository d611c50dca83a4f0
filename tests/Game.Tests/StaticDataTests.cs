/*
 * Checks that GameDataManager parses the data files shipped under Resources/Data, and that message
 * data survives a round trip through a JSON message body. The first test stores each file's MD5
 * checksum under its name in SaveLoadManager, calls the five loaders, spot-checks cards, races,
 * stages, card progression, economy and tournaments, and finally requires that no error was
 * logged. The second test serialises a BelviniaMessageData, rebuilds it from the text alone, and
 * also feeds in text that is not message data.
 */
using System;
using UnityEngine;
using WyrmTale;
using Xunit;

public class StaticDataTests
{
	public StaticDataTests()
	{
		// xUnit builds a new instance of this class for each test, so every test begins right
		// after ResetEngine.
		GameHarness.ResetEngine();
	}

	[Fact]
	public void GameDataManagerReadsTheShippedStaticData()
	{
		// BelviniaManager.SynchronizeFiles stores each data file's checksum under the file's name.
		foreach (string fileId in new[] { "CyclingStarsCards", "RacesData", "CardProgression", "Economy", "Tournaments" })
		{
			TextAsset file = (TextAsset)Resources.Load("Data/" + fileId, typeof(TextAsset));
			SaveLoadManager.Instance.SetString(fileId, MD5Helper.GetMd5Hash(file.text));
		}
		GameDataManager data = Singleton<GameDataManager>.Instance;
		data.LoadCardsData();
		data.LoadRacesData();
		data.LoadCardsProgressionData();
		data.LoadEconomyData();
		data.LoadTournamentsData();

		Assert.Equal(80, data.albumData.Count);
		CardStaticData card = data.GetCardStaticDataFromSerialNumber(76);
		Assert.Equal("Adrien Roux", card.CardName);
		Assert.Equal("076", card.ImageName);
		Assert.Equal(CardRarity.Ultra_Rare, card.rarity);
		Assert.Equal(CardData.CardFamily.Specialist, card.family);
		Assert.Equal(95, card.baseStatSprinter);
		Assert.Equal(67, card.baseStatRouleur);
		Assert.Equal(62, card.baseStatBaroudeur);
		Assert.Equal("SprintExpertise", card.SkillName);
		Assert.Equal(8f, card.SkillStat);

		Assert.Equal(3, data.Races.Count);
		Assert.True(data.Races[1].RaceStaticData.Locked);
		Assert.Equal("Criterium", data.Races[0].RaceStaticData.RaceImage);
		Assert.Equal(new Vector2(-2.5f, 46.5f), data.Races[0].RaceStaticData.TopLeftMap);
		// Stages is one flat list across all races: its fifth entry belongs to race 1, where it is
		// stage number 2.
		StageStaticData stage = data.Stages[4].StageStaticData;
		Assert.Equal(1, stage.RaceId);
		Assert.Equal(2, stage.StageNumber);
		Assert.Equal("Stage_04", stage.StageConfiguration);

		Assert.Equal(20, data.CardsProgress.MaximumLevelForRarity(CardRarity.Rare));
		Assert.Equal(200, data.CardsProgress.BaseXPGrantedForRarityAndEvo(CardRarity.Rare, 3));
		Assert.Equal(0.5f, data.CardsProgress.XPGrantedRatio);

		EconomyStaticData economy = data.EconomyData;
		Assert.Equal(30, economy.MaxEnergy);
		Assert.Equal(0.01f, economy.CoinCost);
		Assert.Equal(new[] { 0, 200, 600 }, economy.HonorPointsPerLvl);
		EconomyStaticData.DailyReward reward = economy.RanksDailyReward[2].DailyRewards[1];
		Assert.Equal(RewardType.SuperGacha, reward.Type);
		Assert.Equal(1, reward.Amount);
		Assert.Equal(0.9f, reward.Probability);
		Assert.Equal(7, economy.CouponsReward.Count);
		Assert.Equal(RewardType.HyperGacha, economy.CouponsReward[6].Type);

		TournamentStaticData tournament = data.TournamentsList[0];
		Assert.Equal(new[] { 0, 1, 2 }, tournament.EtapesId);
		Assert.Equal(new DateTime(2026, 11, 1), tournament.StartTime);
		Assert.Equal(10, tournament.Participations[1].ParticipationNumber);
		Assert.Equal(RewardType.SuperGacha, tournament.Participations[1].RewardType);
		Assert.Equal(RewardType.Card, tournament.Prizes[0].RewardType);
		Assert.Equal(79, tournament.Prizes[0].CardId);
		// Catches a parsing problem that is logged rather than thrown, which the value checks
		// above could miss.
		Assert.Equal(0, EngineLoop.LoggedErrors);
	}

	[Fact]
	public void MessageDataKeepsItsTypeAndRewardThroughTheMessageBody()
	{
		BelviniaMessageData sent = new BelviniaMessageData();
		sent.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.RewardWithThanks;
		sent.Message = "THANKS";
		sent.Sender = "Ann";
		sent.SenderID = "42";
		sent.RewardType = RewardType.Energy;
		sent.RewardAmount = 3;

		// BelviniaManager.SendBelviniaMessage writes the body; GetMyMessages reads it back.
		JSON body = new JSON();
		// Only the serialized text is copied into a fresh JSON, so the read below works from the
		// string alone, as a received body would.
		body.serialized = ((JSON)sent).serialized;
		// The explicit conversion from JSON rebuilds a BelviniaMessageData from the value read
		// under "Message".
		BelviniaMessageData read = (BelviniaMessageData)body.ToJSON("Message");

		Assert.Equal(BelviniaMessageData.BelviniaMessageType.RewardWithThanks, read.BelviniaMessageDataType);
		Assert.Equal("THANKS", read.Message);
		Assert.Equal("42", read.SenderID);
		Assert.Equal(RewardType.Energy, read.RewardType);
		Assert.Equal(3, read.RewardAmount);

		// A body that is not message data gives no message, which GetMyMessages skips.
		body.serialized = "Test";
		// Text that is not message data converts to null rather than throwing.
		Assert.Null((BelviniaMessageData)body.ToJSON("Message"));
	}
}
