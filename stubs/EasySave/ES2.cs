// Stand-in for Easy Save 2 (ES2, ES2Settings), as SaveLoadManager calls it. An identifier "name?tag=t"
// names a tag t in the save "name"; a save is one JSON object {"tag": value, ...} kept as a string in
// UnityEngine.PlayerPrefs under "name" (saveLocation PlayerPrefs), or as a file "name" in
// Application.persistentDataPath (the default location). Values are written with System.Text.Json from
// their runtime type and read back as the type asked for; loading a missing tag, or a value that does not
// read as that type, throws. An identifier with no tag stands for the whole save. Values are stored
// plainly: the encrypt and encryptionPassword settings are kept but nothing is encrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

public class ES2Settings
{
	public enum SaveLocation
	{
		File,
		PlayerPrefs,
	}

	public SaveLocation saveLocation = SaveLocation.File;
	public bool encrypt;
	public string encryptionPassword;
}

public static class ES2
{
	public static bool Exists(string identifier)
	{
		return Exists(identifier, new ES2Settings());
	}

	public static bool Exists(string identifier, ES2Settings settings)
	{
		string tag;
		string name = Parse(identifier, out tag);
		string text = ReadSave(name, settings);
		if (text == null)
			return false;
		return tag.Length == 0 || JsonNode.Parse(text).AsObject().ContainsKey(tag);
	}

	public static void Delete(string identifier)
	{
		Delete(identifier, new ES2Settings());
	}

	public static void Delete(string identifier, ES2Settings settings)
	{
		string tag;
		string name = Parse(identifier, out tag);
		if (tag.Length == 0)
		{
			WriteSave(name, null, settings);
			return;
		}
		JsonObject save = LoadSave(name, settings);
		if (save.Remove(tag))
			WriteSave(name, save.ToJsonString(), settings);
	}

	public static void Save<T>(T data, string identifier, ES2Settings settings)
	{
		string tag;
		string name = Parse(identifier, out tag);
		JsonObject save = LoadSave(name, settings);
		save[tag] = JsonSerializer.SerializeToNode(data, data == null ? typeof(T) : data.GetType());
		WriteSave(name, save.ToJsonString(), settings);
	}

	public static T Load<T>(string identifier, ES2Settings settings)
	{
		string tag;
		string name = Parse(identifier, out tag);
		JsonNode value;
		if (!LoadSave(name, settings).TryGetPropertyValue(tag, out value))
			throw new KeyNotFoundException("ES2: no tag '" + tag + "' in '" + name + "'");
		return JsonSerializer.Deserialize<T>(value);
	}

	public static List<T> LoadList<T>(string identifier, ES2Settings settings)
	{
		return Load<List<T>>(identifier, settings);
	}

	public static HashSet<T> LoadHashSet<T>(string identifier, ES2Settings settings)
	{
		return Load<HashSet<T>>(identifier, settings);
	}

	static string Parse(string identifier, out string tag)
	{
		int query = identifier.IndexOf('?');
		if (query < 0)
		{
			tag = string.Empty;
			return identifier;
		}
		string parameters = identifier.Substring(query + 1);
		tag = parameters.StartsWith("tag=") ? parameters.Substring(4) : string.Empty;
		return identifier.Substring(0, query);
	}

	static JsonObject LoadSave(string name, ES2Settings settings)
	{
		string text = ReadSave(name, settings);
		return text == null ? new JsonObject() : JsonNode.Parse(text).AsObject();
	}

	static string ReadSave(string name, ES2Settings settings)
	{
		if (settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
			return UnityEngine.PlayerPrefs.HasKey(name) ? UnityEngine.PlayerPrefs.GetString(name) : null;
		string path = Path.Combine(UnityEngine.Application.persistentDataPath, name);
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	static void WriteSave(string name, string text, ES2Settings settings)
	{
		if (settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
		{
			if (text == null)
				UnityEngine.PlayerPrefs.DeleteKey(name);
			else
				UnityEngine.PlayerPrefs.SetString(name, text);
			return;
		}
		string path = Path.Combine(UnityEngine.Application.persistentDataPath, name);
		if (text == null)
			File.Delete(path);
		else
			File.WriteAllText(path, text);
	}
}
