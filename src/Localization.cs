using System.Collections.Generic;
using System.Text;

/// <summary>
/// Texts of the game in each language, read from the Localization data file: a CSV whose first
/// row names the languages after the key column ("KEY,English,..."), then one row per key. Fields
/// holding commas, quotes or line breaks are quoted, with quotes doubled. A key without text in
/// the selected language gives the key itself.
/// </summary>
public static class Localization
{
	private static List<string> languages = new List<string>();

	private static Dictionary<string, List<string>> texts = new Dictionary<string, List<string>>();

	private static string language = string.Empty;

	private static int languageIndex = -1;

	/// <summary>
	/// Replaces every text with those of the file. The selected language stays selected if the
	/// file has it.
	/// </summary>
	public static void LoadCSV(byte[] bytes)
	{
		List<List<string>> rows = ReadRows(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));

		languages = new List<string>();
		texts = new Dictionary<string, List<string>>();
		if (rows.Count > 0)
		{
			languages = rows[0].GetRange(1, rows[0].Count - 1);
		}
		for (int i = 1; i < rows.Count; i++)
		{
			if (rows[i][0].Length > 0)
			{
				texts[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1);
			}
		}
		languageIndex = languages.IndexOf(language);
	}

	/// <summary>
	/// Returns false, and keeps the current language, when the file has no column of that name.
	/// </summary>
	public static bool SelectLanguage(string name)
	{
		int index = languages.IndexOf(name);
		if (index < 0)
		{
			return false;
		}
		language = name;
		languageIndex = index;
		return true;
	}

	public static string Get(string key)
	{
		List<string> row;
		if (languageIndex >= 0 && texts.TryGetValue(key, out row) && languageIndex < row.Count && row[languageIndex].Length > 0)
		{
			return row[languageIndex];
		}
		return key;
	}

	public static string Format(string key, params object[] args)
	{
		return string.Format(Get(key), args);
	}

	/// <summary>
	/// Splits the text into rows of fields. A line break ends a row only outside quotes; "\r\n"
	/// and "\n" both end a row, and empty lines give no row.
	/// </summary>
	private static List<List<string>> ReadRows(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;

		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else if (c == '"')
				{
					quoted = false;
				}
				else
				{
					field.Append(c);
				}
			}
			else if (c == '"')
			{
				quoted = true;
			}
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
			}
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
				{
					i++;
				}
				row.Add(field.ToString());
				field.Length = 0;
				if (row.Count > 1 || row[0].Length > 0)
				{
					rows.Add(row);
				}
				row = new List<string>();
			}
			else
			{
				field.Append(c);
			}
		}
		row.Add(field.ToString());
		if (row.Count > 1 || row[0].Length > 0)
		{
			rows.Add(row);
		}
		return rows;
	}
}
