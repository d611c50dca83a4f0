// Stand-in for the game's server (Belvinia): the state it keeps in memory (accounts, sessions, profiles,
// inventories, leaderboards, messages, subscriptions, achievements, friends, gacha counts, IAP transactions)
// and the rules the game's calls rely on. Nothing is persisted; it does not expire sessions, limit rates or
// check receipts with a store. The routes call it under one lock (Gate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

public sealed class Store
{
	public readonly object Gate = new object();
	public readonly List<DataFile> Files;
	public readonly JsonObject Catalog;
	private readonly JsonArray cards;
	private readonly Random random = new Random();

	public sealed class Account
	{
		public string Id, Email, Password, Fullname;
		public readonly Dictionary<string, string> Providers = new Dictionary<string, string>();
	}

	public sealed class Session
	{
		public string Id, Token, AccountId, ApplicationId, Created;
	}

	public sealed class Inventory
	{
		public string RelationId, ProfileId, Name;
		public readonly Dictionary<string, long> Items = new Dictionary<string, long>();
	}

	private readonly List<Account> accounts = new List<Account>();
	private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	private readonly List<JsonObject> profiles = new List<JsonObject>();
	private readonly List<Inventory> inventories = new List<Inventory>();
	private readonly HashSet<string> idempotencyKeys = new HashSet<string>();
	private readonly List<JsonObject> leaderboards = new List<JsonObject>();
	private readonly Dictionary<string, List<JsonObject>> scores = new Dictionary<string, List<JsonObject>>();
	private readonly List<JsonObject> messages = new List<JsonObject>();
	private readonly List<JsonObject> topics = new List<JsonObject>();
	private readonly Dictionary<string, JsonObject> subscribers = new Dictionary<string, JsonObject>();
	private readonly Dictionary<string, JsonObject> achievements = new Dictionary<string, JsonObject>();
	private readonly Dictionary<string, List<string>> friends = new Dictionary<string, List<string>>();
	private readonly Dictionary<string, int[]> gacha = new Dictionary<string, int[]>();
	private readonly Dictionary<string, JsonObject> collections = new Dictionary<string, JsonObject>();
	private readonly Dictionary<string, JsonObject> iapTransactions = new Dictionary<string, JsonObject>();

	public Store(string dataFolder)
	{
		Files = DataFile.ReadFolder(dataFolder);
		Catalog = DataFile.ReadCatalog();
		foreach (string kind in new[] { "settings", "item_packages", "iap_packages" })
		{
			foreach (JsonObject entry in (JsonArray)Catalog[kind])
			{
				entry["id"] = NewId();
			}
		}
		cards = JsonNode.Parse(Files.Find(f => f.Label == "CyclingStarsCards").Content)["characters"].AsArray();
	}

	public static string NewId()
	{
		return Guid.NewGuid().ToString("N");
	}

	public static string Now()
	{
		return DateTime.UtcNow.ToString("o");
	}

	private static JsonObject Copy(JsonObject o)
	{
		return (JsonObject)o.DeepClone();
	}

	private static JsonArray Array(IEnumerable<JsonNode> nodes)
	{
		return new JsonArray(nodes.ToArray());
	}

	// ---- Accounts and sessions ----

	public static JsonObject AccountJson(Account a)
	{
		return new JsonObject { ["id"] = a.Id, ["email_address"] = a.Email, ["fullname"] = a.Fullname };
	}

	public static JsonObject SessionJson(Session s)
	{
		return new JsonObject { ["id"] = s.Id, ["token"] = s.Token, ["account_id"] = s.AccountId, ["application_id"] = s.ApplicationId, ["created"] = s.Created };
	}

