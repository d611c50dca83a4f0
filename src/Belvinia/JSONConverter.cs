using System;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Belvinia
{
	/// <summary>
	/// The SDK's JSON, over Newtonsoft.Json. Members keep their C# names; on reading, a key matches a member
	/// exactly or else ignoring case, and unknown keys are skipped. Members marked with the SDK's
	/// JsonIgnore are neither written nor read. Strings are never turned into dates unless the member is a
	/// date, so loosely typed values (object, PropertyCollection) keep the text the server sent.
	/// </summary>
	public static class JSONConverter
	{
		private static JsonSerializerSettings settings;

		public static void Init()
		{
			settings = new JsonSerializerSettings();
			settings.ContractResolver = new SDKContractResolver();
			settings.DateParseHandling = DateParseHandling.None;
			settings.Culture = CultureInfo.InvariantCulture;
		}

		public static string ToJSON(object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.None, getSettings());
		}

		/// <summary>
		/// Throws JsonException when the text is not JSON of the expected shape.
		/// </summary>
		public static T ToObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, getSettings());
		}

		/// <summary>
		/// Services may run before a Controller initialised the converter (tests, tools).
		/// </summary>
		private static JsonSerializerSettings getSettings()
		{
			if (settings == null) Init();
			return settings;
		}

		private class SDKContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (Attribute.IsDefined(member, typeof(Belvinia.JsonIgnoreAttribute), true)) property.Ignored = true;
				return property;
			}
		}
	}
}
