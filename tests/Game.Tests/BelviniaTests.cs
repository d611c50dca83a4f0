using System;
using System.Collections.Generic;
using Belvinia;
using Belvinia.Entities;
using Xunit;

/// <summary>
/// BelviniaManager's calls over the SDK against the server stand-in, with a player logged in at the hub.
/// </summary>
public class BelviniaTests
{
	private static BelviniaManager Belvinia
	{
		get { return Singleton<BelviniaManager>.Instance; }
	}

	/// <summary>The server's copy of the player's inventory, read through the SDK without touching the game's.</summary>
	private static Inventory.ItemsCollection ServerInventory(GameHarness game)
	{
		Inventory.ItemsCollection items = null;
		Belvinia.InventoryService.GetMyInventory(read => items = read);
		Assert.True(game.RunUntil(() => items != null));
		return items;
	}

	private static MenuPopup_Notification ErrorPopup(GameHarness game)
	{
		Assert.True(game.RunUntil(() => MenusPopupsManager.Instance.CurrentMenuPopup() is MenuPopup_Notification));
		return (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
	}

	[Fact]
	public void ProfileUpdateIsMergedOnTheServerAndReadBack()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			game.Await(done => Belvinia.UpdateTournamentInfo("T_SPRING", "T_WINTER", done));

			CyclingStarsProfile before = Belvinia.CurrentProfile;
			game.Await(done => Belvinia.SynchronizeProfiles(done));
			Assert.NotSame(before, Belvinia.CurrentProfile);
			Assert.Equal("T_SPRING", Belvinia.CurrentProfile.properties.TournamentTag);
			Assert.Equal("T_WINTER", Belvinia.CurrentProfile.properties.OldTournamentTag);
			// The other properties stay as they were.
			Assert.Equal(GameHarness.PlayerName, Belvinia.CurrentProfile.name);
			Assert.Equal(before.properties.TutoProgress, Belvinia.CurrentProfile.properties.TutoProgress);
		}
	}

	[Fact]
	public void InventoryAddAndRemoveAgreeWithTheServer()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			game.Await(done => Belvinia.AddGoldAndGemToInventory(200, 30, done));
			Assert.Equal(700u, Belvinia.CurrentInventory["C_GOLD"]);
			Assert.Equal(30u, Singleton<GameDataManager>.Instance.PlayerData.GetGemsCount());

			// More gems than the player has: the count stops at 0 on both sides.
			game.Await(done => Belvinia.RemoveItemsFromMyInventory(new Inventory.ItemsCollection { { "C_GOLD", 100 }, { "C_GEM", 50 } }, done));
			Assert.Equal(600u, Singleton<GameDataManager>.Instance.PlayerData.GetCoinsCount());
			Assert.Equal(0u, Belvinia.CurrentInventory["C_GEM"]);
			Assert.Equal(new Dictionary<string, uint>(Belvinia.CurrentInventory), new Dictionary<string, uint>(ServerInventory(game)));
		}
	}

	[Fact]
	public void TwoInventoryChangesAskedAtOnceAreBothApplied()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			int answered = 0;
			// Both asked at the start of one millisecond, the clock's step that keys are drawn from.
			int millisecond = DateTime.Now.Millisecond;
			while (DateTime.Now.Millisecond == millisecond) { }
			Belvinia.AddGoldToInventory(100, () => answered++);
			Belvinia.AddGoldToInventory(100, () => answered++);
			Assert.True(game.RunUntil(() => answered == 2));
			Assert.Equal(700u, Belvinia.CurrentInventory["C_GOLD"]);
			Assert.Equal(700u, ServerInventory(game)["C_GOLD"]);
		}
	}

	[Fact]
	public void ReusedIdempotencyKeyIsResolvedByReadingTheInventoryAgain()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Inventory.ItemsCollection gold = new Inventory.ItemsCollection { { "C_GOLD", 100 } };
			int key = Belvinia.GetIdemPotency();
			// An earlier send with this key reached the server, but its answer never came back.
			bool applied = false;
			Belvinia.InventoryService.AddItemsToMyInventory(gold, ok => applied = ok, null, null, key, true);
			Assert.True(game.RunUntil(() => applied));
			Assert.Equal(500u, Belvinia.CurrentInventory["C_GOLD"]);

			// The retry is refused (PreconditionFailed); the inventory read again holds what it expects.
			string outcome = null;
			Belvinia.AddItemsToMyInventory(gold, () => outcome = "done", () => outcome = "failed", key, true);
			Assert.True(game.RunUntil(() => outcome != null));
			Assert.Equal("done", outcome);
			Assert.Equal(600u, Belvinia.CurrentInventory["C_GOLD"]);
			Assert.Equal(600u, ServerInventory(game)["C_GOLD"]);

			// Once more with the same key: refused again, and 700 is not what the server holds.
			outcome = null;
			Belvinia.AddItemsToMyInventory(gold, () => outcome = "done", () => outcome = "failed", key, true);
			Assert.True(game.RunUntil(() => outcome != null));
			Assert.Equal("failed", outcome);
			Assert.Equal(600u, Belvinia.CurrentInventory["C_GOLD"]);
			Assert.Null(MenusPopupsManager.Instance.CurrentMenuPopup());
		}
	}

	[Fact]
	public void RejectedSessionEndsTheSessionAndTheGameLogsInAgain()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			// The server ends the session while the game still holds its token.
			Session session = Belvinia.SessionsService.CurrentSession;
			game.Await(done => Belvinia.SessionsService.Logout(done));
			Belvinia.SessionsService.CurrentSession = session;

			bool failed = false;
			Belvinia.SynchronizeInventory(null, () => failed = true);
			MenuPopup_Notification popup = ErrorPopup(game);
			Assert.Equal(Localization.Get("BELVINIA_CRITICAL_ERROR"), popup.Title.text);
			popup.CancelClick();
			Assert.True(failed);
			Assert.False(Belvinia.IsLoggedIn);
			Assert.Null(Belvinia.CurrentProfile);
			Assert.Null(Belvinia.SessionsService.CurrentSession);

			// The login screen opens and logs in again with the stored account.
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.Login));
			Assert.True(game.RunUntil(() => game.Screens.ActualScreen == MenuScreenType.HubMain && Belvinia.IsLoggedIn));
			Assert.NotEqual(session.token, Belvinia.SessionsService.CurrentSession.token);
			Assert.Equal(GameHarness.PlayerName, Belvinia.CurrentProfile.name);
		}
	}

	[Fact]
	public void PurchaseWithoutEnoughGemsIsRefusedWithARetryPopup()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			Price price = new Price();
			price.Add("C_GEM", 10u);
			bool bought = false, cancelled = false;
			Belvinia.BuyItemPackage("IP_1000_COINS", price, 1, () => bought = true, () => cancelled = true);
			MenuPopup_Notification popup = ErrorPopup(game);
			Assert.Equal(Localization.Get("BELVINIA_ERROR"), popup.Title.text);

			// Retry asks the server again and is refused again; cancel gives up.
			popup.YesButtonClick();
			Assert.Empty(popup.NotificationPopups);
			Assert.True(game.RunUntil(() => popup.NotificationPopups.Count == 1));
			popup.CancelClick();
			Assert.True(cancelled);
			Assert.False(bought);
			Assert.Equal(500u, Belvinia.CurrentInventory["C_GOLD"]);
			Assert.Equal(500u, ServerInventory(game)["C_GOLD"]);
			Assert.True(Belvinia.IsLoggedIn);
		}
	}
}
