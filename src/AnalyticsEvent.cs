using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// An analytics event built as AnalyticsEvent.Create(name).SetParam(key, value).Send(). No
/// analytics service is part of the game's code: Send writes the event to the log.
/// </summary>
public class AnalyticsEvent
{
	/// <summary>
	/// The player's profile id once logged in; sent with every event.
	/// </summary>
	public static string userID;

	private string name;
	private Dictionary<string, string> parameters = new Dictionary<string, string>();

	private AnalyticsEvent(string name)
	{
		this.name = name;
	}

	public static AnalyticsEvent Create(string name)
	{
		return new AnalyticsEvent(name);
	}

	/// <summary>
	/// A key set twice keeps the last value.
	/// </summary>
	public AnalyticsEvent SetParam(string key, string value)
	{
		parameters[key] = value;
		return this;
	}

	public void Send()
	{
		StringBuilder text = new StringBuilder("Analytics event: " + name);
		if (!string.IsNullOrEmpty(userID))
		{
			text.Append(" (user " + userID + ")");
		}
		foreach (KeyValuePair<string, string> parameter in parameters)
		{
			text.Append(", " + parameter.Key + " = " + parameter.Value);
		}
		Debug.Log(text.ToString());
	}
}
