using System;
using System.Collections.Generic;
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

	/// <summary>The exceptions that the game's code has thrown since the hub opened (logged as Unity logs them).</summary>
	public List<string> Exceptions { get; private set; }

	private Action<string, string> logHook;
	private Action<string, string> previousLogHook;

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
		ResetEngine();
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
			game.LogIn(PlayerName);
		}
		catch
		{
			ServerTime.OnServerTimeUpdated -= atServerNow;
			game.Dispose();
			throw;
		}
		game.Exceptions = new List<string>();
		game.previousLogHook = EngineLoop.LogHook;
		game.logHook = (type, message) =>
		{
			if (game.previousLogHook != null)
			{
				game.previousLogHook(type, message);
			}
			if (type == "Exception")
			{
				game.Exceptions.Add(message);
			}
		};
		EngineLoop.LogHook = game.logHook;
		return game;
	}

	/// <summary>Runs the login chain until the hub opens; the player's name is typed if the game asks for it.</summary>
	public void LogIn(string playerName)
	{
		Assert.True(RunUntil(() => BootScene.LoginEnded(playerName)), "The login chain did not end");
		Assert.True(BootScene.HubOpened, "The login chain stopped on an error popup: " + BootScene.Notification.Message.text);
	}

	/// <summary>Resets the engine in a fresh data folder, its log silenced; returns the folder.</summary>
	public static string ResetEngine()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		EngineLoop.LogToConsole = false;
		EngineLoop.Reset(folder);
		return folder;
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

	/// <summary>Runs until the screen is the current one and its transition is over; returns whether it is.</summary>
	public bool Shown(MenuScreenType screenName, int maxFrames = 3000)
	{
		return RunUntil(() => Screens.ActualScreen == screenName && !Screens.IsInTransition(), maxFrames);
	}

	/// <summary>Opens the screen by name, as the game's buttons do, and runs until it is the current screen.</summary>
	public void OpenScreen(MenuScreenType screenName)
	{
		Screens.OpenScreenWithName(screenName);
		Assert.True(Shown(screenName), screenName + " did not open");
	}

	/// <summary>Starts a call of the game or the SDK that answers through a callback, and runs until it has answered.</summary>
	public void Await(Action<Action> call)
	{
		bool done = false;
		call(() => done = true);
		Assert.True(RunUntil(() => done), "No answer");
	}

	/// <summary>Starts a call with a success and an error callback, and runs until the success one has answered.</summary>
	public void Await(Action<Action, Action> call)
	{
		bool? ok = null;
		call(() => ok = true, () => ok = false);
		Assert.True(RunUntil(() => ok != null), "No answer");
		Assert.True(ok.Value, "The call failed");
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
		if (EngineLoop.LogHook == logHook)
		{
			EngineLoop.LogHook = previousLogHook;
		}
	}
}
