using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The game started as the start (example/) starts it: the engine reset in a fresh folder, the server
/// stand-in, the boot scene and "Main" of BootScene, and the real login chain of a new anonymous player
/// whose name is typed when the game asks for it. StartAtHub returns when the hub is the current screen.
/// </summary>
public sealed class GameHarness : IDisposable
{
	public const string PlayerName = "Rider";

	public GameServer Server { get; private set; }

	public MenusScreensManager Screens { get { return BootScene.Screens; } }

	/// <summary>
	/// The game started as the start starts it, up to the hub. With serverNow, the login's time sync reads
	/// serverNow in place of the server stand-in's clock (the machine's), as if the game started on that date.
	/// </summary>
	public static GameHarness StartAtHub(DateTime? serverNow = null)
	{
		// The billing plugin's events are static, as in a device's process; a new game here stands for a new
		// process, so the handlers of the games that earlier tests started are dropped first.
		foreach (FieldInfo handlers in typeof(GoogleIABManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
		{
			if (typeof(Delegate).IsAssignableFrom(handlers.FieldType))
			{
				handlers.SetValue(null, null);
			}
		}
		EngineLoop.LogToConsole = false;
		EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		GameHarness game = new GameHarness();
		game.Server = GameServer.Start(Path.Combine(AppContext.BaseDirectory, "Resources", "Data"));
		ServerTime.ServerTimeUpdated atServerNow = null;
		atServerNow = () =>
		{
			ServerTime.OnServerTimeUpdated -= atServerNow;
			ServerTime.Update(serverNow.Value);
		};
		if (serverNow.HasValue)
		{
			ServerTime.OnServerTimeUpdated += atServerNow;
		}
		try
		{
			BootScene.Load(game.Server.BaseUrl);
			Assert.True(game.RunUntil(() => BootScene.LoginEnded(PlayerName)), "The login chain did not end");
			Assert.True(BootScene.HubOpened, "The login chain stopped on an error popup: " + BootScene.Notification.Message.text);
		}
		catch
		{
			ServerTime.OnServerTimeUpdated -= atServerNow;
			game.Dispose();
			throw;
		}
		return game;
	}

	/// <summary>Runs frames until done() or maxFrames; returns done().</summary>
	public bool RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		return EngineLoop.RunUntil(done, maxFrames);
	}

	public void Frames(int n)
	{
		EngineLoop.RunFrames(n);
	}

	/// <summary>Opens the screen by name, as the game's buttons do, and runs until it is the current screen.</summary>
	public void OpenScreen(MenuScreenType screenName)
	{
		Screens.OpenScreenWithName(screenName);
		Assert.True(RunUntil(() => Screens.ActualScreen == screenName && !Screens.IsInTransition()), screenName + " did not open");
	}

	public void Dispose()
	{
		// The game's requests still in flight are aborted, as the Controller does when the application
		// quits, so that no answer of this game reaches the next one.
		Belvinia.Controller controller = UnityEngine.Object.FindObjectOfType<Belvinia.Controller>();
		if (controller != null)
		{
			controller.AbortAllRequests();
		}
		Server.Stop();
	}
}
