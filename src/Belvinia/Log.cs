using System;
using System.IO;

namespace Belvinia
{
	/// <summary>
	/// The SDK's log: through the engine's Debug when Settings.IsLogEnabled, and appended to
	/// belvinia.log under Application.persistentDataPath when Settings.IsLogPersisted was set at Init.
	/// </summary>
	public static class Log
	{
		private static string persistedLogPath;

		public static void Init()
		{
			persistedLogPath = Settings.IsLogPersisted ? Path.Combine(UnityEngine.Application.persistentDataPath, "belvinia.log") : null;
		}

		public static void Debug(string message)
		{
			if (!Settings.IsLogEnabled) return;
			UnityEngine.Debug.Log("[Belvinia] " + message);
			persist("DEBUG", message);
		}

		public static void Error(string message)
		{
			if (!Settings.IsLogEnabled) return;
			UnityEngine.Debug.LogError("[Belvinia] " + message);
			persist("ERROR", message);
		}

		private static void persist(string level, string message)
		{
			if (persistedLogPath == null) return;
			File.AppendAllText(persistedLogPath, DateTime.UtcNow.ToString("O") + " " + level + " " + message + Environment.NewLine);
		}
	}
}
