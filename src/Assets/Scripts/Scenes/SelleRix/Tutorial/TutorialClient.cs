/*
 * Fetches a tutorial program from the game server and turns the response into a TutorialProgram.
 * Load is a coroutine that calls FetchOnce for the requested language. If that fails and the
 * language is not the fallback, it calls FetchOnce once more for "en". FetchOnce builds the
 * request path with BuildPath, issues a GET through GServerAPIClient and hands the body to
 * TryParseApiResponse. That parser accepts a JSON envelope whose content is either program text or
 * an array, and an array is first re-encoded to JSON text by the private Serialize helpers.
 * DecideLoad expresses a similar primary-then-fallback choice as a pure function, and
 * TutorialCommandCodes lists the command codes a program may use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    public static class TutorialClient
    {
        /// <summary>
        /// Used when the caller passes a null, empty or whitespace-only name.
        /// </summary>
        public const string DefaultName = "START";
        /// <summary>
        /// Language used when none is given, and for the second attempt in Load.
        /// </summary>
        public const string FallbackLang = "en";
        /// <summary>
        /// Default value sent as api_version; callers of BuildPath may pass another.
        /// </summary>
        public const int ApiVersion = 3;

        /// <summary>
        /// The name is trimmed and the language trimmed and lower-cased. Both, plus the app code,
        /// are percent-escaped so spaces or '&amp;' cannot break the query. Example:
        /// BuildPath(null, " DE ") yields /tutorials/START?lang=de&amp;api_version=3&amp;app=
        /// followed by the escaped app code.
        /// </summary>
        public static string BuildPath(string name, string lang, int apiVersion = ApiVersion)
        {
            var n = string.IsNullOrWhiteSpace(name) ? DefaultName : name.Trim();
            var l = string.IsNullOrWhiteSpace(lang) ? FallbackLang : lang.Trim().ToLowerInvariant();
            var app = Uri.EscapeDataString(ApplicationSettings.AppCode);
            return string.Format(
                "/tutorials/{0}?lang={1}&api_version={2}&app={3}",
                Uri.EscapeDataString(n),
                Uri.EscapeDataString(l),
                apiVersion,
                app);
        }

        /// <summary>Pure load routing for unit tests.</summary>
        public static TutorialLoadDecision DecideLoad(
            int primaryStatus,
            string primaryBody,
            bool primaryOk,
            int fallbackStatus,
            string fallbackBody,
            bool fallbackOk,
            bool triedFallback)
        {
            // A successful status with an empty body counts as a failure and moves on to the
            // fallback step. Example: primaryOk true, primaryBody "" and triedFallback false
            // return NeedFallback.
            if (primaryOk && !string.IsNullOrEmpty(primaryBody))
            {
                return TutorialLoadDecision.FromBody(primaryBody);
            }

            // The fallback fields are ignored until the caller reports that the fallback request
            // has been made.
            if (!triedFallback)
            {
                return TutorialLoadDecision.NeedFallback();
            }

            if (fallbackOk && !string.IsNullOrEmpty(fallbackBody))
            {
                return TutorialLoadDecision.FromBody(fallbackBody);
            }

            // Reached when both attempts failed or returned empty bodies; the status codes are
            // never consulted.
            return TutorialLoadDecision.Unavailable();
        }

        public static IEnumerator Load(string name, string languageCode, Action<TutorialLoadResult> onComplete)
        {
            // The language is only trimmed here; BuildPath lower-cases it for the request. The
            // comparison below ignores case, so "EN " counts as the fallback and is not fetched
            // twice.
            var primaryLang = string.IsNullOrWhiteSpace(languageCode) ? FallbackLang : languageCode.Trim();
            TutorialLoadResult result = null;
            // The lambda captures the result because a coroutine cannot return a value; FetchOnce
            // invokes it on each of its paths.
            yield return FetchOnce(name, primaryLang, r => result = r);
            if (result != null && result.Success)
            {
                onComplete?.Invoke(result);
                yield break;
            }

            // A second request is only made when the first language was not already the fallback.
            if (!string.Equals(primaryLang, FallbackLang, StringComparison.OrdinalIgnoreCase))
            {
                yield return FetchOnce(name, FallbackLang, r => result = r);
                if (result != null && result.Success)
                {
                    onComplete?.Invoke(result);
                    yield break;
                }
            }

            // A failed load is reported as Unavailable whatever the status was. ErrorDetail comes
            // from the last attempt, which is the fallback one when it ran.
            onComplete?.Invoke(new TutorialLoadResult
            {
                Success = false,
                Unavailable = true,
                ErrorDetail = result?.ErrorDetail
            });
        }

        /// <summary>
        /// Runs one request for a single language and reports exactly one TutorialLoadResult
        /// through onComplete.
        /// </summary>
        private static IEnumerator FetchOnce(string name, string lang, Action<TutorialLoadResult> onComplete)
        {
            ApiResult result = null;

            yield return GServerAPIClient.Get(
                BuildPath(name, lang),
                r => result = r,
                false);

            // A null result, a failed request and an empty body all count as failure. Only a 404
            // status marks the tutorial as unavailable, and "no response" is used as the detail
            // when none is given.
            if (result == null || !result.Success || string.IsNullOrEmpty(result.Body))
            {
                onComplete?.Invoke(new TutorialLoadResult
                {
                    Success = false,
                    Unavailable = result != null && result.StatusCode == 404,
                    ErrorDetail = result?.ErrorDetail ?? "no response"
                });
                yield break;
            }

            TutorialProgram program;
            string err;
            // The requested name and language are passed as defaults that the response envelope
            // may override.
            if (!TryParseApiResponse(result.Body, name, lang, out program, out err))
            {
                Debug.LogError("TutorialClient: failed to parse tutorial response: " + err);
                onComplete?.Invoke(new TutorialLoadResult
                {
                    Success = false,
                    ErrorDetail = err
                });
                yield break;
            }

            onComplete?.Invoke(new TutorialLoadResult
            {
                Success = true,
                Program = program
            });
        }

        /// <summary>
        /// Accepts either a JSON object envelope or bare program text. From an object it takes name
        /// and lang when they are strings (otherwise the fallbacks stay), a dictionary of string
        /// entries, and content. When the root is not an object, the whole body is parsed as
        /// program text. Any exception is caught and returned as error, so failure is reported
        /// through the return value.
        /// </summary>
        public static bool TryParseApiResponse(
            string body,
            string fallbackName,
            string fallbackLang,
            out TutorialProgram program,
            out string error)
        {
            program = null;
            error = null;
            try
            {
                var content = body;
                var resolvedName = fallbackName;
                var resolvedLang = fallbackLang;
                Dictionary<string, string> dictionary = null;

                var root = JSONDecoder.Decode(body);
                if (root != null && root.Kind == JObjectKind.Object)
                {
                    JObject nameNode;
                    if (root.ObjectValue.TryGetValue("name", out nameNode) && nameNode.Kind == JObjectKind.String)
                    {
                        resolvedName = nameNode.StringValue;
                    }

                    JObject langNode;
                    if (root.ObjectValue.TryGetValue("lang", out langNode) && langNode.Kind == JObjectKind.String)
                    {
                        resolvedLang = langNode.StringValue;
                    }

                    JObject dictNode;
                    // Non-string dictionary values are skipped rather than converted; a null
                    // string value is stored as empty.
                    if (root.ObjectValue.TryGetValue("dictionary", out dictNode) && dictNode != null && dictNode.Kind == JObjectKind.Object && dictNode.ObjectValue != null)
                    {
                        dictionary = new Dictionary<string, string>();
                        foreach (var kvp in dictNode.ObjectValue)
                        {
                            if (kvp.Value != null && kvp.Value.Kind == JObjectKind.String)
                            {
                                dictionary[kvp.Key] = kvp.Value.StringValue ?? string.Empty;
                            }
                        }
                    }

                    JObject contentNode;
                    if (root.ObjectValue.TryGetValue("content", out contentNode))
                    {
                        // String content replaces the raw body as the text handed to TryParse
                        // below.
                        if (contentNode.Kind == JObjectKind.String)
                        {
                            content = contentNode.StringValue;
                        }
                        else if (contentNode.Kind == JObjectKind.Array)
                        {
                            // An array is turned back into compact JSON text and parsed with
                            // Parse, not TryParse. A parse failure here therefore surfaces as an
                            // exception and ends in the catch block.
                            program = TutorialProgramParser.Parse(SerializeArray(contentNode), dictionary);
                            program.Name = resolvedName;
                            program.Lang = resolvedLang;
                            return true;
                        }
                    }
                }

                // Reached for string content, for a non-object root, and for an object whose
                // content is missing or is neither a string nor an array; in the last two cases
                // the whole body is used.
                if (!TutorialProgramParser.TryParse(content, dictionary, out program, out error))
                {
                    // A length of -1 marks null content; the preview keeps the log line short and
                    // on one line.
                    Debug.LogError("TutorialClient: content parse failed. contentLength=" + (content == null ? -1 : content.Length) +
                        " preview=" + Preview(content, 120) + " error=" + error);
                    return false;
                }

                program.Name = resolvedName;
                program.Lang = resolvedLang;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Debug.LogError("TutorialClient.TryParseApiResponse: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the array as compact JSON with commas between elements; a null or non-array node
        /// yields "[]". Example: an array of 1, "a" and true becomes [1,"a",true].
        /// </summary>
        private static string SerializeArray(JObject node)
        {
            if (node == null || node.Kind != JObjectKind.Array)
            {
                return "[]";
            }

            var sb = new StringBuilder();
            sb.Append('[');
            for (var i = 0; i < node.ArrayValue.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                sb.Append(SerializeNode(node.ArrayValue[i]));
            }

            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Null nodes and unlisted kinds both become JSON null. Numbers use the invariant culture,
        /// so a fractional value is written with '.', as in 1.5, even under a comma-decimal locale.
        /// </summary>
        private static string SerializeNode(JObject node)
        {
            if (node == null || node.Kind == JObjectKind.Null)
            {
                return "null";
            }

            switch (node.Kind)
            {
                case JObjectKind.String:
                    return "\"" + Escape(node.StringValue) + "\"";
                case JObjectKind.Number:
                    return node.IsFractional
                        ? node.DoubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        : node.LongValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case JObjectKind.Boolean:
                    return node.BooleanValue ? "true" : "false";
                case JObjectKind.Array:
                    return SerializeArray(node);
                case JObjectKind.Object:
                    return SerializeObject(node);
                default:
                    return "null";
            }
        }

        /// <summary>
        /// Keys are escaped like string values and written in the order the object's collection
        /// enumerates them; a null or non-object node yields "{}".
        /// </summary>
        private static string SerializeObject(JObject node)
        {
            if (node == null || node.Kind != JObjectKind.Object || node.ObjectValue == null)
            {
                return "{}";
            }

            var sb = new StringBuilder();
            sb.Append('{');
            var first = true;
            foreach (var kvp in node.ObjectValue)
            {
                if (!first)
                {
                    sb.Append(',');
                }

                first = false;
                sb.Append('"').Append(Escape(kvp.Key)).Append('"').Append(':');
                sb.Append(SerializeNode(kvp.Value));
            }

            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Line breaks and tabs are shown as escape sequences so the log stays on one line. Longer
        /// text is cut to maxLen characters plus an ellipsis, so 200 characters with maxLen 120
        /// give 121.
        /// </summary>
        private static string Preview(string s, int maxLen)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }

            var cleaned = s.Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
            return cleaned.Length <= maxLen ? cleaned : cleaned.Substring(0, maxLen) + "…";
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added for quotes and line breaks are
        /// not doubled again. Example: a"b becomes a\"b. Null and empty both give an empty string,
        /// so a null string value is written as "".
        /// </summary>
        private static string Escape(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            return s
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r");
        }
    }

    /// <summary>
    /// Result of DecideLoad. Each factory sets exactly one outcome, and Body is null unless
    /// FromBody was used.
    /// </summary>
    public sealed class TutorialLoadDecision
    {
        public bool NeedRetryWithFallback;
        public bool IsUnavailable;
        public string Body;

        public static TutorialLoadDecision FromBody(string body)
        {
            return new TutorialLoadDecision { Body = body };
        }

        public static TutorialLoadDecision NeedFallback()
        {
            return new TutorialLoadDecision { NeedRetryWithFallback = true };
        }

        public static TutorialLoadDecision Unavailable()
        {
            return new TutorialLoadDecision { IsUnavailable = true };
        }
    }

    /// <summary>
    /// String codes for tutorial program commands; every command code is six characters long except
    /// FOREACH.
    /// </summary>
    public static class TutorialCommandCodes
    {
        public const string DISALL = "DISALL";
        public const string ENAALL = "ENAALL";
        public const string VISALL = "VISALL";
        public const string INVALL = "INVALL";
        public const string CLRALL = "CLRALL";
        public const string DISLST = "DISLST";
        public const string ENALST = "ENALST";
        public const string VISLST = "VISLST";
        public const string INVLST = "INVLST";
        public const string CLRLST = "CLRLST";
        public const string WRITXT = "WRITXT";
        public const string SHOTXT = "SHOTXT";
        public const string HIDTXT = "HIDTXT";
        public const string SHOTXB = "SHOTXB";
        public const string HIDTXB = "HIDTXB";
        public const string WRITXB = "WRITXB";
        public const string PUTLST = "PUTLST";
        public const string WAIMSE = "WAIMSE";
        public const string RECVAL = "RECVAL";
        public const string SWCFLD = "SWCFLD";
        public const string SWMODE = "SWMODE";
        public const string BEGMUS = "BEGMUS";
        public const string ENDMUS = "ENDMUS";
        public const string IFELSE = "IFELSE";
        public const string SETSRC = "SETSRC";
        public const string SETTRG = "SETTRG";
        public const string RSTATT = "RSTATT";
        public const string USETAT = "USETAT";
        public const string SETCOL = "SETCOL";
        public const string RSTCOL = "RSTCOL";
        public const string RSTALA = "RSTALA";
        public const string RSTALC = "RSTALC";
        public const string BLKSEP = "BLKSEP";
        public const string EXEMCR = "EXEMCR";
        public const string SETVAR = "SETVAR";
        public const string ADDVAR = "ADDVAR";
        public const string CHKVAR = "CHKVAR";
        public const string STRLOO = "STRLOO";
        public const string EXILOO = "EXILOO";
        public const string FOREACH = "FOREACH";
        /// <summary>
        /// IsKnown returns false for these two values, since they are seven characters long and are
        /// not FOREACH.
        /// </summary>
        public const string MusicFanfare = "FANFARE";
        public const string MusicBackground = "BACKGROUND";

        /// <summary>
        /// The length test rejects most unknown strings before the comparisons. Matching is exact
        /// and case-sensitive, so "disall" returns false.
        /// </summary>
        public static bool IsKnown(string code)
        {
            if (string.IsNullOrEmpty(code) || (code.Length != 6 && code != FOREACH))
            {
                return false;
            }

            return code == DISALL || code == ENAALL || code == VISALL || code == INVALL || code == CLRALL
                || code == DISLST || code == ENALST || code == VISLST || code == INVLST || code == CLRLST
                || code == WRITXT || code == SHOTXT || code == HIDTXT || code == SHOTXB || code == HIDTXB
                || code == WRITXB || code == PUTLST || code == WAIMSE || code == RECVAL || code == SWCFLD
                || code == SWMODE || code == BEGMUS || code == ENDMUS || code == IFELSE || code == SETSRC
                || code == SETTRG || code == RSTATT || code == USETAT || code == SETCOL || code == RSTCOL
                || code == RSTALA || code == RSTALC || code == BLKSEP || code == EXEMCR || code == SETVAR
                || code == ADDVAR || code == CHKVAR || code == STRLOO || code == EXILOO || code == FOREACH;
        }
    }
}
