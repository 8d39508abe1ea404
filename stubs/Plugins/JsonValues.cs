// Shared by the JSON stand-ins (JsonFx, Facebook's MiniJSON): JSON text to and from plain objects,
// handed to System.Text.Json. Objects read as Dictionary<string, object>, arrays as List<object>,
// whole numbers as long, other numbers as double.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace StandIns
{
	internal static class JsonValues
	{
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		public static string Write(object value)
		{
			return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), s_options);
		}

		/// <summary>
		/// Null when the text is not JSON.
		/// </summary>
		public static object Read(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
					return FromElement(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				var dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
					dictionary[property.Name] = FromElement(property.Value);
				return dictionary;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
					list.Add(FromElement(item));
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
