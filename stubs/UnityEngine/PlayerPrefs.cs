// Stand-in for Unity's PlayerPrefs: string preferences kept in PlayerPrefs.json under the folder given to
// EngineLoop.Reset, written through on every change (Unity writes on Save and on quit). Strings only:
// the int and float forms are not called.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values = new Dictionary<string, string>();

		static string FilePath { get { return Path.Combine(EngineLoop.dataFolder, "PlayerPrefs.json"); } }

		// Reads the file of the current data folder (EngineLoop.Reset).
		internal static void Load()
		{
			values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
				: new Dictionary<string, string>();
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
			Save();
		}

		public static string GetString(string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (values.Remove(key))
				Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(EngineLoop.dataFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}
	}
}
