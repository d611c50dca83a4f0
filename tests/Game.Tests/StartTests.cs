using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// The start as example/ runs it: the boot scene's managers, a new anonymous account logged in through
	/// BelviniaManager, the synchronisation with its loading bar, the checked data files, the new
	/// player's first deck, and the hub's screen opened.
	/// </summary>
	[Fact]
	public void NewPlayerGoesFromTheBootSceneThroughTheLoginToTheHub()
	{
		List<float> loadingBar = new List<float>();
		EngineLoop.LogHook = (type, message) =>
		{
			if (message.StartsWith("Loading ") && message.EndsWith("%"))
			{
				loadingBar.Add(float.Parse(message.Substring(8, message.Length - 9)) / 100f);
			}
		};
		using (GameHarness game = GameHarness.StartAtHub())
		{
			EngineLoop.LogHook = null;
			BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
			GameDataManager data = Singleton<GameDataManager>.Instance;

			// The BelviniaManager that the boot instantiated, kept with its Controller through the load of "Main".
			Assert.NotNull(belvinia.GetComponent<Belvinia.Controller>());
			Assert.NotNull(BootManager.Instance);
			Assert.True(belvinia.IsLoggedIn);
			Assert.EndsWith("@anonymous.example", SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.AnonymousLogin, ""));
			Assert.Equal(GameHarness.PlayerName, belvinia.CurrentProfile.name);
			Assert.False(string.IsNullOrEmpty((string)belvinia.CurrentProfile.properties["inventory_id"]));
			Assert.Equal(500u, belvinia.CurrentInventory["C_GOLD"]);
			Assert.Equal(new[] { 0f, .05f, .1f, .2f, .3f, .55f, .6f, .65f, .7f, .75f, .8f, .9f, 1f }, loadingBar);
			Assert.Equal(1f, BootScene.Login.LoadingBar.fillAmount);

			// Each data file synchronised from the server, with the server's checksum stored.
			foreach (string path in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Data")))
			{
				string label = Path.GetFileNameWithoutExtension(path);
				Assert.Equal(MD5Helper.GetMd5Hash(File.ReadAllText(path)), SaveLoadManager.Instance.GetString(label, ""));
				Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, label)), label);
			}
			Assert.Contains(belvinia.ItemPackages, p => p.label == "IP_1000_COINS");
			Assert.Contains(Singleton<IAPManager>.Instance.IAPPackages, p => p.StoreID == "IAP_CyclingStars_HC_100");

			// The game data and the player loaded from them.
			Assert.True(data.IsDataSync);
			Assert.Equal(54, data.albumData[1].baseStatSprinter);
			Assert.Equal("Lighthouse Climb", data.Races[0].Stages[1].StageStaticData.StageName);
			Assert.Equal(5, data.EconomyData.SoloPlayEnergyCost);
			Assert.Equal("OPEN_CUP", data.CurrentTournament.LeaderboardTag);
			Assert.Equal(GameHarness.PlayerName, data.PlayerData.playerName);
			Assert.Equal(500u, data.PlayerData.GetCoinsCount());

			// A new player's first deck: four common cards, saved in his profile on the server.
			Assert.Equal(4, data.PlayerData.CardCollection.Count);
			Assert.All(data.PlayerData.CardCollection, c => Assert.Equal(CardRarity.Common, c.StaticData.rarity));
			Assert.Equal(data.PlayerData.CardCollection, data.PlayerData.Deck.Cards.Take(4));
			game.Await(done => belvinia.SynchronizeProfiles(done));
			Assert.Equal(data.PlayerData.CardCollectionToServerString(), belvinia.GetPlayerCardCollectionString());

			// The hub's screen, from its scene, shows the player's name and counters.
			Assert.Equal(MenuScreenType.HubMain, game.Screens.ActualScreen);
			MenuScreen_HubMain hub = UnityEngine.Object.FindObjectOfType<MenuScreen_HubMain>();
			Assert.Equal(GameHarness.PlayerName, hub.playerNameText.text);
			Assert.Equal("500", hub.coinText.text);
			Assert.Equal(MenuScreenType.Login, game.Screens.PreviousScreen);
			Assert.False(BootScene.Login.gameObject.activeSelf);
			Assert.Same(game.Screens.menuScreenLoaders[0].transform, BootScene.Login.transform.parent);
		}
	}
}
