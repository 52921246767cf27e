/*
 * Rewrites JSON trees by replacing placeholder text, and builds every result from new nodes. Each
 * public pass recurses the same way: a string node is checked against a token pattern, arrays and
 * objects are rebuilt from the recursive results of their children, and other kinds are copied
 * through Clone. When a whole string is exactly a token, the node is replaced by a clone of the
 * bound value and keeps that value's kind. When the token sits inside longer text, the value is
 * spliced in as text through ArgToString. The only shared state is the compiled regex fields,
 * which are read and never changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using SimpleJSON;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Pure JSON-tree placeholder substitution. Independent passes:
    /// macro params ({{1}}, {{1...}}), call-site named binders
    /// ({{name}} from a call-node sibling), tutorial/menu dictionary
    /// (${KEY}), and clone.
    /// <para>
    /// Every pass returns a new tree; numbers are cloned by decoding their
    /// own single-token encoding, so they keep their int/double kind.
    /// </para>
    /// </summary>
    public static class TutorialPlaceholderSubst
    {
        /// <summary>
        /// The three "Exact" patterns are anchored with ^ and $, so they match only when the token
        /// is the entire string: "{{2}}" matches MacroTokenExact, but "x {{2}}" does not and goes
        /// to the embedded path instead. DictionaryToken has no anchors because Regex.Replace uses
        /// it to find tokens anywhere in the text.
        /// </summary>
        private static readonly Regex MacroTokenExact =
            new Regex(@"^\{\{(\d+)\}\}$", RegexOptions.Compiled);
        private static readonly Regex MacroRestTokenExact =
            new Regex(@"^\{\{(\d+)\.\.\.\}\}$", RegexOptions.Compiled);
        /// <summary>
        /// The name must start with a letter or underscore, so a numeric macro token such as
        /// "{{1}}" can never match as a binder name.
        /// </summary>
        private static readonly Regex NamedBinderTokenExact =
            new Regex(@"^\{\{([A-Za-z_][A-Za-z0-9_]*)\}\}$", RegexOptions.Compiled);
        private static readonly Regex DictionaryToken =
            new Regex(@"\$\{([A-Za-z0-9_]+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Substitute {{1}} / {{1...}} from call-node args.
        /// Returns a new tree; null input → null. No-op returns a clone.
        /// </summary>
        public static JObject ApplyMacroParams(JObject node, IReadOnlyList<JObject> args)
        {
            if (node == null)
                return null;
            // With no args there is nothing to bind, so tokens such as "{{1}}" stay as literal
            // text instead of raising the out-of-range error in GetArgClone.
            if (args == null || args.Count == 0)
                return Clone(node);

            switch (node.Kind)
            {
                case JObjectKind.String:
                {
                    string s = node.StringValue ?? string.Empty;
                    Match exact = MacroTokenExact.Match(s);
                    // A whole-string token returns the argument node itself. For example, "{{1}}"
                    // with a number 5 as arg 1 becomes the number 5, not the string "5".
                    if (exact.Success)
                    {
                        int index = int.Parse(exact.Groups[1].Value, CultureInfo.InvariantCulture);
                        return GetArgClone(args, index);
                    }
                    // Embedded tokens are replaced as text. An index outside 1..args.Count throws
                    // ArgumentException from GetArgClone.
                    return JObject.CreateString(ReplaceInString(s, args));
                }
                case JObjectKind.Array:
                {
                    List<JObject> newItems = new List<JObject>();
                    // Elements go through AppendMacroParamArrayElement rather than a plain
                    // recursive call so that a "{{N...}}" element can expand into several slots.
                    // The new array can therefore be longer or shorter than the source.
                    for (int i = 0; i < node.ArrayValue.Count; i++)
                    {
                        AppendMacroParamArrayElement(newItems, node.ArrayValue[i], args);
                    }
                    return JObject.CreateArray(newItems);
                }
                case JObjectKind.Object:
                {
                    Dictionary<string, JObject> newObj = new Dictionary<string, JObject>();
                    if (node.ObjectValue != null)
                    {
                        foreach (KeyValuePair<string, JObject> entry in node.ObjectValue)
                        {
                            // Only values are substituted. Object keys are copied exactly as they
                            // are.
                            newObj[entry.Key] = ApplyMacroParams(entry.Value, args);
                        }
                    }
                    return JObject.CreateObject(newObj);
                }
                default:
                    // Null/Boolean/Number pass through as a clone
                    return Clone(node);
            }
        }

        /// <summary>
        /// Substitute {{binderName}} from the call-site sibling value
        /// (full-token → value clone; embedded in a string → value-to-string
        /// splice).
        /// </summary>
        public static JObject ApplyNamedBinder(JObject node, string binderName, JObject value)
        {
            if (node == null)
                return null;
            if (string.IsNullOrEmpty(binderName))
                return Clone(node);

            switch (node.Kind)
            {
                case JObjectKind.String:
                {
                    string s = node.StringValue ?? string.Empty;
                    Match exact = NamedBinderTokenExact.Match(s);
                    // The captured name must equal binderName exactly, using ordinal comparison. A
                    // whole-string token with a different name falls through to the embedded
                    // replace, which does not find its own token there, so the string stays
                    // unchanged.
                    if (exact.Success && exact.Groups[1].Value == binderName)
                    {
                        // If value is null, Clone returns null, so a null is placed in the tree.
                        return Clone(value);
                    }
                    // For example, with binderName "n" bound to the number 3, "row {{n}}" becomes
                    // "row 3".
                    return JObject.CreateString(ReplaceNamedBinderInString(s, binderName, value));
                }
                case JObjectKind.Array:
                {
                    // Unlike the macro pass, this pass never splices, so array elements map one to
                    // one.
                    List<JObject> newItems = new List<JObject>(node.ArrayValue.Count);
                    for (int i = 0; i < node.ArrayValue.Count; i++)
                    {
                        newItems.Add(ApplyNamedBinder(node.ArrayValue[i], binderName, value));
                    }
                    return JObject.CreateArray(newItems);
                }
                case JObjectKind.Object:
                {
                    Dictionary<string, JObject> newObj = new Dictionary<string, JObject>();
                    if (node.ObjectValue != null)
                    {
                        foreach (KeyValuePair<string, JObject> entry in node.ObjectValue)
                        {
                            newObj[entry.Key] = ApplyNamedBinder(entry.Value, binderName, value);
                        }
                    }
                    return JObject.CreateObject(newObj);
                }
                default:
                    return Clone(node);
            }
        }

        /// <summary>
        /// Substitute ${KEY} inside strings from a dictionary.
        /// Missing keys keep their ${KEY} form.
        /// </summary>
        public static JObject ApplyDictionary(JObject node, IReadOnlyDictionary<string, string> translations)
        {
            if (node == null)
                return null;
            if (translations == null || translations.Count == 0)
                return Clone(node);

            switch (node.Kind)
            {
                case JObjectKind.String:
                {
                    string s = node.StringValue ?? string.Empty;
                    // Regex.Replace scans only the original string. A translation that itself
                    // contains "${X}" is inserted as literal text and is not expanded again. Keys
                    // are looked up with the comparer of the given dictionary.
                    string replaced = DictionaryToken.Replace(s, m =>
                    {
                        string key = m.Groups[1].Value;
                        string val;
                        return translations.TryGetValue(key, out val) ? val : m.Value;
                    });
                    return JObject.CreateString(replaced);
                }
                case JObjectKind.Array:
                {
                    List<JObject> newItems = new List<JObject>(node.ArrayValue.Count);
                    for (int i = 0; i < node.ArrayValue.Count; i++)
                    {
                        newItems.Add(ApplyDictionary(node.ArrayValue[i], translations));
                    }
                    return JObject.CreateArray(newItems);
                }
                case JObjectKind.Object:
                {
                    Dictionary<string, JObject> newObj = new Dictionary<string, JObject>();
                    if (node.ObjectValue != null)
                    {
                        foreach (KeyValuePair<string, JObject> entry in node.ObjectValue)
                        {
                            newObj[entry.Key] = ApplyDictionary(entry.Value, translations);
                        }
                    }
                    return JObject.CreateObject(newObj);
                }
                default:
                    return Clone(node);
            }
        }

        /// <summary>Deep structural clone; numbers via single-token decode.</summary>
        public static JObject Clone(JObject node)
        {
            if (node == null)
                return null;

            switch (node.Kind)
            {
                // Each kind is rebuilt through its factory method, so the copy shares no container
                // with the source tree.
                case JObjectKind.Null:
                    return JObject.CreateNull();
                case JObjectKind.Boolean:
                    return JObject.CreateBoolean(node.BooleanValue);
                case JObjectKind.String:
                    return JObject.CreateString(node.StringValue);
                case JObjectKind.Number:
                    return CloneNumber(node);
                case JObjectKind.Array:
                {
                    List<JObject> newItems = new List<JObject>();
                    // A null array list produces an empty array instead of throwing.
                    if (node.ArrayValue != null)
                    {
                        for (int i = 0; i < node.ArrayValue.Count; i++)
                        {
                            newItems.Add(Clone(node.ArrayValue[i]));
                        }
                    }
                    return JObject.CreateArray(newItems);
                }
                case JObjectKind.Object:
                {
                    Dictionary<string, JObject> newObj = new Dictionary<string, JObject>();
                    if (node.ObjectValue != null)
                    {
                        foreach (KeyValuePair<string, JObject> entry in node.ObjectValue)
                        {
                            newObj[entry.Key] = Clone(entry.Value);
                        }
                    }
                    return JObject.CreateObject(newObj);
                }
                // An unrecognised kind becomes a Null node.
                default:
                    return JObject.CreateNull();
            }
        }

        // ---------------- internals ----------------

        /// <summary>
        /// Macro-params array branch: {{rest...}} array
        /// elements are spliced (expanded as separate slots).
        /// </summary>
        private static void AppendMacroParamArrayElement(
            List<JObject> output, JObject child, IReadOnlyList<JObject> args)
        {
            // Only a string element whose entire text is "{{N...}}" is expanded. Anything else,
            // including a rest token embedded in longer text, goes through ApplyMacroParams.
            if (child != null && child.Kind == JObjectKind.String)
            {
                string s = child.StringValue ?? string.Empty;
                Match restExact = MacroRestTokenExact.Match(s);
                if (restExact.Success)
                {
                    // The 1-based N becomes a 0-based start, so "{{0...}}" gives -1 and is
                    // rejected with an exception.
                    int startIndex = int.Parse(
                        restExact.Groups[1].Value, CultureInfo.InvariantCulture) - 1;
                    if (startIndex < 0)
                    {
                        throw new ArgumentException(string.Format(
                            "Macro rest parameter {{{{{0}}}}} is out of range.", startIndex + 1));
                    }
                    if (args != null)
                    {
                        // Adds a clone of every argument from position N onward. With three args,
                        // "{{2...}}" adds args[1] and args[2]. With two args, "{{3...}}" adds
                        // nothing, so the element simply disappears.
                        for (int j = startIndex; j < args.Count; j++)
                        {
                            output.Add(Clone(args[j]));
                        }
                    }
                    return;
                }
            }
            // A plain "{{1}}" element lands here and is replaced by one cloned argument.
            output.Add(ApplyMacroParams(child, args));
        }

        /// <summary>
        /// Decode the encoded number as its own single token → identical
        /// INT64/DOUBLE kind.
        /// </summary>
        private static JObject CloneNumber(JObject node)
        {
            // The number is written out as text and decoded again. Integers are written with no
            // decimal point, and fractional values always carry one, through FractionalToken.
            string token = node.IsFractional
                ? FractionalToken(node.DoubleValue)
                : node.LongValue.ToString(CultureInfo.InvariantCulture);
            return JSONDecoder.Decode(token);
        }

        private static string FractionalToken(double value)
        {
            // The "R" format round-trips the exact double but drops a trailing ".0". For example,
            // 2.0 formats as "2" and becomes "2.0", while 1E+20 becomes "1.0E+20" because ".0" is
            // inserted before the exponent.
            string s = value.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') >= 0)
                return s;
            int e = s.IndexOfAny(new[] { 'E', 'e' });
            return e < 0 ? s + ".0" : s.Substring(0, e) + ".0" + s.Substring(e);
        }

        private static JObject GetArgClone(IReadOnlyList<JObject> args, int oneBasedIndex)
        {
            // Indices are 1-based, so both "{{0}}" and any N greater than args.Count throw, and
            // the message includes the available count.
            if (oneBasedIndex < 1 || oneBasedIndex > args.Count)
            {
                throw new ArgumentException(string.Format(
                    "Macro parameter {{{{{0}}}}} is out of range (have {1} args).",
                    oneBasedIndex, args.Count));
            }
            return Clone(args[oneBasedIndex - 1]);
        }

        private static string ReplaceNamedBinderInString(
            string s, string binderName, JObject value)
        {
            string token = "{{" + binderName + "}}";
            // The early return skips ArgToString when the token is absent, because that call may
            // JSON-encode a whole container. When the token is present, String.Replace substitutes
            // every occurrence, using ordinal matching.
            if (s.IndexOf(token, StringComparison.Ordinal) < 0)
                return s;
            return s.Replace(token, ArgToString(value));
        }

        /// <summary>
        /// Only digit-only {{N}} tokens are
        /// substituted; other text passes through unchanged.
        /// </summary>
        private static string ReplaceInString(string s, IReadOnlyList<JObject> args)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // Scans the string by hand. A match needs "{{", at least one digit, then "}}".
                // Anything else, such as "{{x}}", "{{ 1 }}" or "{{1...}}", is copied through
                // character by character.
                if (i + 3 < s.Length && s[i] == '{' && s[i + 1] == '{')
                {
                    int j = i + 2;
                    while (j < s.Length && char.IsDigit(s[j])) j++;
                    if (j > i + 2 && j + 1 < s.Length && s[j] == '}' && s[j + 1] == '}')
                    {
                        // For example, in "a{{12}}b" at i = 1, j stops at 5, the digits "12" give
                        // idx 12, and i becomes 6, so the next iteration reads "b".
                        int idx = int.Parse(
                            s.Substring(i + 2, j - (i + 2)), CultureInfo.InvariantCulture);
                        sb.Append(ArgToString(GetArgClone(args, idx)));
                        i = j + 1; // loop head's ++ lands after the second }
                        continue;
                    }
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A full string token substitutes raw;
        /// numbers/booleans stringify; anything else is JSON-encoded.
        /// </summary>
        private static string ArgToString(JObject arg)
        {
            // Null values disappear from the text instead of printing a word.
            if (arg == null || arg.Kind == JObjectKind.Null)
                return string.Empty;
            if (arg.Kind == JObjectKind.String)
                return arg.StringValue ?? string.Empty;
            if (arg.Kind == JObjectKind.Boolean)
                return arg.BooleanValue ? "true" : "false";
            if (arg.Kind == JObjectKind.Number)
            {
                // The fractional branch uses the default double format, not the "R" form used in
                // CloneNumber, so 2.0 is spliced as "2".
                return arg.IsFractional
                    ? arg.DoubleValue.ToString(CultureInfo.InvariantCulture)
                    : arg.LongValue.ToString(CultureInfo.InvariantCulture);
            }
            // Containers (tile objects/arrays) use the JSON encoding.
            return JSONEncoder.Encode(ToPlain(arg));
        }

        /// <summary>
        /// Node → plain object for the encoder (string, bool, long/double,
        /// list, string-keyed dictionary).
        /// </summary>
        private static object ToPlain(JObject node)
        {
            // A Null node and a null reference both map to null, which the encoder receives as a
            // null entry inside lists and dictionaries.
            if (node == null || node.Kind == JObjectKind.Null)
                return null;
            switch (node.Kind)
            {
                case JObjectKind.String:
                    return node.StringValue;
                case JObjectKind.Boolean:
                    return node.BooleanValue;
                case JObjectKind.Number:
                    // The cast to object keeps the long or double type, so the encoder still
                    // receives integers and fractions as different types.
                    return node.IsFractional
                        ? (object)node.DoubleValue
                        : (object)node.LongValue;
                case JObjectKind.Array:
                {
                    List<object> list = new List<object>();
                    foreach (JObject child in node.ArrayValue)
                    {
                        list.Add(ToPlain(child));
                    }
                    return list;
                }
                case JObjectKind.Object:
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, JObject> entry in node.ObjectValue)
                    {
                        dict[entry.Key] = ToPlain(entry.Value);
                    }
                    return dict;
                }
                default:
                    return null;
            }
        }
    }
}
