/*
 * Helpers for the creator overlay's targeting mode. They map each mode to a localized label and a
 * dropdown index, and work out a game's mode either from its explicit value or from the shape of
 * its target rows. They also convert between comma-separated text and value-only target rows. The
 * dropdown mapping is 0 ValueAndPosition, 1 PositionOnly and 2 ValueOnly, and any unmatched input
 * falls back to ValueAndPosition or index 0. Parsing uses a NumberRepresentation spec to decide
 * which characters count as digits.
 */
using System.Text;
using Assets.Scripts.Conf;
using UnityEngine;
namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Creator overlay helpers for validation target modes.
    /// </summary>
    public static class CreatorTargeting
    {
        public const string LabelKeyValueOnly = "creator.targeting_mode.value_only";
        public const string LabelKeyValueAndPosition = "creator.targeting_mode.value_and_position";
        public const string LabelKeyPositionOnly = "creator.targeting_mode.position_only";

        public static string LabelOf(TargetingMode mode)
        {
            // Any mode other than PositionOnly and ValueOnly, UNKNOWN included, gets the
            // value-and-position label.
            return mode switch
            {
                TargetingMode.PositionOnly => HexLocalization.Get(LabelKeyPositionOnly),
                TargetingMode.ValueOnly => HexLocalization.Get(LabelKeyValueOnly),
                _ => HexLocalization.Get(LabelKeyValueAndPosition)
            };
        }

        public static TargetingMode ModeFromDropdownIndex(int index)
        {
            // This must stay the inverse of DropdownIndexOf; out-of-range indices such as -1 or 3
            // map to ValueAndPosition.
            return index switch
            {
                1 => TargetingMode.PositionOnly,
                2 => TargetingMode.ValueOnly,
                _ => TargetingMode.ValueAndPosition
            };
        }

        public static int DropdownIndexOf(TargetingMode mode)
        {
            return mode switch
            {
                TargetingMode.PositionOnly => 1,
                TargetingMode.ValueOnly => 2,
                _ => 0
            };
        }

        public static TargetingMode InferFromGame(Game game)
        {
            return Resolve(game);
        }

        /// <summary>Resolve explicit mode, or infer from legacy target row arity.</summary>
        public static TargetingMode Resolve(Game game)
        {
            // An explicit mode wins unless it is UNKNOWN; a null game falls through with null
            // targets and gets the default.
            if (game != null && game.tm != TargetingMode.UNKNOWN)
            {
                return game.tm;
            }

            return InferFromTargets(game != null ? game.t : null);
        }

        public static TargetingMode InferFromTargets(int[][] t)
        {
            if (t == null || t.Length == 0)
            {
                // With no rows there is nothing to infer from, so the most general mode is used.
                return TargetingMode.ValueAndPosition;
            }

            // Both flags start true and each row clears the flag its length does not match. For
            // example, [[5],[7]] gives ValueOnly, [[1,2],[3,4]] gives PositionOnly, and
            // [[5],[1,2]] clears both and gives ValueAndPosition.
            bool allLen1 = true;
            bool allLen2 = true;
            for (int i = 0; i < t.Length; i++)
            {
                int[] row = t[i];
                if (row == null)
                {
                    // A single null row makes the shape undecidable, so the default is returned at
                    // once.
                    return TargetingMode.ValueAndPosition;
                }

                if (row.Length != 1) allLen1 = false;
                if (row.Length != 2) allLen2 = false;
            }

            if (allLen1) return TargetingMode.ValueOnly;
            if (allLen2) return TargetingMode.PositionOnly;
            return TargetingMode.ValueAndPosition;
        }

        public static bool ShouldShowValueInput(TargetingMode mode)
        {
            return mode == TargetingMode.ValueOnly;
        }

        public static bool ShouldDisableTargetButton(TargetingMode mode)
        {
            return mode == TargetingMode.ValueOnly;
        }

        /// <summary>Parse comma-separated values; ignores whitespace, commas, and other characters (e.g. "123,  fquk, 99 " → [123, 99]).</summary>
        public static int[] ParseCommaSeparatedValues(string text)
        {
            return ParseCommaSeparatedValues(text, null);
        }

        public static int[] ParseCommaSeparatedValues(string text, NumberRepresentation.Spec spec)
        {
            // Falls back from the given spec to the active one, then to decimal.
            spec = spec ?? NumberRepresentation.Active ?? NumberRepresentation.Decimal;
            if (string.IsNullOrWhiteSpace(text))
            {
                return System.Array.Empty<int>();
            }

            var list = new System.Collections.Generic.List<int>();
            int i = 0;
            int n = text.Length;

            while (i < n)
            {
                char c = text[i];
                // Any character that is neither an allowed digit nor '-' is skipped, which is how
                // commas and stray letters act as separators.
                if (!spec.IsDigitAllowed(c) && c != '-')
                {
                    i++;
                    continue;
                }

                int start = i;
                if (c == '-')
                {
                    i++;
                    // A '-' with no digit after it is dropped; i has already moved past it, so the
                    // loop goes on from the next character.
                    if (i >= n || !spec.IsDigitAllowed(text[i]))
                    {
                        continue;
                    }
                }

                while (i < n && spec.IsDigitAllowed(text[i]))
                {
                    i++;
                }

                // The run keeps its leading '-'. With a decimal spec, "4-5, x" splits into "4" and
                // "-5" and gives [4, -5]. Runs that spec.TryParse rejects are dropped without
                // error.
                string digitRun = text.Substring(start, i - start);
                if (spec.TryParse(digitRun, out int parsed))
                {
                    list.Add(parsed);
                }
            }

            return list.ToArray();
        }

        public static int[][] ToValueOnlyTargets(int[] values)
        {
            if (values == null || values.Length == 0)
            {
                return System.Array.Empty<int[]>();
            }

            // Each value becomes a one-element row, which is the shape InferFromTargets reads as
            // ValueOnly.
            var rows = new int[values.Length][];
            for (int i = 0; i < values.Length; i++)
            {
                rows[i] = new[] { values[i] };
            }

            return rows;
        }

        public static string FormatCommaSeparatedValues(Game game)
        {
            if (game?.t == null || game.t.Length == 0)
            {
                return "";
            }

            var sb = new StringBuilder();
            bool first = true;
            for (int i = 0; i < game.t.Length; i++)
            {
                int[] target = game.t[i];
                // Only one-element rows are written, so position rows in a mixed game are skipped.
                // The first flag keeps a comma from appearing before the first value.
                if (target == null || target.Length != 1)
                {
                    continue;
                }

                if (!first)
                {
                    sb.Append(',');
                }

                first = false;
                sb.Append(game.FormatValue(target[0]));
            }

            return sb.ToString();
        }
    }
}
