// Replacement for SimpleJSON.NET (not served): only the members the game calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace SimpleJSON
{
    /// <summary>Decodes JSON text into a JObject tree; the reading is done by Newtonsoft.Json.</summary>
    public static class JSONDecoder
    {
        /// <summary>Decodes the first JSON value of the text (text after it is not read). Throws ParseError on a syntax error.</summary>
        public static JObject Decode(string json)
        {
            string text = json ?? string.Empty;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                reader.MaxDepth = null;
                try
                {
                    Next(reader, text);
                    return ReadValue(reader, text);
                }
                catch (JsonReaderException ex)
                {
                    throw new ParseError(ShortMessage(ex.Message), Offset(text, ex.LineNumber, ex.LinePosition));
                }
            }
        }

        private static JObject ReadValue(JsonTextReader reader, string text)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                {
                    List<JObject> items = new List<JObject>();
                    while (true)
                    {
                        Next(reader, text);
                        if (reader.TokenType == JsonToken.EndArray)
                        {
                            return JObject.CreateArray(items);
                        }
                        items.Add(ReadValue(reader, text));
                    }
                }
                case JsonToken.StartObject:
                {
                    Dictionary<string, JObject> dict = new Dictionary<string, JObject>();
                    while (true)
                    {
                        Next(reader, text);
                        if (reader.TokenType == JsonToken.EndObject)
                        {
                            return JObject.CreateObject(dict);
                        }
                        if (reader.TokenType != JsonToken.PropertyName)
                        {
                            throw Unexpected(reader, text);
                        }
                        string key = (string)reader.Value;
                        Next(reader, text);
                        dict[key] = ReadValue(reader, text);
                    }
                }
                case JsonToken.String:
                    return JObject.CreateString((string)reader.Value);
                case JsonToken.Integer:
                    if (reader.Value is BigInteger big)
                    {
                        return JObject.CreateHugeInteger((double)big);
                    }
                    return JObject.CreateInteger(Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Float:
                    return JObject.CreateFractional(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Boolean:
                    return JObject.CreateBoolean((bool)reader.Value);
                case JsonToken.Null:
                    return JObject.CreateNull();
                default:
                    throw Unexpected(reader, text);
            }
        }

        private static void Next(JsonTextReader reader, string text)
        {
            if (!reader.Read())
            {
                throw new ParseError("Unexpected end of JSON", text.Length);
            }
        }

        private static ParseError Unexpected(JsonTextReader reader, string text)
        {
            return new ParseError("Unexpected token " + reader.TokenType, Offset(text, reader.LineNumber, reader.LinePosition));
        }

        // Newtonsoft reports "message. Path '...', line L, position P."; the position is given separately.
        private static string ShortMessage(string message)
        {
            int cut = message.IndexOf(" Path '", StringComparison.Ordinal);
            return cut > 0 ? message.Substring(0, cut).TrimEnd('.', ' ') : message;
        }

        /// <summary>Character offset from a Newtonsoft line number (1-based) and line position (characters before the offending one on that line).</summary>
        private static int Offset(string text, int lineNumber, int linePosition)
        {
            int lineStart = 0;
            int line = 1;
            for (int i = 0; i < text.Length && line < lineNumber; i++)
            {
                char c = text[i];
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                if (c == '\r' || c == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            }
            int offset = lineStart + Math.Max(0, linePosition);
            return Math.Min(offset, text.Length);
        }
    }
}
