/*
 * Checks two jobs of the data files: the boot reading localization texts, and LoadAndSyncAllData
 * refusing a saved file whose bytes no longer match its checksum, keeping the loaded data until
 * SynchronizeFiles fetches the file again. xUnit builds a new instance for each test, so the
 * constructor's engine reset runs before every test.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class DataFilesTests
{
	public DataFilesTests()
	{
		GameHarness.ResetEngine();
	}

	[Fact]
	public void BootLoadsTheTextsOfTheLocalizationFile()
	{
		Localization.LoadCSV(new byte[0]); // texts left by an earlier test
		Singleton<GameDataManager>.Instance.Init();

		Assert.Equal("Ask friends", Localization.Get("ASK_FRIENDS"));
		Assert.Equal("Congratulations, champion! You won 3 gems.", Localization.Format("CONGRATS_CHAMP", "3 gems"));
		Assert.Equal("Do you want to buy Energy for 10?", Localization.Format("DO_YOU_WANT_TO_BUY", "Energy", 10));
		// A key the file lacks comes back as the key itself, not as an empty string or an
		// exception.
		Assert.Equal("NO_SUCH_KEY", Localization.Get("NO_SUCH_KEY"));
		Assert.Equal("English", PlayerPrefs.GetString("Language"));
		// A language the file has no column for is refused and English stays selected.
		Assert.False(Localization.SelectLanguage("Klingon"));
		Assert.Equal("Ask friends", Localization.Get("ASK_FRIENDS"));
	}

	[Fact]
	public void FileThatDiffersFromItsChecksumIsRefusedAndDownloadedAgain()
	{
		using (GameHarness game = GameHarness.StartAtHub())
		{
			GameDataManager data = Singleton<GameDataManager>.Instance;
			EconomyStaticData economy = data.EconomyData;
			Assert.True(data.IsDataSync);
			// Appending one space changes the saved Economy file's bytes, and so its checksum.
			File.AppendAllText(Path.Combine(Application.persistentDataPath, "Economy"), " ");

			data.LoadAndSyncAllData();
			Assert.False(data.IsDataSync);
			// Refusal keeps the object already loaded: the same EconomyData instance, not one
			// parsed from the changed file.
			Assert.Same(economy, data.EconomyData);

			// The next synchronisation replaces the refused file with the server's.
			game.Await(done => Singleton<BelviniaManager>.Instance.SynchronizeFiles(done));
			data.LoadAndSyncAllData();
			Assert.True(data.IsDataSync);
			// Once the file is accepted again, it is parsed into a new object whose values match
			// the old one.
			Assert.NotSame(economy, data.EconomyData);
			Assert.Equal(economy.MaxEnergy, data.EconomyData.MaxEnergy);
		}
	}
}
