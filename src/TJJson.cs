using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BelviNia.EvviTec.EvroNex
{
    /// <summary>
    /// JSON of the ad lists and the analytics posts. Objects read as Dictionary&lt;string, object&gt;,
    /// arrays as List&lt;object&gt;, numbers as long or double. A text that is not JSON throws.
    /// </summary>
    public static class TJJson
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static object Deserialize(string json)
        {
            // The document is disposed on leaving the block; by then ToObject has copied every
            // value into new objects, so nothing returned refers to it.
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return ToObject(document.RootElement);
            }
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, options);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // With a repeated key the last value wins, because the indexer overwrites
                        // instead of throwing.
                        dict[property.Name] = ToObject(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long number;
                    // A whole number that fits in a long comes back as long, and anything else as
                    // double: 17 gives 17L and 0.5 gives 0.5.
                    return element.TryGetInt64(out number) ? (object)number : element.GetDouble();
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
