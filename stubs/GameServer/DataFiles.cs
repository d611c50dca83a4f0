// Stand-in for the game's server (Belvinia): the startup files it hands out as FileHandler resources, read
// from the game's data folder (Resources/Data), and the shop catalog kept beside it (Data/Catalog.json).
// It does not upload, version or edit files, and serves only the top level of the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public sealed class DataFile
{
	public string Id;

	/// <summary>The file name without its extension, as the game asks Resources for it.</summary>
	public string Label;

	/// <summary>"Startup_Android" for the Android-only files, "Startup" for the others.</summary>
	public string Description;

	public byte[] Content;

	/// <summary>Lower-case hex MD5 of the UTF-8 bytes of the file's text, as the game reads and hashes it.</summary>
	public string Checksum;

	public static List<DataFile> ReadFolder(string folder)
	{
		List<DataFile> files = new List<DataFile>();
		string[] paths = Directory.GetFiles(folder);
		Array.Sort(paths, StringComparer.Ordinal);
		foreach (string path in paths)
		{
			string label = Path.GetFileNameWithoutExtension(path);
			string text = File.ReadAllText(path);
			files.Add(new DataFile
			{
				Id = Store.NewId(),
				Label = label,
				Description = label.Contains("Android") ? "Startup_Android" : "Startup",
				Content = File.ReadAllBytes(path),
				Checksum = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant()
			});
		}
		return files;
	}

	/// <summary>The catalog embedded from Data/Catalog.json: settings, item and IAP packages, gacha counts.</summary>
	public static JsonObject ReadCatalog()
	{
		using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Catalog.json"))
		using (StreamReader reader = new StreamReader(stream))
		{
			return JsonNode.Parse(reader.ReadToEnd()).AsObject();
		}
	}
}
