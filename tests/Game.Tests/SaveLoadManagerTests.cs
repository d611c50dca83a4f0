/*
 * Tests that SaveLoadManager's typed values survive an engine reset in the same data folder, and
 * that a value stored as the wrong type is overwritten by the caller's default.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SaveLoadManagerTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts on a reset engine; the
	/// folder is kept so the restart can reuse it.
	/// </summary>
	private readonly string folder = GameHarness.ResetEngine();

	[Fact]
	public void SavedValuesComeBackAfterARestart()
	{
		SaveLoadManager saves = SaveLoadManager.Instance;
		saves.SetInt(SaveLoadManager.SaveDataKey.MainTutoDone, 3);
		saves.SetBool(SaveLoadManager.SaveDataKey.SoundEnabled, true);
		saves.SetString(SaveLoadManager.SaveDataKey.FacebookUserName, "Ann");
		// 1L << 40 is 1099511627776, beyond the int range, so this checks that the full long comes
		// back.
		saves.SetLong(SaveLoadManager.SaveDataKey.LastBelviniaId, 1L << 40);
		saves.SetStringSet(SaveLoadManager.SaveDataKey.InvitedFriends, new HashSet<string> { "a", "b" });
		saves.SaveList("GachaIds", new List<string> { "x", "y" });

		// A restart: the player preferences are read back from the data folder.
		EngineLoop.Reset(folder);
		Assert.Equal(3, saves.GetInt(SaveLoadManager.SaveDataKey.MainTutoDone));
		Assert.True(saves.GetBool(SaveLoadManager.SaveDataKey.SoundEnabled));
		Assert.Equal("Ann", saves.GetString(SaveLoadManager.SaveDataKey.FacebookUserName));
		Assert.Equal(1L << 40, saves.GetLong(SaveLoadManager.SaveDataKey.LastBelviniaId));
		Assert.Equal(new HashSet<string> { "a", "b" }, saves.GetStringSet(SaveLoadManager.SaveDataKey.InvitedFriends));
		Assert.Equal(new List<string> { "x", "y" }, saves.LoadList<string>("GachaIds"));
		Assert.False(saves.Exists(SaveLoadManager.SaveDataKey.TeamTutoDone));
		// The key has no value, so the default of 7 passed in is returned.
		Assert.Equal(7, saves.GetInt(SaveLoadManager.SaveDataKey.TeamTutoDone, 7));

		saves.Delete(SaveLoadManager.SaveDataKey.MainTutoDone);
		Assert.False(saves.Exists(SaveLoadManager.SaveDataKey.MainTutoDone));

		// DeleteAll keeps the sound setting and clears the account data.
		saves.DeleteAll();
		Assert.True(saves.GetBool(SaveLoadManager.SaveDataKey.SoundEnabled));
		Assert.False(saves.Exists(SaveLoadManager.SaveDataKey.FacebookUserName));
		Assert.Empty(saves.GetStringSet(SaveLoadManager.SaveDataKey.InvitedFriends));
	}

	[Fact]
	public void AValueThatDoesNotLoadAsTheTypeAskedIsReplacedByTheDefault()
	{
		SaveLoadManager saves = SaveLoadManager.Instance;
		saves.SetString(SaveLoadManager.SaveDataKey.MainTutoDone, "done");

		Assert.Equal(5, saves.GetInt(SaveLoadManager.SaveDataKey.MainTutoDone, 5));
		// The first call stored 5 in place of "done", so the default of 0 here is not used.
		Assert.Equal(5, saves.GetInt(SaveLoadManager.SaveDataKey.MainTutoDone, 0));
	}
}
