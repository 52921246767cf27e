/*
 * Turns game JSON into compact base64url text for share links and back, and builds and parses the
 * play URL's g, gl and s/short query parameters. Encoding takes the UTF-8 bytes, gzips them when
 * that shrinks a body over 256 bytes, and base64url-encodes the result without padding. Decoding
 * reverses the steps and spots gzip by its header bytes, so no flag travels with the data.
 * TryDecodeToJson is the tolerant entry point used by record parsing and takes JSON, URLs, bare
 * queries or bare blobs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Encodes game JSON to a single base64url string for share links.
    /// </summary>
    public static class GameShareCodec
    {
        public const string GQueryParam = "g";
        public const string GameListQueryParam = "gl";
        /// <summary>Short hosted id: ?s=…</summary>
        public const string ShortQueryParam = "s";
        public const string LegacyShortQueryParam = "short";

        /// <summary>
        /// Ends with '?', so appending "g=…", "gl=…" or "s=…" yields a complete single-parameter
        /// query.
        /// </summary>
        internal const string PlayUrlPrefix = "https://games.example/arcoring/play/current?";

        /// <summary>Gzip body before base64 when it helps.</summary>
        private const int GzipThresholdBytes = 256;

        public static string EncodeJsonToGParam(string json)
        {
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("Empty JSON", nameof(json));
            byte[] raw = Encoding.UTF8.GetBytes(json);
            byte[] data = raw;
            // Bodies of 256 bytes or less stay plain; larger ones are gzipped and kept only if
            // smaller, e.g. a 1,000-byte body that compresses to 400 bytes uses the gzip bytes.
            if (raw.Length > GzipThresholdBytes)
            {
                byte[] gz = GzipCompress(raw);
                if (gz.Length < raw.Length)
                    data = gz;
            }
            return Base64UrlEncode(data);
        }

        public static string BuildShareUrl(string json)
        {
            string g = EncodeJsonToGParam(json);
            return PlayUrlPrefix + "g=" + g;
        }

        public static string BuildGameListHostedShareUrl(string listId)
        {
            if (string.IsNullOrWhiteSpace(listId)) throw new ArgumentException("Empty list id", nameof(listId));
            // The id is trimmed and percent-escaped so characters such as spaces or '&' don't
            // break the query.
            return PlayUrlPrefix + "gl=" + Uri.EscapeDataString(listId.Trim());
        }

        public static string BuildShortShareUrl(string shortId)
        {
            if (string.IsNullOrWhiteSpace(shortId)) throw new ArgumentException("Empty short id", nameof(shortId));
            return PlayUrlPrefix + "s=" + Uri.EscapeDataString(shortId.Trim());
        }

        /// <summary>Query portion after <c>?</c>, or null.</summary>
        public static string? ExtractQueryTarget(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            string t = url.Trim();
            int qm = t.IndexOf('?');
            // A '?' as the last character yields null instead of an empty string.
            if (qm < 0 || qm >= t.Length - 1) return null;
            return t.Substring(qm + 1);
        }

        public static string? ExtractShortParam(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            var t = input.Trim();
            int qm = t.IndexOf('?');
            if (qm < 0) return null;
            string query = t.Substring(qm + 1);
            // The s parameter is checked first; short is read only when s is missing or empty.
            string shortId = ParseQueryParam(query, ShortQueryParam);
            if (!string.IsNullOrEmpty(shortId))
                return shortId;
            return ParseQueryParam(query, LegacyShortQueryParam);
        }

        public static string? ExtractGameListIdParam(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            var t = input.Trim();
            int qm = t.IndexOf('?');
            if (qm < 0) return null;
            return ParseQueryParam(t.Substring(qm + 1), GameListQueryParam);
        }

        /// <summary>Returns raw JSON (UTF-8).</summary>
        public static string DecodeGParamToJson(string gParam)
        {
            if (string.IsNullOrWhiteSpace(gParam)) throw new ArgumentException("Empty g param", nameof(gParam));
            byte[] data = Base64UrlDecode(gParam.Trim());
            // Plain JSON starts with '{' or '[', never the gzip header bytes 0x1f 0x8b, so this
            // check tells the two encodings apart.
            if (IsGzip(data))
                data = GzipDecompress(data);
            return Encoding.UTF8.GetString(data);
        }

        private static bool IsGzip(byte[] data)
        {
            return data != null && data.Length >= 2 && data[0] == 0x1f && data[1] == 0x8b;
        }

        private static byte[] GzipCompress(byte[] raw)
        {
            using (var output = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the GZipStream is disposed, and
                // that disposal flushes the gzip trailer, so ToArray returns a complete stream.
                using (var gzip = new GZipStream(output, CompressionMode.Compress, leaveOpen: true))
                    gzip.Write(raw, 0, raw.Length);
                return output.ToArray();
            }
        }

        private static byte[] GzipDecompress(byte[] compressed)
        {
            using (var input = new MemoryStream(compressed))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Returns payload JSON from raw JSON, a share URL with ?g=…, or bare base64url.
        /// </summary>
        public static bool TryDecodeToJson(string input, out string json, out string error)
        {
            json = null;
            error = null;
            if (string.IsNullOrWhiteSpace(input))
            {
                error = "empty";
                return false;
            }
            string t = input.Trim();
            // Text that already looks like a JSON object or array is returned trimmed, with no
            // decoding.
            if (t.StartsWith("{", StringComparison.Ordinal) || t.StartsWith("[", StringComparison.Ordinal))
            {
                json = t;
                return true;
            }
            string gParam = ExtractGParam(t);
            if (string.IsNullOrEmpty(gParam))
            {
                error = "no_g_param";
                return false;
            }
            try
            {
                json = DecodeGParamToJson(gParam);
                // A decoded g payload must be a JSON object; a decoded array or other text is
                // rejected.
                if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    json = null;
                    error = "invalid_decoded_json";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public static string ExtractGParam(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            string t = input.Trim();
            // Full URL or any string containing ?g=…
            int qm = t.IndexOf('?');
            // Any '?' makes the text a URL or query where only the g parameter counts; "…?gl=x"
            // gives null because "gl=x" doesn't start with "g=".
            if (qm >= 0)
                return ParseQueryParam(t.Substring(qm + 1), GQueryParam);
            // Query without the '?' delimiter
            if (t.StartsWith("g=", StringComparison.Ordinal))
                return System.Uri.UnescapeDataString(t.Substring(GQueryParam.Length + 1));
            // Raw base64url blob only (not HTTP URL, not JSON)
            if (!t.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                && !t.StartsWith("{", StringComparison.Ordinal)
                && t.IndexOf('=') < 0)
                return t;
            return null;
        }

        private static string ParseQueryParam(string query, string name)
        {
            // Matching is exact and case-sensitive on "name=", the first match wins, and the value
            // is percent-unescaped.
            string[] parts = query.Split('&');
            string prefix = name + "=";
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.StartsWith(prefix, StringComparison.Ordinal))
                    return Uri.UnescapeDataString(part.Substring(prefix.Length));
            }
            return null;
        }

        private static string Base64UrlEncode(byte[] data)
        {
            string s = Convert.ToBase64String(data);
            // Standard base64 made URL-safe: '+' becomes '-', '/' becomes '_' and padding is
            // dropped, e.g. 4 bytes encode to 8 characters ending "==" and shrink to 6.
            return s.Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        private static byte[] Base64UrlDecode(string data)
        {
            string s = data.Replace('-', '+').Replace('_', '/');
            // Restores dropped padding: length 6 (6 % 4 == 2) gets "==", length 7 gets "="; a
            // remainder of 1 isn't valid base64 and FromBase64String throws.
            switch (s.Length % 4)
            {
                case 2:
                    s += "==";
                    break;
                case 3:
                    s += "=";
                    break;
            }
            return Convert.FromBase64String(s);
        }
    }
}
