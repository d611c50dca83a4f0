// Stand-in for the game's server (Belvinia): matches a request to a route of the wire protocol the SDK in
// src/Belvinia speaks, runs it under the store's lock and turns a refusal into its status and error body.
// It serves only the routes the SDK calls; others get 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class Routes
{
	private delegate Reply Handler(Call call);

	private sealed class Route
	{
		public string Method;
		public string[] Pattern;
		public Handler Handler;
	}

	private readonly List<Route> table = new List<Route>();
	private readonly Store store;

	public Routes(Store store)
	{
		this.store = store;
		Register();
	}

	/// <summary>Adds a route; "{name}" segments of the pattern are read into call.Path.</summary>
	private void On(string method, string pattern, Handler handler)
	{
		table.Add(new Route { Method = method, Pattern = pattern.Split('/', StringSplitOptions.RemoveEmptyEntries), Handler = handler });
	}

	public Reply Handle(Call call)
	{
		foreach (Route route in table)
		{
			if (route.Method == call.Method && Match(route.Pattern, call))
			{
				try
				{
					lock (store.Gate)
					{
						return route.Handler(call);
					}
				}
				catch (Refusal refusal)
				{
					return Reply.Error(refusal.Status, refusal.Code, refusal.Message);
				}
				catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException || e is NullReferenceException || e is InvalidCastException)
				{
					return Reply.Error(400, "invalid_argument", "Malformed request: " + e.Message);
				}
			}
		}
		return Reply.Error(404, "undefined_object", "No route " + call.Method + " /" + string.Join("/", call.Segments));
	}

	private static bool Match(string[] pattern, Call call)
	{
		if (pattern.Length != call.Segments.Length)
		{
			return false;
		}
		call.Path.Clear();
		for (int i = 0; i < pattern.Length; i++)
		{
			if (pattern[i].StartsWith("{"))
			{
				call.Path[pattern[i].Trim('{', '}')] = call.Segments[i];
			}
			else if (pattern[i] != call.Segments[i])
			{
				return false;
			}
		}
		return true;
	}
}
