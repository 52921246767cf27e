using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts
{
    /// <summary>
    /// MiniJSON-like helpers: JSON objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
    /// integers long, other numbers double, plus bool, string and null.
    /// </summary>
    public static class MyJsonUtil
    {
        /// <summary>Parses a JSON object; null when the text is no valid JSON object.</summary>
        public static Dictionary<string, object> FromJson(string json)
        {
            // A valid JSON array or scalar also yields null here, because of the type test.
            return Parse(json) as Dictionary<string, object>;
        }

        /// <summary>Parses a top-level JSON array; null when the text is no valid JSON array.</summary>
        public static List<object> Json2Lst(string json)
        {
            return Parse(json) as List<object>;
        }

        /// <summary>Serialises strings, numbers, bools, null, lists and dictionaries as compact JSON.</summary>
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None);
        }

        private static object Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    // With DateParseHandling.None, date-like strings stay strings. With
                    // FloatParseHandling.Double, non-integers come back as double rather than
                    // decimal.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    // Any token after the root other than a comment makes the whole text invalid.
                    // For example, "{} {}" yields null.
                    if (reader.Read() && reader.TokenType != JsonToken.Comment)
                    {
                        return null;
                    }
                    return Convert(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties())
                    {
                        dict[p.Name] = Convert(p.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    // Integers outside the long range are held as BigInteger. They come back as
                    // double, so precision is lost beyond 2^53.
                    return v is long ? v : (double)token;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.String:
                    return (string)((JValue)token).Value;
                // JSON null and any other token kind map to null.
                default:
                    return null;
            }
        }
    }
}