	public Account CreateAccount(string email, string password, string fullname)
	{
		if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
		{
			throw Refusal.InvalidArgument("email_address and password are required");
		}
		if (accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
		{
			throw Refusal.InvalidOperation("This email address is already registered");
		}
		Account account = new Account { Id = NewId(), Email = email, Password = password, Fullname = fullname };
		accounts.Add(account);
		return account;
	}

	public Session Login(string email, string password, string applicationId)
	{
		Account account = accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
		if (account == null || account.Password != password)
		{
			throw Refusal.IllegalAccess("Wrong email address or password");
		}
		return OpenSession(account, applicationId);
	}

	/// <summary>Logs in the account linked to the provider's user id; an unlinked id is refused.</summary>
	public Session LoginWithProvider(string provider, string userId, string applicationId)
	{
		string key = (provider ?? "").ToLowerInvariant();
		Account account = accounts.Find(a => a.Providers.TryGetValue(key, out string id) && id == userId);
		if (account == null)
		{
			throw Refusal.IllegalAccess("No account is linked to this " + provider + " id");
		}
		return OpenSession(account, applicationId);
	}

	private Session OpenSession(Account account, string applicationId)
	{
		Session session = new Session { Id = NewId(), Token = NewId(), AccountId = account.Id, ApplicationId = applicationId, Created = Now() };
		sessions[session.Token] = session;
		return session;
	}

	public Session Authenticate(string token)
	{
		if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out Session session))
		{
			throw Refusal.IllegalAccess("Invalid session");
		}
		return session;
	}

	private Account AccountOf(Session session)
	{
		return accounts.Find(a => a.Id == session.AccountId);
	}

	public void Logout(Session session, string sessionId)
	{
		if (sessionId != session.Id)
		{
			throw Refusal.Forbidden("Not this session");
		}
		sessions.Remove(session.Token);
	}

	/// <summary>Deletes the session's account; its sessions end. Its profiles stay, as other players' lists may show them.</summary>
	public void DeleteAccount(Session session, string accountId)
	{
		if (accountId != session.AccountId)
		{
			throw Refusal.Forbidden("Not this session's account");
		}
		accounts.Remove(AccountOf(session));
		foreach (string token in sessions.Values.Where(s => s.AccountId == accountId).Select(s => s.Token).ToList())
		{
			sessions.Remove(token);
		}
	}

	public JsonObject EnableProvider(Session session, string provider, string userId)
	{
		string key = (provider ?? "").ToLowerInvariant();
		if (key.Length == 0 || string.IsNullOrEmpty(userId))
		{
			throw Refusal.InvalidArgument("provider_name and user_id are required");
		}
		if (accounts.Any(a => a.Id != session.AccountId && a.Providers.TryGetValue(key, out string id) && id == userId))
		{
			throw Refusal.InvalidOperation("This " + provider + " id is linked to another account");
		}
		AccountOf(session).Providers[key] = userId;
		return ProviderJson(key, userId);
	}

	public void DisableProvider(Session session, string provider)
	{
		AccountOf(session).Providers.Remove((provider ?? "").ToLowerInvariant());
	}

	public JsonArray Providers(Session session)
	{
		return Array(AccountOf(session).Providers.Select(p => ProviderJson(p.Key, p.Value)));
	}

	private static JsonObject ProviderJson(string provider, string userId)
	{
		return new JsonObject { ["provider_name"] = provider, ["user_id"] = userId };
	}

	// ---- Profiles ----

	private static readonly string[] FixedProfileFields = { "id", "account_id", "application_id", "created", "updated", "ord", "is_active" };

	public JsonObject CreateProfile(Session session, string applicationId, JsonObject body)
	{
		JsonObject profile = Copy(body);
		profile["id"] = NewId();
		profile["account_id"] = session.AccountId;
		profile["application_id"] = applicationId;
		profile["ord"] = profiles.Count(p => (string)p["account_id"] == session.AccountId && (string)p["application_id"] == applicationId);
		profile["is_active"] = true;
		profile["created"] = Now();
		profile["updated"] = Now();
		if (!(profile["properties"] is JsonObject properties))
		{
			properties = new JsonObject();
			profile["properties"] = properties;
		}
		properties.Remove("read_only");
		profiles.Add(profile);
		return ProfileJson(profile);
	}

	/// <summary>
	/// The stored profile with properties.read_only, the server's own part: the card collection, and the
	/// cards left in each gacha once the gacha state machine holds all three.
	/// </summary>
	public JsonObject ProfileJson(JsonObject stored)
	{
		JsonObject profile = Copy(stored);
		string id = (string)profile["id"];
		JsonObject readOnly = new JsonObject { ["card_collection"] = Collection(id).DeepClone() };
		string[] types = { "simple", "super", "hyper" };
		if (types.All(t => gacha.ContainsKey(id + "/" + t)))
		{
			readOnly["gacha_status"] = new JsonObject(types.Select(t => new KeyValuePair<string, JsonNode>(t, Array(gacha[id + "/" + t].Select(c => (JsonNode)c)))));
		}
		profile["properties"]["read_only"] = readOnly;
		return profile;
	}

	public JsonObject Profile(string id)
	{
		JsonObject profile = profiles.Find(p => (string)p["id"] == id);
		if (profile == null)
		{
			throw Refusal.UndefinedObject("Unknown profile " + id);
		}
		return profile;
	}

	/// <summary>The profile, which must belong to the session's account.</summary>
	public JsonObject MyProfile(Session session, string id)
	{
		JsonObject profile = Profile(id);
		if ((string)profile["account_id"] != session.AccountId)
		{
			throw Refusal.Forbidden("The profile belongs to another account");
		}
		return profile;
	}

	/// <summary>
	/// Merges a partial profile into the stored one: the top-level fields given replace the stored ones
	/// (not the server's own), properties are merged key by key, read_only is the server's and ignored.
	/// </summary>
	public JsonObject UpdateProfile(Session session, string id, JsonObject patch)
	{
		JsonObject profile = MyProfile(session, id);
		foreach (KeyValuePair<string, JsonNode> field in patch)
		{
			if (field.Key == "properties" && field.Value is JsonObject properties)
			{
				JsonObject stored = (JsonObject)profile["properties"];
				foreach (KeyValuePair<string, JsonNode> property in properties.Where(p => p.Key != "read_only"))
				{
					stored[property.Key] = property.Value?.DeepClone();
				}
			}
			else if (field.Key != "properties" && !FixedProfileFields.Contains(field.Key))
			{
				profile[field.Key] = field.Value?.DeepClone();
			}
		}
		profile["updated"] = Now();
		return ProfileJson(profile);
	}

	/// <summary>The application's profiles matching the filters, oldest first.</summary>
	public JsonArray QueryProfiles(string applicationId, Dictionary<string, JsonNode> filters)
	{
		return Array(profiles.Where(p => (string)p["application_id"] == applicationId && Matches(p, filters)).Select(ProfileJson));
	}

	/// <summary>
	/// True when every filter holds: the entity's field (or its properties' field) equals the value,
	/// or is one of the values when the filter is an array; values compare by their string form.
	/// </summary>
	public static bool Matches(JsonObject entity, Dictionary<string, JsonNode> filters)
	{
		foreach (KeyValuePair<string, JsonNode> filter in filters)
		{
			JsonNode field = entity.ContainsKey(filter.Key) ? entity[filter.Key] : (entity["properties"] as JsonObject)?[filter.Key];
			string actual = Text(field);
			IEnumerable<JsonNode> wanted = filter.Value is JsonArray list ? list : new[] { filter.Value };
			if (!wanted.Any(w => Text(w) == actual))
			{
				return false;
			}
		}
		return true;
	}

	public static string Text(JsonNode node)
	{
		if (node == null)
		{
			return null;
		}
		return node is JsonValue value && value.GetValueKind() == JsonValueKind.String ? (string)value : node.ToJsonString();
	}

	// ---- Inventories ----

	public static JsonObject InventoryJson(Inventory inventory)
	{
		JsonObject json = new JsonObject
		{
			["relation_id"] = inventory.RelationId, ["relation_type"] = "Inventory", ["element_id"] = inventory.ProfileId,
			["items"] = new JsonObject(inventory.Items.Select(i => new KeyValuePair<string, JsonNode>(i.Key, i.Value)))
		};
		if (inventory.Name != null)
		{
			json["inventory_name"] = inventory.Name;
		}
		return json;
	}

	public Inventory CreateInventory(Session session, string profileId, string name, JsonObject items)
	{
		MyProfile(session, profileId);
		Inventory inventory = new Inventory { RelationId = NewId(), ProfileId = profileId, Name = name };
		Apply(inventory, Counts(items), 1, false);
		inventories.Add(inventory);
		return inventory;
	}

	public Inventory FindInventory(string profileId, string name)
	{
		Inventory inventory = inventories.Find(i => i.ProfileId == profileId && i.Name == name);
		if (inventory == null)
		{
			throw Refusal.UndefinedObject("The profile has no inventory");
		}
		return inventory;
	}

	/// <summary>
	/// Adds (sign 1) or removes (sign -1, a count stops at 0) the items of the session's profile. A key
	/// already applied for this profile and route is refused and nothing changes.
	/// </summary>
	public void ChangeInventory(Session session, string profileId, string name, Dictionary<string, long> items, int sign, string idempotencyKey)
	{
		MyProfile(session, profileId);
		Inventory inventory = FindInventory(profileId, name);
		string key = profileId + "/" + sign + "/" + idempotencyKey;
		if (!string.IsNullOrEmpty(idempotencyKey) && idempotencyKeys.Contains(key))
		{
			throw Refusal.PreconditionFailed("This idempotency key was already used");
		}
		Apply(inventory, items, sign, false);
		if (!string.IsNullOrEmpty(idempotencyKey))
		{
			idempotencyKeys.Add(key);
		}
	}

	/// <summary>Adds or removes counts; a removal below zero is refused when strict, else stops at 0.</summary>
	private static void Apply(Inventory inventory, Dictionary<string, long> items, int sign, bool strict)
	{
		foreach (KeyValuePair<string, long> item in items)
		{
			inventory.Items.TryGetValue(item.Key, out long held);
			if (strict && held + sign * item.Value < 0)
			{
				throw Refusal.InvalidOperation("Not enough " + item.Key);
			}
		}
		foreach (KeyValuePair<string, long> item in items)
		{
			inventory.Items.TryGetValue(item.Key, out long held);
			inventory.Items[item.Key] = Math.Max(0, held + sign * item.Value);
		}
	}

	public static Dictionary<string, long> Counts(JsonObject items, long times = 1)
	{
		Dictionary<string, long> counts = new Dictionary<string, long>();
		foreach (KeyValuePair<string, JsonNode> item in items ?? new JsonObject())
		{
			long count = (long)item.Value;
			if (count < 0)
			{
				throw Refusal.InvalidArgument("Negative quantity of " + item.Key);
			}
			counts[item.Key] = count * times;
		}
		return counts;
	}

	/// <summary>
	/// A Transaction.Buy relation: the price times the quantity is taken from the buyer's inventory, then
	/// the item, or each item of the package, times the quantity is added. Not enough of the price: nothing changes.
	/// </summary>
	public JsonObject Buy(Session session, JsonObject body)
	{
		string profileId = (string)body["element_id"];
		MyProfile(session, profileId);
		JsonObject properties = body["properties"] as JsonObject ?? new JsonObject();
		long quantity = properties["quantity"] == null ? 1 : (long)properties["quantity"];
		if (quantity <= 0)
		{
			throw Refusal.InvalidArgument("quantity must be positive");
		}
		Dictionary<string, long> bought = new Dictionary<string, long>();
		if (properties["package_label"] != null)
		{
			foreach (JsonNode item in (JsonArray)Resource("item_packages", "label", (string)properties["package_label"])["content"]["items"])
			{
				bought[(string)item["item_label"]] = (long)item["quantity"] * quantity;
			}
		}
		else if (properties["item"] != null)
		{
			bought[(string)properties["item"]] = quantity;
		}
		else
		{
			throw Refusal.InvalidArgument("item or package_label is required");
		}
		Inventory inventory = FindInventory(profileId, null);
		Apply(inventory, Counts(properties["price"] as JsonObject, quantity), -1, true);
		Apply(inventory, bought, 1, false);
		return new JsonObject
		{
			["relation_id"] = NewId(), ["relation_type"] = "Transaction.Buy", ["element_id"] = profileId, ["properties"] = properties.DeepClone()
		};
	}

	// ---- Catalog resources ----

	/// <summary>The catalog entry of that kind ("item_packages", "iap_packages") whose field has the value.</summary>
	public JsonObject Resource(string kind, string field, string value)
	{
		JsonObject entry = ((JsonArray)Catalog[kind]).Select(p => (JsonObject)p).FirstOrDefault(p => (string)p[field] == value);
		if (entry == null)
		{
			throw Refusal.UndefinedObject("Unknown " + kind + " " + value);
		}
		return entry;
	}

	// ---- IAP ----

	public JsonObject StartIap(Session session, string profileId, string packageId)
	{
		MyProfile(session, profileId);
		Resource("iap_packages", "id", packageId);
		JsonObject transaction = new JsonObject { ["relation_id"] = NewId(), ["package_id"] = packageId, ["profile_id"] = profileId, ["status"] = "started" };
		iapTransactions[(string)transaction["relation_id"]] = transaction;
		return Copy(transaction);
	}

	/// <summary>
	/// Completes a started IAP transaction that carries a receipt ("bought" or "validated"): the package's
	/// added values go to the buyer's inventory, once. The receipt is not checked with a store.
	/// </summary>
	public JsonObject CompleteIap(Session session, string relationId, string receipt, string status)
	{
		if (relationId == null || !iapTransactions.TryGetValue(relationId, out JsonObject transaction))
		{
			throw Refusal.UndefinedObject("Unknown IAP transaction " + relationId);
		}
		MyProfile(session, (string)transaction["profile_id"]);
		if (string.IsNullOrEmpty(receipt))
		{
			throw Refusal.InvalidArgument("A receipt is required");
		}
		if ((string)transaction["status"] == "started")
		{
			Dictionary<string, long> added = new Dictionary<string, long>();
			foreach (JsonNode value in (JsonArray)Resource("iap_packages", "id", (string)transaction["package_id"])["content"]["added_value"])
			{
				added[(string)value["item_label"]] = (long)value["quantity"];
			}
			Apply(FindInventory((string)transaction["profile_id"], null), added, 1, false);
			transaction["status"] = status;
		}
		return Copy(transaction);
	}

	// ---- Leaderboards and scores ----

	/// <summary>
	/// Leaderboards matching the filters. Looked up by name, one that does not exist yet is created
	/// (higher is better, best score kept): the game expects its boards to be set up on the server.
	/// </summary>
	public JsonArray Leaderboards(Dictionary<string, JsonNode> filters, string applicationId)
	{
		if (filters.TryGetValue("name", out JsonNode name) && name is JsonValue && !leaderboards.Any(l => Matches(l, filters)))
		{
			CreateLeaderboard(new JsonObject { ["name"] = Text(name), ["application_id"] = applicationId });
		}
		return Array(leaderboards.Where(l => Matches(l, filters)).Select(Copy));
	}

	public JsonObject CreateLeaderboard(JsonObject body)
	{
		JsonObject board = Copy(body);
		board["id"] = NewId();
		board["type"] ??= "Simple";
		board["is_order_ascending"] ??= false;
		board["is_worse_score_accepted"] ??= false;
		leaderboards.Add(board);
		scores[(string)board["id"]] = new List<JsonObject>();
		return Copy(board);
	}

	private JsonObject Leaderboard(string id)
	{
		JsonObject board = leaderboards.Find(l => (string)l["id"] == id);
		if (board == null)
		{
			throw Refusal.UndefinedObject("Leaderboard not found");
		}
		return board;
	}

	/// <summary>The board's scores best first (an equal value: the earlier one first), each with its rank, 1 for the best.</summary>
	private List<JsonObject> Ranked(string leaderboardId)
	{
		bool ascending = (bool)Leaderboard(leaderboardId)["is_order_ascending"];
		List<JsonObject> list = scores[leaderboardId].OrderBy(s => ascending ? (long)s["value"] : -(long)s["value"]).ThenBy(s => (string)s["updated"]).ToList();
		for (int i = 0; i < list.Count; i++)
		{
			list[i]["rank"] = i + 1;
		}
		return list;
	}

	public JsonObject SubmitScore(Session session, string leaderboardId, string profileId, long value)
	{
		JsonObject board = Leaderboard(leaderboardId);
		MyProfile(session, profileId);
		JsonObject score = scores[leaderboardId].Find(s => (string)s["profile_id"] == profileId);
		bool ascending = (bool)board["is_order_ascending"];
		if (score == null)
		{
			score = new JsonObject { ["leaderboard_id"] = leaderboardId, ["profile_id"] = profileId, ["created"] = Now() };
			scores[leaderboardId].Add(score);
		}
		else if (!(bool)board["is_worse_score_accepted"] && (ascending ? value > (long)score["value"] : value < (long)score["value"]))
		{
			return Score(leaderboardId, profileId, null);
		}
		score["value"] = value;
		score["updated"] = Now();
		return Score(leaderboardId, profileId, null);
	}

	public JsonObject Score(string leaderboardId, string profileId, string[] profileFields)
	{
		JsonObject score = Ranked(leaderboardId).Find(s => (string)s["profile_id"] == profileId);
		if (score == null)
		{
			throw Refusal.UndefinedObject("No score for this profile");
		}
		return WithProfile(score, profileFields);
	}

	public void DeleteScore(Session session, string leaderboardId, string profileId)
	{
		Leaderboard(leaderboardId);
		MyProfile(session, profileId);
		scores[leaderboardId].RemoveAll(s => (string)s["profile_id"] == profileId);
	}

	public long CountScores(string leaderboardId)
	{
		Leaderboard(leaderboardId);
		return scores[leaderboardId].Count;
	}

	/// <summary>A page of the ranking; with a friend relation id, only its owner and the owner's friends (global ranks).</summary>
	public JsonArray Scores(string leaderboardId, long? limit, long offset, string[] profileFields, string friendRelationId = null)
	{
		IEnumerable<JsonObject> list = Ranked(leaderboardId);
		if (friendRelationId != null)
		{
			JsonObject owner = profiles.Find(p => (string)p["properties"]["friend_relation_id"] == friendRelationId);
			if (owner == null)
			{
				throw Refusal.UndefinedObject("Unknown friend relation " + friendRelationId);
			}
			List<string> circle = FriendIds(owner).Append((string)owner["id"]).ToList();
			list = list.Where(s => circle.Contains((string)s["profile_id"]));
		}
		list = list.Skip((int)Math.Max(0, offset));
		if (limit.HasValue)
		{
			list = list.Take((int)Math.Max(0, limit.Value));
		}
		return Array(list.Select(s => WithProfile(s, profileFields)));
	}

	/// <summary>The score with a "profile": id, name, updated and those of the asked properties the profile has.</summary>
	private JsonObject WithProfile(JsonObject score, string[] profileFields)
	{
		JsonObject result = Copy(score);
		JsonObject profile = profiles.Find(p => (string)p["id"] == (string)score["profile_id"]);
		if (profile != null)
		{
			JsonObject properties = (JsonObject)profile["properties"];
			result["profile"] = new JsonObject
			{
				["id"] = profile["id"].DeepClone(), ["name"] = profile["name"]?.DeepClone(), ["updated"] = profile["updated"].DeepClone(),
				["properties"] = new JsonObject((profileFields ?? new string[0]).Where(properties.ContainsKey)
					.Select(f => new KeyValuePair<string, JsonNode>(f, properties[f]?.DeepClone())))
			};
		}
		return result;
	}

	// ---- Messages ----

	public JsonObject SendMessage(Session session, JsonObject body)
	{
		if (string.IsNullOrEmpty((string)body["destination"]) || body["body"] == null)
		{
			throw Refusal.InvalidArgument("destination and body are required");
		}
		Profile((string)body["destination"]);
		JsonObject message = Copy(body);
		message["id"] = NewId();
		message["application_id"] ??= session.ApplicationId;
		message["status"] = "new";
		message["created"] = Now();
		messages.Add(message);
		return Copy(message);
	}

	/// <summary>Messages matching the filters (every message has a destination: there are no broadcasts).</summary>
	public JsonArray Messages(Dictionary<string, JsonNode> filters)
	{
		filters.Remove("include_broadcast");
		return Array(messages.Where(m => Matches(m, filters)).Select(Copy));
	}

	/// <summary>Sets the status of a message sent to one of the session's profiles.</summary>
	public JsonObject UpdateMessage(Session session, string id, JsonObject body)
	{
		JsonObject message = messages.Find(m => (string)m["id"] == id);
		if (message == null)
		{
			throw Refusal.UndefinedObject("Unknown message " + id);
		}
		MyProfile(session, (string)message["destination"]);
		if (body["status"] != null)
		{
			message["status"] = (string)body["status"];
		}
		return Copy(message);
	}

	// ---- Topics ----

	public JsonArray Topics(Dictionary<string, JsonNode> filters)
	{
		return Array(topics.Where(t => Matches(t, filters)).Select(Copy));
	}

	/// <summary>Subscribes the profile to the topic (made on first use); its push settings are not kept: no push is sent.</summary>
	public void Subscribe(Session session, string applicationId, string topic, JsonObject subscriber)
	{
		string profileId = (string)subscriber["profile_id"];
		MyProfile(session, profileId);
		if (!topics.Any(t => (string)t["name"] == topic && (string)t["application_id"] == applicationId))
		{
			topics.Add(new JsonObject { ["id"] = NewId(), ["name"] = topic, ["application_id"] = applicationId });
		}
		subscribers[applicationId + "/" + topic + "/" + profileId] = new JsonObject { ["topic"] = topic, ["profile_id"] = profileId };
	}

	public void Unsubscribe(Session session, string applicationId, string topic, string profileId)
	{
		MyProfile(session, profileId);
		subscribers.Remove(applicationId + "/" + topic + "/" + profileId);
	}

	public JsonArray ProfileTopics(string applicationId, string profileId)
	{
		return Array(subscribers.Where(s => s.Key.StartsWith(applicationId + "/") && (string)s.Value["profile_id"] == profileId)
			.Select(s => (JsonNode)(string)s.Value["topic"]));
	}

	// ---- Achievements ----

	public JsonObject Achievements(string profileId)
	{
		if (!achievements.TryGetValue(profileId, out JsonObject progress))
		{
			throw Refusal.UndefinedObject("No achievement progress yet");
		}
		return new JsonObject { ["profile_id"] = profileId, ["progress"] = progress.DeepClone() };
	}

	public JsonObject UpdateAchievements(Session session, string profileId, JsonObject progress)
	{
		MyProfile(session, profileId);
		if (!achievements.TryGetValue(profileId, out JsonObject stored))
		{
			stored = new JsonObject();
			achievements[profileId] = stored;
		}
		foreach (KeyValuePair<string, long> value in Counts(progress))
		{
			stored[value.Key] = value.Value;
		}
		return Achievements(profileId);
	}

	// ---- Friends ----

	/// <summary>The profile's friend ids; the first use gives the profile its friend_relation_id property.</summary>
	private List<string> FriendIds(JsonObject profile)
	{
		string id = (string)profile["id"];
		if (!friends.TryGetValue(id, out List<string> list))
		{
			list = new List<string>();
			friends[id] = list;
			profile["properties"]["friend_relation_id"] = NewId();
		}
		return list;
	}

	public JsonArray Friends(Session session, string profileId)
	{
		JsonObject profile = MyProfile(session, profileId);
		return Array(FriendIds(profile).Select(f => FriendJson(profile, f)));
	}

	private static JsonObject FriendJson(JsonObject profile, string friendId)
	{
		return new JsonObject { ["relation_id"] = profile["properties"]["friend_relation_id"].DeepClone(), ["element_id"] = friendId };
	}

	public JsonObject AddFriend(Session session, string profileId, string friendId)
	{
		JsonObject profile = MyProfile(session, profileId);
		Profile(friendId);
		if (friendId == profileId)
		{
			throw Refusal.InvalidOperation("A profile can't be its own friend");
		}
		List<string> list = FriendIds(profile);
		if (!list.Contains(friendId))
		{
			list.Add(friendId);
		}
		return FriendJson(profile, friendId);
	}

	public void RemoveFriend(Session session, string profileId, string friendId)
	{
		FriendIds(MyProfile(session, profileId)).Remove(friendId);
	}

	/// <summary>The friend list becomes exactly the given profiles (unknown ids and the profile itself left out).</summary>
	public JsonArray SynchronizeFriends(Session session, string profileId, IEnumerable<string> friendIds)
	{
		JsonObject profile = MyProfile(session, profileId);
		List<string> list = FriendIds(profile);
		list.Clear();
		list.AddRange(friendIds.Where(f => f != profileId && profiles.Any(p => (string)p["id"] == f)).Distinct());
		return Friends(session, profileId);
	}

	// ---- Gacha state machine ----

	private static readonly string[] Rarities = { "common", "uncommon", "rare", "super_rare", "ultra_rare", "epic", "legendary" };

	/// <summary>The cards left by rarity (Common..Legendary) in one gacha of the profile; -1 marks a rarity the gacha doesn't hold.</summary>
	private int[] GachaCounts(string profileId, string type)
	{
		if (!(Catalog["gacha_counts"][type ?? ""] is JsonArray initial))
		{
			throw Refusal.InvalidArgument("Unknown gacha type " + type);
		}
		string key = profileId + "/" + type;
		if (!gacha.TryGetValue(key, out int[] counts))
		{
			counts = initial.Select(n => (int)n).ToArray();
			gacha[key] = counts;
		}
		return counts;
	}

	/// <summary>
	/// Runs one action of the GachaStateMachine for a profile and answers the state: "status" and "reset"
	/// give properties.gacha_status; "get" takes one gacha item of that type from the inventory, draws a
	/// rarity weighted by the cards left, then a card of it from the cards data file, and gives
	/// properties.card_id; "remove" and "give" change the profile's card collection.
	/// </summary>
	public JsonObject ApplyGacha(Session session, string name, JsonObject state)
	{
		string profileId = (string)state["profile_id"];
		MyProfile(session, profileId);
		JsonObject parameters = state["parameters"] as JsonObject ?? new JsonObject();
		string type = (string)parameters["gacha_type"];
		JsonObject properties = new JsonObject();
		switch ((string)parameters["action"])
		{
			case "reset":
				gacha.Remove(profileId + "/" + type);
				properties["gacha_status"] = Array(GachaCounts(profileId, type).Select(c => (JsonNode)c));
				break;
			case "status":
				properties["gacha_status"] = Array(GachaCounts(profileId, type).Select(c => (JsonNode)c));
				break;
			case "get":
				properties["card_id"] = Draw(profileId, type);
				break;
			case "remove":
				string[] removed = ((string)parameters["cards_id"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				JsonObject collection = Collection(profileId);
				if (removed.GroupBy(c => c).Any(g => collection[g.Key] == null || (int)collection[g.Key] < g.Count()))
				{
					throw Refusal.InvalidOperation("The profile does not own these cards");
				}
				foreach (string card in removed)
				{
					ChangeCollection(profileId, card, -1);
				}
				break;
			case "give":
				ChangeCollection(profileId, (string)parameters["card_id"], 1);
				break;
			default:
				throw Refusal.InvalidArgument("Unknown action " + (string)parameters["action"]);
		}
		return new JsonObject
		{
			["id"] = NewId(), ["ord"] = 0, ["created"] = Now(), ["profile_id"] = profileId, ["name"] = name,
			["state_machine_id"] = state["state_machine_type"]?.DeepClone(), ["parameters"] = parameters.DeepClone(), ["properties"] = properties
		};
	}

	private string Draw(string profileId, string type)
	{
		int[] counts = GachaCounts(profileId, type);
		List<int> drawable = Enumerable.Range(0, counts.Length).Where(r => counts[r] > 0 && CardsOf(r).Any()).ToList();
		if (drawable.Count == 0)
		{
			throw Refusal.InvalidOperation("No card left in this gacha; reset it");
		}
		string item = type == "simple" ? "C_GACHA_NORMAL" : "C_GACHA_" + type.ToUpperInvariant();
		Apply(FindInventory(profileId, null), new Dictionary<string, long> { [item] = 1 }, -1, true);
		int pick = random.Next(drawable.Sum(r => counts[r]));
		int rarity = drawable.First(r => (pick -= counts[r]) < 0);
		counts[rarity]--;
		List<JsonNode> candidates = CardsOf(rarity).ToList();
		string card = Text(candidates[random.Next(candidates.Count)]["ID"]);
		ChangeCollection(profileId, card, 1);
		return card;
	}

	/// <summary>The cards of the data file with that rarity index; an unknown rarity counts as Common, as the game reads it.</summary>
	private IEnumerable<JsonNode> CardsOf(int rarity)
	{
		return cards.Where(c => Math.Max(0, System.Array.IndexOf(Rarities, (Text(c["rarity"]) ?? "").Replace(' ', '_').ToLowerInvariant())) == rarity);
	}

	/// <summary>The profile's card collection (read_only.card_collection): card id → count.</summary>
	private JsonObject Collection(string profileId)
	{
		if (!collections.TryGetValue(profileId, out JsonObject collection))
		{
			collection = new JsonObject();
			collections[profileId] = collection;
		}
		return collection;
	}

	private void ChangeCollection(string profileId, string card, int change)
	{
		if (string.IsNullOrEmpty(card))
		{
			throw Refusal.InvalidArgument("card_id is required");
		}
		JsonObject collection = Collection(profileId);
		int count = (collection[card] == null ? 0 : (int)collection[card]) + change;
		if (count <= 0)
		{
			collection.Remove(card);
		}
		else
		{
			collection[card] = count;
		}
	}
}
