/*
 * Turns a JSON tutorial script into a TutorialProgram of TutorialCommand objects in two stages:
 * the raw JSON tree is expanded first, then each resulting command array is validated and
 * converted by ParseCommand. Expansion inlines EXEMCR macro calls from the optional macro object
 * and unrolls FOREACH loops once per collection element. It applies macro parameters and the
 * caller's placeholder dictionary through TutorialPlaceholderSubst, and rewrites the nested
 * command lists of STRLOO, IFELSE and CHKVAR in place. One HashSet of active macro names is passed
 * through the recursive expansion calls to catch cycles and cap nesting. ParseCommand rejects any
 * EXEMCR or FOREACH that reaches it, so expansion must finish before conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Parses a flat JSON tutorial program into strongly-typed commands.
    /// Wire format: optional leading bare string elements (skipped),
    /// then a <b>flat</b> array of commands. Each command is
    /// <c>["CODE", arg, arg, ...]</c>. EXEMCR calls a named macro from an optional leading
    /// macro dictionary. FOREACH expands a collection once per element. After the dictionary,
    /// top-level string elements are ignored. Arg types follow the opcode
    /// (e.g. [x, y] lists, integer timeouts, color strings, text).
    /// </summary>
    public static class TutorialProgramParser
    {
        /// <summary>
        /// Upper bound on how many macro names may be active at once in the expansion stack.
        /// ExpandExemcrToJson refuses another call once 32 are active, so at most 32 macro levels
        /// can nest.
        /// </summary>
        private const int MaxMacroDepth = 32;

        /// <summary>
        /// Convenience overload that parses with no placeholder dictionary.
        /// </summary>
        public static TutorialProgram Parse(string json)
        {
            return Parse(json, null);
        }

        /// <summary>
        /// Validates that the decoded root is a JSON array, then walks it in three phases: leading
        /// bare strings, one optional macro object, then the command elements. Each command element
        /// takes one of three expansion paths, EXEMCR, FOREACH or a plain command, before being
        /// parsed and appended in source order. Any failure throws, so a partly built program is
        /// never returned.
        /// </summary>
        public static TutorialProgram Parse(string json, IReadOnlyDictionary<string, string> dictionary)
        {
            // Whitespace-only input is rejected here, before the decoder runs.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Tutorial JSON is empty.", nameof(json));
            }

            JObject root = JSONDecoder.Decode(json);
            // A JSON object or scalar at the root fails here; only the flat array form is
            // accepted.
            if (root == null || root.Kind != JObjectKind.Array)
            {
                throw new ArgumentException("Tutorial JSON must be a flat array of commands.");
            }

            TutorialProgram program = new TutorialProgram();
            // Stays null when no macro object follows the leading strings; any EXEMCR later then
            // fails with an unknown macro error.
            Dictionary<string, List<JObject>> macros = null;
            // Shared cursor: the skip loop below leaves it on the first non-string element, which
            // is then tested as the macro object.
            int i = 0;

            // Skip leading string elements; the next element may be a macro dictionary object.
            for (; i < root.ArrayValue.Count; i++)
            {
                JObject element = root.ArrayValue[i];
                if (element != null && element.Kind == JObjectKind.String)
                {
                    continue;
                }
                break;
            }

            // Only the element directly after the leading strings can be the macro object. An
            // object anywhere later reaches the command loop and is rejected as not a command
            // array.
            if (i < root.ArrayValue.Count)
            {
                JObject element = root.ArrayValue[i];
                if (element != null && element.Kind == JObjectKind.Object)
                {
                    macros = ParseMacroTemplates(element);
                    i++;
                }
            }

            // The loop counter is the position in the root array, and it is passed to the
            // expansion and parse calls for their error messages. Every command expanded from one
            // EXEMCR or FOREACH therefore reports the same index.
            for (int commandIndex = i; commandIndex < root.ArrayValue.Count; commandIndex++)
            {
                JObject node = root.ArrayValue[commandIndex];
                if (node == null)
                {
                    throw new ArgumentException("Program element at index " + commandIndex + " is null.");
                }
                // Strings between commands are skipped in the same way as the leading strings.
                if (node.Kind == JObjectKind.String)
                {
                    continue;
                }
                if (node.Kind == JObjectKind.Array)
                {
                    // A command whose first element is itself an array signals the nested chapter
                    // layout. For example, [["WRITXT","a"]] as a program element is refused here
                    // rather than failing later with a less specific message.
                    if (node.ArrayValue.Count > 0
                        && node.ArrayValue[0] != null
                        && node.ArrayValue[0].Kind == JObjectKind.Array)
                    {
                        throw new ArgumentException(
                            "Program element at index " + commandIndex + " looks like a nested chapter; use a flat command list with BLKSEP.");
                    }

                    // A fresh expansion stack per top-level element means each top-level macro
                    // call starts with zero active names.
                    if (IsExemcr(node))
                    {
                        program.Commands.AddRange(ExpandExemcr(
                            node,
                            macros,
                            dictionary,
                            commandIndex,
                            new HashSet<string>(StringComparer.Ordinal)));
                    }
                    else if (IsForeach(node))
                    {
                        // Top-level FOREACH has no enclosing macro, so null is passed as the macro
                        // arguments. A {{N}} or {{N...}} collection placeholder here therefore
                        // fails or resolves to nothing in ResolveForeachCollection.
                        List<JObject> expanded = ExpandForeachToJson(
                            node,
                            null,
                            macros,
                            dictionary,
                            new HashSet<string>(StringComparer.Ordinal));
                        // The dictionary is applied once more to each expanded command before it
                        // is parsed.
                        for (int k = 0; k < expanded.Count; k++)
                        {
                            JObject substituted = TutorialPlaceholderSubst.ApplyDictionary(expanded[k], dictionary);
                            program.Commands.Add(ParseCommand(substituted, commandIndex));
                        }
                    }
                    else
                    {
                        // For a plain command the dictionary is applied first; then any EXEMCR or
                        // FOREACH inside its nested command lists is expanded in place on the
                        // substituted node before parsing.
                        JObject substituted = TutorialPlaceholderSubst.ApplyDictionary(node, dictionary);
                        ExpandNestedExemcrInCommandNode(
                            substituted,
                            null,
                            macros,
                            dictionary,
                            new HashSet<string>(StringComparer.Ordinal));
                        program.Commands.Add(ParseCommand(substituted, commandIndex));
                    }
                }
                else
                {
                    // Numbers, booleans, objects and nulls in the command region end up here or in
                    // the null check above.
                    throw new ArgumentException("Program element at index " + commandIndex + " must be a command array.");
                }
            }

            return program;
        }

        /// <summary>
        /// Convenience overload that parses with no placeholder dictionary.
        /// </summary>
        public static bool TryParse(string json, out TutorialProgram program, out string error)
        {
            return TryParse(json, null, out program, out error);
        }

        /// <summary>
        /// Non-throwing wrapper around Parse. On success, error is null; on failure, program is
        /// null, error holds a message, and the message is also logged through Debug.LogError.
        /// </summary>
        public static bool TryParse(
            string json,
            IReadOnlyDictionary<string, string> dictionary,
            out TutorialProgram program,
            out string error)
        {
            try
            {
                program = Parse(json, dictionary);
                error = null;
                return true;
            }
            catch (ParseError pe)
            {
                program = null;
                error = FormatParseError(json, pe);
                Debug.LogError("TutorialProgramParser: " + error);
                return false;
            }
            catch (Exception ex)
            {
                program = null;
                error = ex.Message;
                Debug.LogError("TutorialProgramParser: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a message from a ParseError's position, a snippet of the input around it and the
        /// character at that position. For p = 100 in a 500-character input, the snippet covers
        /// indexes 60 to 139.
        /// </summary>
        private static string FormatParseError(string json, ParseError pe)
        {
            int p = pe.Position;
            string frag = "";
            // A negative position or an empty input gets only the message and the index, without a
            // snippet.
            if (!string.IsNullOrEmpty(json) && p >= 0)
            {
                // The window begins up to 40 characters before the error and spans up to 80
                // characters. Near the start it is clamped: p = 10 gives start 0.
                int start = Math.Max(0, p - 40);
                int len = Math.Min(80, json.Length - start);
                if (len > 0)
                {
                    // Line breaks and tabs are escaped so the snippet stays on one log line.
                    frag = json.Substring(start, len).Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
                }
                // A position at or past the end has no character; '?' is shown, and cp = -1 prints
                // as FFFFFFFF with the X4 format.
                char ch = p < json.Length ? json[p] : '?';
                int cp = p < json.Length ? (int)json[p] : -1;
                return pe.Message + " at index " + p + " (char '" + ch + "' U+" + cp.ToString("X4")
                    + "). Near: …" + frag + "…";
            }
            return pe.Message + " at index " + p;
        }

        /// <summary>
        /// Matches an EXEMCR call by opcode. It requires at least the name slot, but not that the
        /// name is a string; ExpandExemcrToJson checks that.
        /// </summary>
        private static bool IsExemcr(JObject node)
        {
            return node != null && node.Kind == JObjectKind.Array
                && node.ArrayValue.Count >= 2
                && node.ArrayValue[0] != null
                && node.ArrayValue[0].Kind == JObjectKind.String
                && node.ArrayValue[0].StringValue == "EXEMCR";
        }

        /// <summary>
        /// Matches FOREACH by opcode alone; ExpandForeachToJson checks the argument count and
        /// types.
        /// </summary>
        private static bool IsForeach(JObject node)
        {
            return node != null && node.Kind == JObjectKind.Array
                && node.ArrayValue.Count >= 1
                && node.ArrayValue[0] != null
                && node.ArrayValue[0].Kind == JObjectKind.String
                && node.ArrayValue[0].StringValue == "FOREACH";
        }

        /// <summary>
        /// Builds the macro table from the macro object: each key is a macro name and each value is
        /// an array of command arrays. Names are compared ordinally, so lookups are case-sensitive.
        /// Bare strings inside a body are dropped; any other non-array entry throws.
        /// </summary>
        private static Dictionary<string, List<JObject>> ParseMacroTemplates(JObject objectNode)
        {
            Dictionary<string, List<JObject>> macros = new Dictionary<string, List<JObject>>(StringComparer.Ordinal);
            if (objectNode.ObjectValue == null)
            {
                return macros;
            }

            foreach (KeyValuePair<string, JObject> pair in objectNode.ObjectValue)
            {
                string name = pair.Key;
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Macro name must be a non-empty string.");
                }
                // Rejecting opcode names keeps a macro name from being confused with a real
                // command code.
                if (TutorialCommandCodes.IsKnown(name))
                {
                    throw new ArgumentException("Macro name '" + name + "' collides with a command opcode.");
                }

                JObject bodyNode = pair.Value;
                if (bodyNode == null || bodyNode.Kind != JObjectKind.Array)
                {
                    throw new ArgumentException("Macro '" + name + "' body must be an array of commands.");
                }

                List<JObject> template = new List<JObject>();
                for (int j = 0; j < bodyNode.ArrayValue.Count; j++)
                {
                    JObject cmdNode = bodyNode.ArrayValue[j];
                    if (cmdNode == null)
                    {
                        throw new ArgumentException("Macro '" + name + "' entry " + j + " is null.");
                    }
                    if (cmdNode.Kind == JObjectKind.String)
                    {
                        continue;
                    }
                    if (cmdNode.Kind != JObjectKind.Array)
                    {
                        throw new ArgumentException("Macro '" + name + "' entry " + j + " must be a command array.");
                    }
                    template.Add(cmdNode);
                }

                // Bodies are stored unexpanded. Parameters, dictionary values and nested calls are
                // resolved at each call site, so one template can expand differently per call.
                macros[name] = template;
            }

            return macros;
        }

        /// <summary>
        /// Top-level EXEMCR path: expands the call to plain command arrays, then parses each one.
        /// Every resulting command is labelled with the caller's top-level index.
        /// </summary>
        private static List<TutorialCommand> ExpandExemcr(
            JObject exemcrNode,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            int commandIndex,
            HashSet<string> expansionStack)
        {
            List<JObject> expanded = ExpandExemcrToJson(exemcrNode, macros, dictionary, commandIndex, expansionStack);
            List<TutorialCommand> commands = new List<TutorialCommand>();
            for (int k = 0; k < expanded.Count; k++)
            {
                commands.Add(ParseCommand(expanded[k], commandIndex));
            }

            return commands;
        }

        /// <summary>
        /// Expands a macro body with the call's arguments; it is simply ExpandExemcrInCommandList
        /// over the template.
        /// </summary>
        private static List<JObject> ExpandMacroTemplateToJson(
            List<JObject> template,
            IReadOnlyList<JObject> args,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            HashSet<string> expansionStack)
        {
            return ExpandExemcrInCommandList(template, args, macros, dictionary, expansionStack);
        }

        /// <summary>
        /// Resolves one EXEMCR call, for example ["EXEMCR","greet","Ann",3], to the JSON command
        /// arrays of its expanded body. Here the name is "greet" and the arguments are "Ann" and 3,
        /// which become {{1}} and {{2}} inside the body. The checks run in a fixed order: name
        /// present, macro known, not already active, depth below the limit.
        /// </summary>
        private static List<JObject> ExpandExemcrToJson(
            JObject exemcrNode,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            int commandIndex,
            HashSet<string> expansionStack)
        {
            if (exemcrNode.ArrayValue.Count < 2
                || exemcrNode.ArrayValue[1] == null
                || exemcrNode.ArrayValue[1].Kind != JObjectKind.String)
            {
                throw new ArgumentException("EXEMCR at index " + commandIndex + " requires a macro name string.");
            }

            string macroName = exemcrNode.ArrayValue[1].StringValue;
            if (macros == null || !macros.TryGetValue(macroName, out List<JObject> template))
            {
                throw new ArgumentException("Unknown tutorial macro '" + macroName + "'.");
            }
            // A name already in the stack means the macro is calling itself, directly or through
            // other macros. For example, A calling B calling A fails here instead of recursing
            // without end.
            if (expansionStack.Contains(macroName))
            {
                throw new ArgumentException(
                    "Macro expansion cycle detected: " + string.Join(" -> ", expansionStack) + " -> " + macroName + ".");
            }
            if (expansionStack.Count >= MaxMacroDepth)
            {
                throw new ArgumentException(
                    "Macro expansion exceeded max depth (" + MaxMacroDepth + ").");
            }

            // Arguments are every element after the name, kept as JSON nodes so numbers, strings
            // and arrays all pass through unchanged.
            List<JObject> args = new List<JObject>();
            for (int a = 2; a < exemcrNode.ArrayValue.Count; a++)
            {
                args.Add(exemcrNode.ArrayValue[a]);
            }

            // The name stays in the stack only while its body expands. The finally block removes
            // it even on failure, so sibling calls to the same macro later are not mistaken for
            // cycles.
            expansionStack.Add(macroName);
            try
            {
                return ExpandMacroTemplateToJson(template, args, macros, dictionary, expansionStack);
            }
            finally
            {
                expansionStack.Remove(macroName);
            }
        }

        /// <summary>
        /// Core expansion step shared by macro bodies, FOREACH bodies and nested command lists. It
        /// returns a flat list in which every EXEMCR and FOREACH has been replaced by its
        /// expansion. Bare strings are dropped and other non-array items throw. Error indexes refer
        /// to positions within this list, not to the top-level program.
        /// </summary>
        private static List<JObject> ExpandExemcrInCommandList(
            List<JObject> items,
            IReadOnlyList<JObject> args,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            HashSet<string> expansionStack)
        {
            List<JObject> output = new List<JObject>();
            if (items == null)
            {
                return output;
            }

            for (int i = 0; i < items.Count; i++)
            {
                JObject cmdNode = items[i];
                if (cmdNode == null)
                {
                    throw new ArgumentException("Macro command at index " + i + " is null.");
                }
                if (cmdNode.Kind == JObjectKind.String)
                {
                    continue;
                }
                if (cmdNode.Kind != JObjectKind.Array)
                {
                    throw new ArgumentException("Macro command at index " + i + " must be a command array.");
                }

                // FOREACH is tested before substitution so that a {{N}} or {{N...}} collection
                // placeholder is still raw text. ResolveForeachCollection can then bind it to
                // whole argument nodes.
                if (IsForeach(cmdNode))
                {
                    output.AddRange(ExpandForeachToJson(cmdNode, args, macros, dictionary, expansionStack));
                    continue;
                }

                // Macro parameters are applied before dictionary placeholders, so an argument
                // value can itself contain a dictionary placeholder that is resolved in the same
                // step.
                JObject substituted = TutorialPlaceholderSubst.ApplyDictionary(
                    TutorialPlaceholderSubst.ApplyMacroParams(cmdNode, args),
                    dictionary);

                // A second check after substitution lets a parameter produce an EXEMCR call or its
                // macro name. The expanded commands are spliced into the output in place of the
                // call.
                if (IsExemcr(substituted))
                {
                    output.AddRange(ExpandExemcrToJson(
                        substituted,
                        macros,
                        dictionary,
                        i,
                        expansionStack));
                    continue;
                }
                if (IsForeach(substituted))
                {
                    output.AddRange(ExpandForeachToJson(
                        substituted,
                        args,
                        macros,
                        dictionary,
                        expansionStack));
                    continue;
                }

                // A plain command may still hold nested command lists; these are expanded in place
                // before the command joins the output.
                ExpandNestedExemcrInCommandNode(substituted, args, macros, dictionary, expansionStack);
                output.Add(substituted);
            }

            return output;
        }

        /// <summary>
        /// Unrolls ["FOREACH", collection, binderName, [body...]] into one copy of the body per
        /// collection element. For example, a collection of [[1,2],[3,4]] with a one-command body
        /// yields two commands, the first bound to [1,2] and the second to [3,4]. Each copy then
        /// goes through ExpandExemcrInCommandList, so bodies may call macros or contain further
        /// FOREACH loops.
        /// </summary>
        private static List<JObject> ExpandForeachToJson(
            JObject foreachNode,
            IReadOnlyList<JObject> args,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            HashSet<string> expansionStack)
        {
            if (foreachNode == null || foreachNode.Kind != JObjectKind.Array || foreachNode.ArrayValue.Count < 4)
            {
                throw new ArgumentException("FOREACH requires [\"FOREACH\", collection, binderName, [body...]].");
            }

            JObject binderNode = foreachNode.ArrayValue[2];
            if (binderNode == null || binderNode.Kind != JObjectKind.String || string.IsNullOrEmpty(binderNode.StringValue))
            {
                throw new ArgumentException("FOREACH binder name must be a non-empty string.");
            }
            string binderName = binderNode.StringValue;
            // Names beginning with a digit would clash with the numbered macro parameters, so they
            // are refused.
            if (binderName.Length > 0 && char.IsDigit(binderName[0]))
            {
                throw new ArgumentException("FOREACH binder name must not start with a digit (reserved for {{N}}).");
            }

            JObject bodyNode = foreachNode.ArrayValue[3];
            if (bodyNode == null || bodyNode.Kind != JObjectKind.Array)
            {
                throw new ArgumentException("FOREACH body must be an array of commands.");
            }

            // The collection is resolved once, before any body copy is made.
            List<JObject> elements = ResolveForeachCollection(foreachNode.ArrayValue[1], args);
            List<JObject> bodyTemplate = new List<JObject>();
            for (int b = 0; b < bodyNode.ArrayValue.Count; b++)
            {
                bodyTemplate.Add(bodyNode.ArrayValue[b]);
            }

            List<JObject> output = new List<JObject>();
            for (int i = 0; i < elements.Count; i++)
            {
                JObject element = elements[i];
                List<JObject> instanceBody = new List<JObject>();
                for (int j = 0; j < bodyTemplate.Count; j++)
                {
                    // Each element gets a fresh clone of the body template, so binding one element
                    // never changes the template used for the next.
                    JObject cmdTemplate = TutorialPlaceholderSubst.Clone(bodyTemplate[j]);
                    if (cmdTemplate != null && cmdTemplate.Kind == JObjectKind.String)
                    {
                        continue;
                    }
                    // Macro parameters are replaced before the binder, so an argument can supply
                    // text that the binder substitution then acts on.
                    JObject afterMacro = TutorialPlaceholderSubst.ApplyMacroParams(cmdTemplate, args);
                    JObject afterBinder = TutorialPlaceholderSubst.ApplyNamedBinder(afterMacro, binderName, element);
                    instanceBody.Add(afterBinder);
                }

                output.AddRange(ExpandExemcrInCommandList(instanceBody, args, macros, dictionary, expansionStack));
            }

            return output;
        }

        /// <summary>
        /// Turns the FOREACH collection slot into its element list. A JSON array supplies its items
        /// after macro parameter substitution. "{{N}}" yields exactly one element, a clone of
        /// argument N, counted from 1. "{{N...}}" yields clones of arguments N onward. An empty
        /// array or an empty tail gives zero iterations.
        /// </summary>
        private static List<JObject> ResolveForeachCollection(
            JObject collectionNode,
            IReadOnlyList<JObject> args)
        {
            if (collectionNode == null)
            {
                throw new ArgumentException("FOREACH collection is null.");
            }
            if (collectionNode.Kind == JObjectKind.String)
            {
                string raw = collectionNode.StringValue ?? string.Empty;
                // The full-string regex checks the form; then the first digit run is taken as N.
                // For example, "{{3...}}" with five arguments gives arguments 3, 4 and 5.
                if (Regex.IsMatch(raw, @"^\{\{(\d+)\.\.\.\}\}$"))
                {
                    int n = int.Parse(Regex.Match(raw, @"\d+").Value, CultureInfo.InvariantCulture);
                    List<JObject> tail = new List<JObject>();
                    if (args != null)
                    {
                        // The start index is N - 1. For "{{0...}}" it is -1; the i >= 0 guard
                        // skips that slot, so every argument is included. Missing arguments (null
                        // args) give an empty tail rather than an error.
                        for (int i = n - 1; i < args.Count; i++)
                        {
                            if (i >= 0)
                            {
                                tail.Add(TutorialPlaceholderSubst.Clone(args[i]));
                            }
                        }
                    }
                    return tail;
                }
                if (Regex.IsMatch(raw, @"^\{\{(\d+)\}\}$"))
                {
                    int n = int.Parse(Regex.Match(raw, @"\d+").Value, CultureInfo.InvariantCulture);
                    // Unlike the tail form, a single parameter must exist. "{{0}}", or "{{4}}"
                    // with three arguments, throws here.
                    if (args == null || n < 1 || n > args.Count)
                    {
                        throw new ArgumentException("FOREACH collection macro parameter {{" + n + "}} is out of range.");
                    }
                    return new List<JObject> { TutorialPlaceholderSubst.Clone(args[n - 1]) };
                }
                throw new ArgumentException("FOREACH collection string must be {{N}}, {{N...}}, or use a JSON array.");
            }
            if (collectionNode.Kind == JObjectKind.Array)
            {
                JObject substituted = TutorialPlaceholderSubst.ApplyMacroParams(collectionNode, args);
                List<JObject> result = new List<JObject>();
                // If substitution does not leave an array, the result is empty and the loop runs
                // zero times.
                if (substituted != null && substituted.Kind == JObjectKind.Array)
                {
                    for (int i = 0; i < substituted.ArrayValue.Count; i++)
                    {
                        result.Add(substituted.ArrayValue[i]);
                    }
                }
                return result;
            }

            throw new ArgumentException("FOREACH collection must be a JSON array or a macro placeholder {{N}} / {{N...}}.");
        }

        /// <summary>
        /// Finds the nested command lists of a command by opcode and expands them in place:
        /// STRLOO's body at slot 1, IFELSE's branches at slots 1 and 2, CHKVAR's branches at slots
        /// 4 and 5. Other opcodes, and commands too short to hold those slots, are left untouched.
        /// ParseCommand later reports missing slots.
        /// </summary>
        private static void ExpandNestedExemcrInCommandNode(
            JObject commandNode,
            IReadOnlyList<JObject> args,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            HashSet<string> expansionStack)
        {
            if (commandNode == null || commandNode.Kind != JObjectKind.Array || commandNode.ArrayValue.Count == 0)
            {
                return;
            }
            JObject opcodeNode = commandNode.ArrayValue[0];
            if (opcodeNode == null || opcodeNode.Kind != JObjectKind.String)
            {
                return;
            }

            string code = opcodeNode.StringValue;
            if (code == "STRLOO" && commandNode.ArrayValue.Count >= 2)
            {
                ReplaceNestedCommandList(commandNode.ArrayValue[1], args, macros, dictionary, expansionStack);
                return;
            }
            if (code == "IFELSE" && commandNode.ArrayValue.Count >= 3)
            {
                ReplaceNestedCommandList(commandNode.ArrayValue[1], args, macros, dictionary, expansionStack);
                ReplaceNestedCommandList(commandNode.ArrayValue[2], args, macros, dictionary, expansionStack);
                return;
            }
            if (code == "CHKVAR" && commandNode.ArrayValue.Count >= 6)
            {
                ReplaceNestedCommandList(commandNode.ArrayValue[4], args, macros, dictionary, expansionStack);
                ReplaceNestedCommandList(commandNode.ArrayValue[5], args, macros, dictionary, expansionStack);
            }
        }

        /// <summary>
        /// Replaces the contents of a nested array node with its expanded form. The node object
        /// stays the same, so the parent command sees the new list without being rebuilt. A slot
        /// that is not an array is skipped here and rejected later by ParseCommandList.
        /// </summary>
        private static void ReplaceNestedCommandList(
            JObject listNode,
            IReadOnlyList<JObject> args,
            Dictionary<string, List<JObject>> macros,
            IReadOnlyDictionary<string, string> dictionary,
            HashSet<string> expansionStack)
        {
            if (listNode == null || listNode.Kind != JObjectKind.Array)
            {
                return;
            }

            // The items are copied out before the node is cleared, because expansion reads them
            // while the node is then refilled.
            List<JObject> list = new List<JObject>();
            for (int k = 0; k < listNode.ArrayValue.Count; k++)
            {
                list.Add(listNode.ArrayValue[k]);
            }

            List<JObject> expanded = ExpandExemcrInCommandList(list, args, macros, dictionary, expansionStack);
            listNode.ArrayValue.Clear();
            for (int k = 0; k < expanded.Count; k++)
            {
                listNode.ArrayValue.Add(expanded[k]);
            }
        }

        /// <summary>
        /// Parses a nested command list such as an IFELSE branch. Each item's index within the list
        /// is used in errors. Strings are not skipped here, but ExpandExemcrInCommandList has
        /// already dropped them from lists it expanded.
        /// </summary>
        private static List<TutorialCommand> ParseCommandList(JObject arrayNode, string context)
        {
            List<TutorialCommand> list = new List<TutorialCommand>();
            if (arrayNode == null || arrayNode.Kind != JObjectKind.Array)
            {
                throw new ArgumentException(context + " must be an array of commands.");
            }

            for (int i = 0; i < arrayNode.ArrayValue.Count; i++)
            {
                list.Add(ParseCommand(arrayNode.ArrayValue[i], i));
            }

            return list;
        }

        /// <summary>
        /// Validates one fully expanded command array and maps its arguments onto a TutorialCommand
        /// by opcode. The opcode is checked against TutorialCommandCodes; a code that is known
        /// there but has no case below still throws in the default branch.
        /// </summary>
        private static TutorialCommand ParseCommand(JObject node, int commandIndex)
        {
            if (node == null || node.Kind != JObjectKind.Array || node.ArrayValue.Count < 1)
            {
                throw new ArgumentException("Command at index " + commandIndex + " must be a non-empty array.");
            }

            JObject codeNode = node.ArrayValue[0];
            if (codeNode == null || codeNode.Kind != JObjectKind.String)
            {
                throw new ArgumentException("Command code at index " + commandIndex + " must be a string.");
            }

            string code = codeNode.StringValue;
            // Reaching here with EXEMCR or FOREACH means expansion was skipped, and the command
            // has no runtime form.
            if (code == "EXEMCR")
            {
                throw new ArgumentException("EXEMCR must be expanded before ParseCommand.");
            }
            if (code == "FOREACH")
            {
                throw new ArgumentException("FOREACH must be expanded before ParseCommand.");
            }
            if (!TutorialCommandCodes.IsKnown(code))
            {
                throw new ArgumentException("Unknown tutorial command code '" + code + "'.");
            }

            TutorialCommand cmd = new TutorialCommand { Code = code };

            switch (code)
            {
                case "DISLST":
                case "ENALST":
                case "VISLST":
                case "INVLST":
                case "CLRLST":
                case "SETSRC":
                case "SETTRG":
                case "RSTATT":
                case "USETAT":
                case "RSTCOL":
                    // Every element after the opcode must be an [x, y] pair, for example
                    // ["SETSRC",[0,1],[2,3]]. An opcode with no pairs gives an empty list.
                    cmd.Addresses = ParseAddressList(node, 1, code);
                    break;
                case "SETCOL":
                    ParseSetCol(cmd, node);
                    break;
                case "WRITXT":
                case "WRITXB":
                    ParseWritxt(cmd, node);
                    break;
                case "PUTLST":
                    cmd.CellValues = ParseCellValueList(node, 1);
                    break;
                case "WAIMSE":
                    if (node.ArrayValue.Count < 2)
                    {
                        throw new ArgumentException("WAIMSE requires a milliseconds argument.");
                    }
                    // Accepts a JSON number or an integer string, for example 500 or "500".
                    cmd.IntArg = ReadInt(node.ArrayValue[1], "WAIMSE timeout");
                    cmd.HasIntArg = true;
                    break;
                case "RECVAL":
                    ParseRecval(cmd, node);
                    break;
                case "SWCFLD":
                    // Both string opcodes store their argument as given. The SWMODE message names
                    // 'play' and 'edit', but the value itself is not checked here.
                    if (node.ArrayValue.Count < 2 || node.ArrayValue[1].Kind != JObjectKind.String)
                    {
                        throw new ArgumentException("SWCFLD requires a representation code string.");
                    }
                    cmd.StringArg = node.ArrayValue[1].StringValue;
                    break;
                case "SWMODE":
                    if (node.ArrayValue.Count < 2 || node.ArrayValue[1].Kind != JObjectKind.String)
                    {
                        throw new ArgumentException("SWMODE requires 'play' or 'edit'.");
                    }
                    cmd.StringArg = node.ArrayValue[1].StringValue;
                    break;
                case "BEGMUS":
                    ParseBegmus(cmd, node);
                    break;
                case "ENDMUS":
                    ParseEndmus(cmd, node);
                    break;
                case "IFELSE":
                    ParseIfElse(cmd, node);
                    break;
                case "SETVAR":
                case "ADDVAR":
                    ParseSetOrAddVar(cmd, node, code);
                    break;
                case "CHKVAR":
                    ParseChkVar(cmd, node);
                    break;
                case "STRLOO":
                    ParseStrLoo(cmd, node);
                    break;
                // These opcodes take no arguments; any extra elements are ignored.
                case "DISALL":
                case "ENAALL":
                case "VISALL":
                case "INVALL":
                case "CLRALL":
                case "RSTALA":
                case "RSTALC":
                case "BLKSEP":
                case "SHOTXT":
                case "HIDTXT":
                case "SHOTXB":
                case "HIDTXB":
                case "EXILOO":
                    break;
                default:
                    throw new ArgumentException("Unhandled tutorial command '" + code + "'.");
            }

            return cmd;
        }

        /// <summary>
        /// ["SETVAR","score",10] or ["ADDVAR","score","-2"]; the value may be a number or an
        /// integer string.
        /// </summary>
        private static void ParseSetOrAddVar(TutorialCommand cmd, JObject node, string code)
        {
            if (node.ArrayValue.Count < 3)
            {
                throw new ArgumentException(code + " requires a variable name and a numeric value.");
            }
            if (node.ArrayValue[1] == null
                || node.ArrayValue[1].Kind != JObjectKind.String
                || string.IsNullOrEmpty(node.ArrayValue[1].StringValue))
            {
                throw new ArgumentException(code + " variable name must be a non-empty string.");
            }
            cmd.VarName = node.ArrayValue[1].StringValue;
            cmd.VarValue = ReadLongFlexible(node.ArrayValue[2], code + " value");
            cmd.HasVarValue = true;
        }

        /// <summary>
        /// Expects ["CHKVAR", name, op, value, [then...], [else...]]. The operator must match one
        /// of the five spellings exactly; for example, "==" is refused. Both branches are parsed
        /// eagerly, so an error in either branch fails the whole program.
        /// </summary>
        private static void ParseChkVar(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 6)
            {
                throw new ArgumentException("CHKVAR requires name, operator, value, then[], else[].");
            }
            if (node.ArrayValue[1] == null
                || node.ArrayValue[1].Kind != JObjectKind.String
                || string.IsNullOrEmpty(node.ArrayValue[1].StringValue))
            {
                throw new ArgumentException("CHKVAR variable name must be a non-empty string.");
            }
            if (node.ArrayValue[2] == null || node.ArrayValue[2].Kind != JObjectKind.String)
            {
                throw new ArgumentException("CHKVAR operator must be a string.");
            }
            string op = node.ArrayValue[2].StringValue;
            if (op != "<" && op != "<=" && op != "=" && op != ">=" && op != ">")
            {
                throw new ArgumentException("CHKVAR operator must be one of < <= = >= >.");
            }

            cmd.VarName = node.ArrayValue[1].StringValue;
            cmd.CompareOp = op;
            cmd.VarValue = ReadLongFlexible(node.ArrayValue[3], "CHKVAR value");
            cmd.HasVarValue = true;
            cmd.ThenCommands = ParseCommandList(node.ArrayValue[4], "CHKVAR then");
            cmd.ElseCommands = ParseCommandList(node.ArrayValue[5], "CHKVAR else");
        }

        /// <summary>
        /// The loop body must be a command array; ParseCommandList throws otherwise.
        /// </summary>
        private static void ParseStrLoo(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 2)
            {
                throw new ArgumentException("STRLOO requires a command-array body.");
            }
            cmd.LoopCommands = ParseCommandList(node.ArrayValue[1], "STRLOO body");
        }

        /// <summary>
        /// Requires ["BEGMUS", kind, cyclic]. The kind is compared without regard to case but
        /// stored as written, so "fanfare" is kept in lower case. The cyclic flag must be a JSON
        /// boolean; 1 or "true" are refused.
        /// </summary>
        private static void ParseBegmus(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 3)
            {
                throw new ArgumentException("BEGMUS requires kind string and cyclic boolean.");
            }
            if (node.ArrayValue[1].Kind != JObjectKind.String)
            {
                throw new ArgumentException("BEGMUS kind must be a string.");
            }
            cmd.StringArg = node.ArrayValue[1].StringValue;
            if (!string.Equals(cmd.StringArg, "FANFARE", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(cmd.StringArg, "BACKGROUND", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("BEGMUS kind must be FANFARE or BACKGROUND.");
            }
            if (node.ArrayValue[2].Kind != JObjectKind.Boolean)
            {
                throw new ArgumentException("BEGMUS cyclic flag must be a boolean.");
            }
            cmd.BoolArg = node.ArrayValue[2].BooleanValue;
            cmd.HasBoolArg = true;
        }

        /// <summary>
        /// The kind is optional. A missing slot or a null leaves StringArg null; an empty string is
        /// stored as empty and skips the FANFARE/BACKGROUND check. Only a non-empty kind is
        /// validated.
        /// </summary>
        private static void ParseEndmus(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 2)
            {
                return;
            }
            JObject kindNode = node.ArrayValue[1];
            if (kindNode == null || kindNode.Kind == JObjectKind.Null)
            {
                return;
            }
            if (kindNode.Kind != JObjectKind.String)
            {
                throw new ArgumentException("ENDMUS kind must be a string.");
            }
            cmd.StringArg = kindNode.StringValue;
            if (string.IsNullOrEmpty(cmd.StringArg))
            {
                return;
            }
            if (!string.Equals(cmd.StringArg, "FANFARE", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(cmd.StringArg, "BACKGROUND", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("ENDMUS kind must be FANFARE or BACKGROUND.");
            }
        }

        /// <summary>
        /// Both branches must be present as arrays, even when one of them is empty.
        /// </summary>
        private static void ParseIfElse(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 3)
            {
                throw new ArgumentException("IFELSE requires then and else command arrays.");
            }
            cmd.ThenCommands = ParseCommandList(node.ArrayValue[1], "IFELSE then");
            cmd.ElseCommands = ParseCommandList(node.ArrayValue[2], "IFELSE else");
        }

        /// <summary>
        /// Expects ["SETCOL", color, [x, y]...]. Addresses start at slot 2 because slot 1 holds the
        /// color.
        /// </summary>
        private static void ParseSetCol(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 2)
            {
                throw new ArgumentException("SETCOL requires a color string.");
            }
            JObject colorNode = node.ArrayValue[1];
            if (colorNode == null || colorNode.Kind != JObjectKind.String || string.IsNullOrWhiteSpace(colorNode.StringValue))
            {
                throw new ArgumentException("SETCOL color must be a non-empty string such as '#ff0000'.");
            }
            cmd.ColorArg = ParseHtmlColor(colorNode.StringValue);
            cmd.HasColorArg = true;
            cmd.Addresses = ParseAddressList(node, 2, "SETCOL");
        }

        /// <summary>
        /// Tries Unity's HTML color parser on the trimmed text. If that fails and there is no
        /// leading "#", it retries with one added, so "ff0000" is read as "#ff0000".
        /// </summary>
        private static Color ParseHtmlColor(string raw)
        {
            string trimmed = raw.Trim();
            if (ColorUtility.TryParseHtmlString(trimmed, out Color color))
            {
                return color;
            }
            if (!trimmed.StartsWith("#", StringComparison.Ordinal) && ColorUtility.TryParseHtmlString("#" + trimmed, out color))
            {
                return color;
            }
            throw new ArgumentException("SETCOL color '" + raw + "' is not a valid HTML color.");
        }

        /// <summary>
        /// WRITXT and WRITXB share this parser. A missing argument gives empty text, while an
        /// explicit null gives null text; HasTextArg is true in both cases. Numbers and booleans
        /// are turned into text: 3 becomes "3", 2.5 becomes "2.5" and true becomes "true".
        /// </summary>
        private static void ParseWritxt(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 2)
            {
                cmd.HasTextArg = true;
                cmd.TextArg = string.Empty;
                return;
            }

            JObject textNode = node.ArrayValue[1];
            cmd.HasTextArg = true;
            if (textNode == null || textNode.Kind == JObjectKind.Null)
            {
                cmd.TextArg = null;
                return;
            }
            if (textNode.Kind == JObjectKind.String)
            {
                cmd.TextArg = textNode.StringValue;
                return;
            }
            if (textNode.Kind == JObjectKind.Number)
            {
                // The invariant culture keeps the decimal point as "." regardless of the device
                // locale.
                cmd.TextArg = textNode.IsFractional
                    ? textNode.DoubleValue.ToString(CultureInfo.InvariantCulture)
                    : textNode.LongValue.ToString(CultureInfo.InvariantCulture);
                return;
            }
            if (textNode.Kind == JObjectKind.Boolean)
            {
                cmd.TextArg = textNode.BooleanValue ? "true" : "false";
                return;
            }
            throw new ArgumentException("WRITXT argument must be a string, number, boolean, or null.");
        }

        /// <summary>
        /// Expects ["RECVAL", [x, y, value], timeout]. The coordinates and timeout go through
        /// ReadInt, so integer strings are also accepted. The value becomes text, as in PUTLST.
        /// </summary>
        private static void ParseRecval(TutorialCommand cmd, JObject node)
        {
            if (node.ArrayValue.Count < 3)
            {
                throw new ArgumentException("RECVAL requires [x,y,value] and timeoutMs.");
            }
            JObject cellNode = node.ArrayValue[1];
            if (cellNode == null || cellNode.Kind != JObjectKind.Array || cellNode.ArrayValue.Count < 3)
            {
                throw new ArgumentException("RECVAL cell must be [x, y, value].");
            }
            int x = ReadInt(cellNode.ArrayValue[0], "RECVAL x");
            int y = ReadInt(cellNode.ArrayValue[1], "RECVAL y");
            string value = ReadValueAsString(cellNode.ArrayValue[2]);
            cmd.RecCell = new TutorialCellValue(x, y, value);
            cmd.IntArg = ReadInt(node.ArrayValue[2], "RECVAL timeout");
            cmd.HasIntArg = true;
        }

        /// <summary>
        /// Reads [x, y] pairs from startIndex to the end of the command. Elements after the second
        /// in a pair are ignored, and a shorter pair or a non-array throws with the opcode in the
        /// message.
        /// </summary>
        private static List<TutorialCellAddress> ParseAddressList(JObject node, int startIndex, string code)
        {
            List<TutorialCellAddress> list = new List<TutorialCellAddress>();
            for (int i = startIndex; i < node.ArrayValue.Count; i++)
            {
                JObject addrNode = node.ArrayValue[i];
                if (addrNode == null || addrNode.Kind != JObjectKind.Array || addrNode.ArrayValue.Count < 2)
                {
                    throw new ArgumentException(code + " entries must be [x, y].");
                }
                list.Add(new TutorialCellAddress(
                    ReadInt(addrNode.ArrayValue[0], code + " x"),
                    ReadInt(addrNode.ArrayValue[1], code + " y")));
            }
            return list;
        }

        /// <summary>
        /// Reads [x, y, value] triples from startIndex onward. Value text comes from
        /// ReadValueAsString, so null becomes "" and 7 becomes "7".
        /// </summary>
        private static List<TutorialCellValue> ParseCellValueList(JObject node, int startIndex)
        {
            List<TutorialCellValue> list = new List<TutorialCellValue>();
            for (int i = startIndex; i < node.ArrayValue.Count; i++)
            {
                JObject cellNode = node.ArrayValue[i];
                if (cellNode == null || cellNode.Kind != JObjectKind.Array || cellNode.ArrayValue.Count < 3)
                {
                    throw new ArgumentException("PUTLST entries must be [x, y, value].");
                }
                list.Add(new TutorialCellValue(
                    ReadInt(cellNode.ArrayValue[0], "PUTLST x"),
                    ReadInt(cellNode.ArrayValue[1], "PUTLST y"),
                    ReadValueAsString(cellNode.ArrayValue[2])));
            }
            return list;
        }

        /// <summary>
        /// Reads an integer through ReadLongFlexible and narrows it to int.
        /// </summary>
        private static int ReadInt(JObject node, string label)
        {
            return (int)ReadLongFlexible(node, label);
        }

        /// <summary>
        /// Accepts a JSON number, read through LongValue, or a string that parses as a whole number
        /// in the invariant culture. Surrounding whitespace and a leading sign are allowed, so "
        /// -12 " gives -12. "1.5", "" and booleans throw with the given label.
        /// </summary>
        private static long ReadLongFlexible(JObject node, string label)
        {
            if (node == null || node.Kind == JObjectKind.Null)
            {
                throw new ArgumentException(label + " must be a number.");
            }
            if (node.Kind == JObjectKind.Number)
            {
                return node.LongValue;
            }
            if (node.Kind == JObjectKind.String)
            {
                long parsed;
                string raw = node.StringValue ?? string.Empty;
                if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                {
                    return parsed;
                }
            }
            throw new ArgumentException(label + " must be a number.");
        }

        /// <summary>
        /// Cell values accept null, which becomes "", strings and numbers. Unlike WRITXT text,
        /// booleans are rejected here.
        /// </summary>
        private static string ReadValueAsString(JObject node)
        {
            if (node == null || node.Kind == JObjectKind.Null)
            {
                return string.Empty;
            }
            if (node.Kind == JObjectKind.String)
            {
                return node.StringValue ?? string.Empty;
            }
            if (node.Kind == JObjectKind.Number)
            {
                return node.IsFractional
                    ? node.DoubleValue.ToString(CultureInfo.InvariantCulture)
                    : node.LongValue.ToString(CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Cell value must be a string, number, or empty.");
        }
    }
}
