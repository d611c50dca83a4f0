// Stand-in for the WyrmTale JSON class (the plugin is not here), written from the game's calls.
// A JSON object: fields set by key (int, float, string, bool, enum, JSON, arrays and lists of these),
// read back as string, int, float, bool, nested object or typed array, and parsed from / written to text
// with System.Text.Json. A missing key (or a JSON null) reads as "", 0, 0f, false, an empty JSON and an
// empty array; a number stored as text reads as a number, and ToInt truncates. Text that does not parse
// as an object leaves no fields and logs a warning. Enums are written by name. The text's number formats,
// spacing and comments are not kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WyrmTale
{
	public class JSON
	{
		/// <summary>
		/// Values are string, bool, int, long, float, double, JSON, object[] (arrays) or null.
		/// </summary>
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public object this[string fieldName]
		{
			get
			{
				object value;
				return fields.TryGetValue(fieldName, out value) ? value : null;
			}
			set { fields[fieldName] = Normalize(value); }
		}

		public string serialized
		{
			get { return ToText(this); }
			set
			{
				fields.Clear();
				if (string.IsNullOrEmpty(value))
					return;
				try
				{
					JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
					using (JsonDocument document = JsonDocument.Parse(value, options))
					{
						if (document.RootElement.ValueKind == JsonValueKind.Object)
							fields = ((JSON)Read(document.RootElement)).fields;
						else
							UnityEngine.Debug.LogWarning("JSON: text is not an object: " + value);
					}
				}
				catch (JsonException e)
				{
					UnityEngine.Debug.LogWarning("JSON: cannot parse text (" + e.Message + "): " + value);
				}
			}
		}

		public string ToString(string fieldName)
		{
			return AsString(this[fieldName]);
		}

		public int ToInt(string fieldName)
		{
			return (int)AsDouble(this[fieldName]);
		}

		public float ToFloat(string fieldName)
		{
			return (float)AsDouble(this[fieldName]);
		}

		public bool ToBoolean(string fieldName)
		{
			return AsBool(this[fieldName]);
		}

		public JSON ToJSON(string fieldName)
		{
			return this[fieldName] as JSON ?? new JSON();
		}

		/// <summary>
		/// Each element converted as the To* readers do; JSON[] for arrays of arrays.
		/// </summary>
		public T[] ToArray<T>(string fieldName)
		{
			return (T[])AsArray(this[fieldName], typeof(T));
		}

		static Array AsArray(object value, Type elementType)
		{
			object[] items = value as object[] ?? new object[0];
			Array result = Array.CreateInstance(elementType, items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				result.SetValue(Convert(items[i], elementType), i);
			}
			return result;
		}

		static object Convert(object value, Type type)
		{
			if (type == typeof(JSON))
				return value == null ? null : value as JSON ?? new JSON();
			if (type.IsArray)
				return AsArray(value, type.GetElementType());
			if (type == typeof(string))
				return AsString(value);
			if (type == typeof(int))
				return (int)AsDouble(value);
			if (type == typeof(float))
				return (float)AsDouble(value);
			if (type == typeof(bool))
				return AsBool(value);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static string AsString(object value)
		{
			if (value == null)
				return string.Empty;
			if (value is string)
				return (string)value;
			if (value is bool)
				return (bool)value ? "true" : "false";
			if (value is JSON || value is object[])
				return ToText(value);
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		static double AsDouble(object value)
		{
			if (value == null || value is JSON || value is object[])
				return 0;
			if (value is bool)
				return (bool)value ? 1 : 0;
			if (value is string)
			{
				double parsed;
				return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
			}
			return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		static bool AsBool(object value)
		{
			if (value is bool)
				return (bool)value;
			if (value is string)
			{
				bool parsed;
				return bool.TryParse((string)value, out parsed) ? parsed : AsDouble(value) != 0;
			}
			return AsDouble(value) != 0;
		}

		static object Normalize(object value)
		{
			if (value == null || value is string || value is bool || value is JSON)
				return value;
			if (value is IEnumerable)
			{
				List<object> items = new List<object>();
				foreach (object item in (IEnumerable)value)
				{
					items.Add(Normalize(item));
				}
				return items.ToArray();
			}
			// Numbers are kept; anything else (an enum, for one) is written as its ToString text.
			if (value.GetType().IsPrimitive)
				return value;
			return value.ToString();
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JSON json = new JSON();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						json.fields[property.Name] = Read(property.Value);
					}
					return json;
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						items.Add(Read(item));
					}
					return items.ToArray();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					int i;
					long l;
					if (element.TryGetInt32(out i))
						return i;
					if (element.TryGetInt64(out l))
						return l;
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static string ToText(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
				{
					Write(writer, value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
				writer.WriteNullValue();
			else if (value is string)
				writer.WriteStringValue((string)value);
			else if (value is bool)
				writer.WriteBooleanValue((bool)value);
			else if (value is JSON)
			{
				writer.WriteStartObject();
				foreach (KeyValuePair<string, object> field in ((JSON)value).fields)
				{
					writer.WritePropertyName(field.Key);
					Write(writer, field.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is object[])
			{
				writer.WriteStartArray();
				foreach (object item in (object[])value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float)
				writer.WriteNumberValue((float)value);
			else if (value is double)
				writer.WriteNumberValue((double)value);
			else
				writer.WriteNumberValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
	}
}
