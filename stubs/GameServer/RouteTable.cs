// Stand-in for the game's server (Belvinia): each route of the wire protocol the SDK in src/Belvinia speaks,
// with how it reads the request and answers from the Store. It holds no route the SDK does not call, and no
// admin, paging or search feature beyond the filters of the criteria.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class Routes
{
	private Store.Session Session(Call call)
	{
		return store.Authenticate(call.Header("X-Session-Token"));
	}

	/// <summary>The application of the request: the {app} segment, else the X-Application-Id header.</summary>
	private static string App(Call call)
	{
		return call.Path.TryGetValue("app", out string app) ? app : call.Header("X-Application-Id");
	}

	/// <summary>The equality filters of the "criteria" query parameter: field → value (an array: one of these).</summary>
	private static Dictionary<string, JsonNode> Filters(Call call)
	{
		Dictionary<string, JsonNode> filters = new Dictionary<string, JsonNode>();
		if (call.Query.TryGetValue("criteria", out string criteria) && JsonNode.Parse(criteria)?["filters"] is JsonObject given)
		{
			foreach (KeyValuePair<string, JsonNode> filter in given)
			{
				filters[filter.Key] = filter.Value?["value"]?.DeepClone();
			}
		}
		return filters;
	}

	private static long? Number(Call call, string name)
	{
		return call.Query.TryGetValue(name, out string value) ? long.Parse(value) : (long?)null;
	}

	private static string[] ProfileFields(Call call)
	{
		return call.Query.TryGetValue("profile_fields", out string fields) ? fields.Split(',', StringSplitOptions.RemoveEmptyEntries) : null;
	}

	/// <summary>The items of an inventory change: {"items":{label:n}} or {"item_label":label,"quantity":n}.</summary>
	private static Dictionary<string, long> Items(JsonObject body)
	{
		if (body["items"] is JsonObject items)
		{
			return Store.Counts(items);
		}
		return Store.Counts(new JsonObject { [(string)body["item_label"] ?? throw Refusal.InvalidArgument("items or item_label is required")] = body["quantity"]?.DeepClone() ?? 1 });
	}

	private JsonArray Resources(Call call)
	{
		switch (call.Path["type"])
		{
			case "Setting": return (JsonArray)store.Catalog["settings"].DeepClone();
			case "ItemPackage": return (JsonArray)store.Catalog["item_packages"].DeepClone();
			case "IAPPackage": return (JsonArray)store.Catalog["iap_packages"].DeepClone();
			case "FileHandler":
				return new JsonArray(store.Files.Select(f => (JsonNode)new JsonObject
				{
					["id"] = f.Id, ["label"] = f.Label, ["description"] = f.Description, ["properties"] = new JsonObject { ["_checksum"] = f.Checksum }
				}).ToArray());
			default: throw Refusal.UndefinedObject("Unknown resource type " + call.Path["type"]);
		}
	}

	private void Register()
	{
		// Accounts and sessions
		On("POST", "accounts", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(Store.AccountJson(store.CreateAccount((string)body["email_address"], (string)body["password"], (string)body["fullname"])));
		});
		On("DELETE", "accounts/{id}", c => { store.DeleteAccount(Session(c), c.Path["id"]); return Reply.NoContent(); });
		On("POST", "sessions", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(Store.SessionJson(store.Login((string)body["email_address"], (string)body["password"], App(c))));
		});
		On("DELETE", "sessions/{id}", c => { store.Logout(Session(c), c.Path["id"]); return Reply.NoContent(); });

		// OAuth providers
		On("GET", "oauth/providers", c => Reply.Json(store.Providers(Session(c))));
		On("POST", "oauth/providers", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(store.EnableProvider(Session(c), (string)body["provider_name"], (string)body["user_id"]));
		});
		On("DELETE", "oauth/providers/{provider}", c => { store.DisableProvider(Session(c), c.Path["provider"]); return Reply.NoContent(); });
		On("POST", "oauth/sessions", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(Store.SessionJson(store.LoginWithProvider((string)body["provider_name"], (string)body["user_id"], App(c))));
		});

		// Profiles
		On("GET", "profiles/{app}", c => { Session(c); return Reply.Json(store.QueryProfiles(App(c), Filters(c))); });
		On("POST", "profiles/{app}", c => Reply.Created(store.CreateProfile(Session(c), App(c), c.Json())));
		On("PUT", "profiles/{app}/{profile}", c => Reply.Json(store.UpdateProfile(Session(c), c.Path["profile"], c.Json())));
		On("GET", "profiles/{app}/{profile}/topics", c => { Session(c); return Reply.Json(store.ProfileTopics(App(c), c.Path["profile"])); });

		// Inventories and purchases
		On("GET", "profiles/{app}/{profile}/inventory", c =>
		{
			Session(c);
			c.Query.TryGetValue("inventory_name", out string name);
			return Reply.Json(Store.InventoryJson(store.FindInventory(c.Path["profile"], name)));
		});
		On("POST", "profiles/{app}/{profile}/inventory", c => ChangeInventory(c, 1));
		On("DELETE", "profiles/{app}/{profile}/inventory", c => ChangeInventory(c, -1));
		On("POST", "relations", c =>
		{
			Store.Session session = Session(c);
			JsonObject body = c.Json();
			switch ((string)body["relation_type"])
			{
				case "Inventory":
					return Reply.Created(Store.InventoryJson(store.CreateInventory(session, (string)body["element_id"], (string)body["inventory_name"], body["items"] as JsonObject)));
				case "Transaction.Buy":
					return Reply.Created(store.Buy(session, body));
				default:
					throw Refusal.InvalidArgument("Unknown relation_type " + (string)body["relation_type"]);
			}
		});

		// Resources
		On("GET", "resources/{app}/{type}", c =>
		{
			Session(c);
			Dictionary<string, JsonNode> filters = Filters(c);
			return Reply.Json(new JsonArray(Resources(c).Where(r => Store.Matches((JsonObject)r, filters)).Select(r => r.DeepClone()).ToArray()));
		});
		On("GET", "resources/{app}/FileHandler/{id}/content", c =>
		{
			Session(c);
			DataFile file = store.Files.Find(f => f.Id == c.Path["id"]) ?? throw Refusal.UndefinedObject("Unknown file " + c.Path["id"]);
			return Reply.Bytes(file.Content);
		});

		// IAP
		On("POST", "iap/{app}/transactions", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(store.StartIap(Session(c), (string)body["profile_id"], (string)body["package_id"]));
		});
		On("PUT", "iap/{app}/transactions/{id}/buy", c => Reply.Json(store.CompleteIap(Session(c), c.Path["id"], (string)c.Json()["receipt"], "bought")));
		On("PUT", "iap/{app}/transactions/{id}/validate", c => Reply.Json(store.CompleteIap(Session(c), c.Path["id"], (string)c.Json()["receipt"], "validated")));

		// Leaderboards and scores
		On("GET", "leaderboards", c => { Session(c); return Reply.Json(store.Leaderboards(Filters(c), App(c))); });
		On("POST", "leaderboards", c =>
		{
			Session(c);
			JsonObject body = c.Json();
			body["application_id"] ??= App(c);
			return Reply.Created(store.CreateLeaderboard(body));
		});
		On("GET", "scores/{lb}/count", c => { Session(c); return Reply.Json(new JsonObject { ["count"] = store.CountScores(c.Path["lb"]) }); });
		On("GET", "scores/{lb}", c => { Session(c); return Reply.Json(store.Scores(c.Path["lb"], Number(c, "limit"), Number(c, "offset") ?? 0, ProfileFields(c))); });
		On("GET", "scores/{lb}/friends/{relation}", c =>
		{
			Session(c);
			return Reply.Json(store.Scores(c.Path["lb"], Number(c, "limit"), Number(c, "offset") ?? 0, ProfileFields(c), c.Path["relation"]));
		});
		On("GET", "scores/{lb}/{profile}", c => { Session(c); return Reply.Json(store.Score(c.Path["lb"], c.Path["profile"], ProfileFields(c))); });
		On("POST", "scores/{lb}", c =>
		{
			JsonObject body = c.Json();
			return Reply.Created(store.SubmitScore(Session(c), c.Path["lb"], (string)body["profile_id"], (long)body["value"]));
		});
		On("DELETE", "scores/{lb}/{profile}", c => { store.DeleteScore(Session(c), c.Path["lb"], c.Path["profile"]); return Reply.NoContent(); });

		// Messages and topics
		On("GET", "messages", c => { Session(c); return Reply.Json(store.Messages(Filters(c))); });
		On("POST", "messages", c => Reply.Created(store.SendMessage(Session(c), c.Json())));
		On("PUT", "messages/{id}", c => Reply.Json(store.UpdateMessage(Session(c), c.Path["id"], c.Json())));
		On("GET", "topics", c => { Session(c); return Reply.Json(store.Topics(Filters(c))); });
		On("POST", "topics/{app}/{topic}/subscribers", c => { store.Subscribe(Session(c), App(c), c.Path["topic"], c.Json()); return Reply.NoContent(); });
		On("PUT", "topics/{app}/{topic}/subscribers", c => { store.Subscribe(Session(c), App(c), c.Path["topic"], c.Json()); return Reply.NoContent(); });
		On("DELETE", "topics/{app}/{topic}/subscribers/{profile}", c =>
		{
			store.Unsubscribe(Session(c), App(c), c.Path["topic"], c.Path["profile"]);
			return Reply.NoContent();
		});

		// Achievements
		On("GET", "achievements/{app}/{profile}", c => { Session(c); return Reply.Json(store.Achievements(c.Path["profile"])); });
		On("PUT", "achievements/{app}/{profile}", c => Reply.Json(store.UpdateAchievements(Session(c), c.Path["profile"], c.Json())));

		// Application states (the gacha state machine)
		On("POST", "states/{app}/{name}", c => Reply.Created(store.ApplyGacha(Session(c), c.Path["name"], c.Json())));

		// Friends
		On("GET", "profiles/{app}/{profile}/friends", c => Reply.Json(store.Friends(Session(c), c.Path["profile"])));
		On("POST", "profiles/{app}/{profile}/friends", c => Reply.Created(store.AddFriend(Session(c), c.Path["profile"], (string)c.Json()["element_id"])));
		On("DELETE", "profiles/{app}/{profile}/friends/{friend}", c =>
		{
			store.RemoveFriend(Session(c), c.Path["profile"], c.Path["friend"]);
			return Reply.NoContent();
		});
		On("PUT", "profiles/{app}/{profile}/friends", c =>
		{
			JsonArray elements = c.Json()["elements"] as JsonArray ?? new JsonArray();
			return Reply.Json(store.SynchronizeFriends(Session(c), c.Path["profile"], elements.Select(e => (string)e)));
		});

		// Utils
		On("GET", "version", c => Reply.Json(new JsonObject { ["version"] = "2.2.2" }));
		On("GET", "utils/time", c => Reply.Text(DateTime.UtcNow.ToString("o")));
	}

	private Reply ChangeInventory(Call call, int sign)
	{
		Store.Session session = Session(call);
		JsonObject body = call.Json();
		store.ChangeInventory(session, call.Path["profile"], (string)body["inventory_name"], Items(body), sign, call.Header("X-Idempotency-Key"));
		return Reply.NoContent();
	}
}
