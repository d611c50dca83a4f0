using System;
using System.Collections.Generic;
using System.Reflection;

namespace Belvinia.Entities
{
	/// <summary>
	/// Base of every object the server stores. Its JSON is its ToDictionary: by default every public
	/// property not marked JsonIgnore, under its own name; nested entities become their own dictionaries.
	/// </summary>
	[Serializable]
	public abstract class Entity
	{
		/// <summary>
		/// The server's id of the object; each entity maps it onto its own id field.
		/// </summary>
		[JsonIgnore]
		public abstract string ID { get; set; }

		/// <summary>
		/// With skipNulls, null values are left out.
		/// </summary>
		public virtual Dictionary<string, object> ToDictionary(bool skipNulls = false)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
				if (Attribute.IsDefined(property, typeof(JsonIgnoreAttribute), true)) continue;
				AddValueToDictionary(property.Name, property.GetValue(this, null), skipNulls, ref result);
			}
			return result;
		}

		/// <summary>
		/// Sets (or replaces) the key; an entity value is stored as its own dictionary, with the same skipNulls.
		/// </summary>
		public static void AddValueToDictionary(string key, object value, bool skipNulls, ref Dictionary<string, object> result)
		{
			if (value == null && skipNulls) return;
			Entity entity = value as Entity;
			result[key] = entity != null ? entity.ToDictionary(skipNulls) : value;
		}

		public string ToJSONSkipNulls()
		{
			return JSONConverter.ToJSON(ToDictionary(true));
		}

		/// <summary>
		/// The keys whose values differ in the other entity, with the other's values; null when none differs.
		/// </summary>
		public Dictionary<string, object> GetDifferences(Entity other)
		{
			Dictionary<string, object> mine = ToDictionary(false);
			Dictionary<string, object> theirs = other != null ? other.ToDictionary(false) : new Dictionary<string, object>();
			Dictionary<string, object> differences = new Dictionary<string, object>();
			HashSet<string> keys = new HashSet<string>(mine.Keys);
			keys.UnionWith(theirs.Keys);
			foreach (string key in keys)
			{
				object mineValue, theirValue;
				mine.TryGetValue(key, out mineValue);
				theirs.TryGetValue(key, out theirValue);
				if (JSONConverter.ToJSON(mineValue) != JSONConverter.ToJSON(theirValue)) differences[key] = theirValue;
			}
			return differences.Count > 0 ? differences : null;
		}
	}
}
