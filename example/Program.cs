// The start: does Unity's part for the game's scripts with the stand-ins of stubs/. It starts the game
// server stand-in on 127.0.0.1, loads the boot scene in a fresh data folder (a new player each run) and
// runs the frame loop until the login chain has ended: the hub opened (exit 0), an error popup shown
// (exit 1) or the time limit passed (exit 2). The game's Debug output goes to the console.
// Usage: dotnet run --project example [-- --seconds 60] [--name Rider]
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		double seconds = 60;
		string playerName = "Rider";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--seconds")
			{
				seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
			}
			else if (args[i] == "--name")
			{
				playerName = args[i + 1];
			}
		}

		GameServer server = GameServer.Start(Path.Combine(AppContext.BaseDirectory, "Resources", "Data"));
		Console.WriteLine("Game server stand-in started on " + server.BaseUrl);
		string dataFolder = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
		EngineLoop.Reset(dataFolder);
		BootScene.Load(server.BaseUrl);

		// Two steps that the game does not log are printed once they are seen.
		bool managersSeen = false;
		bool dataSeen = false;
		Stopwatch clock = Stopwatch.StartNew();
		while (!BootScene.LoginEnded(playerName) && clock.Elapsed.TotalSeconds < seconds)
		{
			EngineLoop.Frame();
			if (!managersSeen && BootManager.Instance != null)
			{
				managersSeen = true;
				Type[] managers = { typeof(BelviniaManager), typeof(FacebookManager), typeof(GameDataManager), typeof(AdsManager), typeof(AchievementsManager), typeof(PerformanceManager), typeof(WebViewManager), typeof(SceneManager) };
				Console.WriteLine("BootManager started: " + string.Join(", ", managers.Where(t => UnityEngine.Object.FindObjectOfType(t) != null).Select(t => t.Name)));
			}
			GameDataManager data = (GameDataManager)UnityEngine.Object.FindObjectOfType(typeof(GameDataManager));
			if (!dataSeen && data != null && data.IsDataSync)
			{
				dataSeen = true;
				Console.WriteLine("Data files loaded after their checksum check: " + data.albumData.Count + " cards, " + data.Races.Count + " races, " + data.Stages.Count + " stages, " + data.TournamentsList.Count + " tournaments, a solo race costs " + data.EconomyData.SoloPlayEnergyCost + " energy");
			}
		}
		int exitCode = 2;
		if (BootScene.HubOpened)
		{
			Console.WriteLine("Hub screen opened after " + Time.frameCount + " frames, logged in as " + Singleton<GameDataManager>.Instance.PlayerData.playerName);
			exitCode = 0;
		}
		else if (BootScene.ErrorShown)
		{
			Console.WriteLine("The login chain stopped on an error popup: " + BootScene.Notification.Title.text + " - " + BootScene.Notification.Message.text);
			exitCode = 1;
		}
		else
		{
			Console.WriteLine("The hub was not reached within " + seconds + " s");
		}
		EngineLoop.SendApplicationQuit();
		server.Stop();
		Directory.Delete(dataFolder, true);
		return exitCode;
	}
}
