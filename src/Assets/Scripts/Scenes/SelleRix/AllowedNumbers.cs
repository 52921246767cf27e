/*
 * Holds the number-set code active for the current session and maps codes to display names,
 * localization keys and NumberSignMode. SetActive sanitizes and parses a code through NumberSet,
 * falls back to all integers and marks a session; ClearSession restores all integers and ends the
 * session. Most methods parse with NumberSet.TryParse and use NumberSetSpec.Code as the canonical
 * form. GetCodesCompatibleWith filters the three built-in integer codes against given values and
 * inserts an extra code the player already chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Активное множество чисел для текущей партии. Без активного множества API
    /// трактует код как «все целые» — как при первом запуске до выбора в настройках.
    /// </summary>
    public static class AllowedNumbers
    {
        /// <summary>
        /// The three built-in integer domains; AllCodes keeps them in display order.
        /// </summary>
        public const string CodeAllIntegers = "Z";
        public const string CodePositive = "N";
        public const string CodeNonNegative = "N+0";

        /// <summary>Все значимые коды в порядке отображения в настройках.</summary>
        public static readonly string[] AllCodes =
            { CodeAllIntegers, CodePositive, CodeNonNegative };

        /// <summary>Код активного множества; значение без сессии — «все целые».</summary>
        public static string ActiveCode { get; private set; } = CodeAllIntegers;

        public static bool HasSession { get; private set; }

        public static void SetActive(string code)
        {
            // An unparseable code falls back to all integers, but the session flag is set either
            // way.
            ActiveCode = TryGet(NumberSet.SanitizeCodeForApp(code), out var canonical) ? canonical : CodeAllIntegers;
            HasSession = true;
        }

        public static void ClearSession()
        {
            ActiveCode = CodeAllIntegers;
            HasSession = false;
        }

        public static string NormalizeCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return CodeAllIntegers;
            // A parseable code becomes its canonical spec code; anything else is only trimmed and
            // upper-cased, so " abc " becomes "ABC".
            return NumberSet.TryParse(code, out var spec) ? spec.Code : code.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// A blank code counts as all integers even without normalization.
        /// </summary>
        public static bool IsAllIntegersCode(string code) =>
            string.IsNullOrWhiteSpace(code) || string.Equals(NormalizeCode(code), CodeAllIntegers, StringComparison.Ordinal);

        public static bool IsFiniteGroupCode(string code) =>
            NumberSet.TryParse(code, out var spec) && spec.IsFinite;

        /// <summary>Разрешены дополнения -n=N-n и 0=N-0 (только для Z, пока без сессии).</summary>
        public static bool AllowsComplementRepresentations =>
            !HasSession || IsAllIntegersCode(ActiveCode);

        /// <summary>Спецификация активного множества.</summary>
        public static NumberSetSpec ActiveSpec => NumberSet.Active;

        /// <summary>Ключ локализации для встроенного целого множества.</summary>
        public static string DisplayNameKey(string code)
        {
            var c = NormalizeCode(code);
            if (c == CodePositive) return "settings.number_sign.positive_only";
            if (c == CodeNonNegative) return "settings.number_sign.non_negative";
            if (c == CodeAllIntegers) return "settings.number_sign.all_integers";
            // Codes outside the three built-ins get null, and FormatDisplayName then falls back to
            // the all-integers key.
            return null;
        }

        /// <summary>Отображаемое имя любого множества по его коду.</summary>
        public static string FormatDisplayName(string code)
        {
            // A code that does not parse is shown unchanged.
            if (!NumberSet.TryParse(code, out var spec)) return code;
            switch (spec.Kind)
            {
                case NumberSetKind.Integers:
                    return HexLocalization.Get(DisplayNameKey(spec.Code) ?? "settings.number_sign.all_integers");
                case NumberSetKind.Cyclic:
                    // A cyclic set is named by its first modulus only.
                    return HexLocalization.Format("game.number_set.cyclic", "n", spec.Moduli[0].ToString());
                case NumberSetKind.Permutation:
                    return HexLocalization.Format("game.number_set.permutation", "n", spec.PermDegree.ToString());
                case NumberSetKind.DirectSum:
                    // Direct sums have no localized name; the code is shown with spaces around
                    // each plus sign.
                    return spec.Code.Replace("+", " + ");
                default:
                    return spec.Code;
            }
        }

        /// <summary>
        /// Коды множеств, совместимых с непустым набором целых (элементы всех ячеек, в т.ч. уже помещённых).
        /// <paramref name="alwaysIncludeCode"/> добавляется, даже если не проходит фильтр (текущий выбор игрока).
        /// </summary>
        public static IReadOnlyList<string> GetCodesCompatibleWith(IEnumerable<int> values, string alwaysIncludeCode = null)
        {
            var result = new List<string>();
            string extra = null;
            if (!string.IsNullOrWhiteSpace(alwaysIncludeCode) && TryGet(alwaysIncludeCode, out var extraGroup))
                extra = extraGroup;

            // One pass records whether any value exists and whether all are positive (0 or less
            // clears allPos) and all are non-negative. For {0, 3}, allPos is false and allNonNeg
            // is true, so the result is all integers plus non-negative.
            bool any = false;
            bool allPos = true;
            bool allNonNeg = true;
            var seen = new List<int>();
            if (values != null)
            {
                foreach (var v in values)
                {
                    any = true;
                    seen.Add(v);
                    if (v <= 0) allPos = false;
                    if (v < 0) allNonNeg = false;
                }
            }

            foreach (var code in AllCodes)
            {
                bool ok;
                switch (code)
                {
                    case CodePositive:
                        // With no values at all, every built-in code counts as compatible.
                        ok = !any || allPos;
                        break;
                    case CodeNonNegative:
                        ok = !any || allNonNeg;
                        break;
                    default:
                        ok = true;
                        break;
                }
                if (ok) result.Add(code);
            }

            // A finite-group extra code is put first only if every seen value is an element of it;
            // otherwise it is left out, even though it is the player's current choice.
            if (extra != null && IsFiniteGroupCode(extra))
            {
                if (NumberSet.TryParse(extra, out var spec))
                {
                    bool containsAll = true;
                    foreach (var v in seen)
                    {
                        if (!spec.IsElement(v)) { containsAll = false; break; }
                    }
                    if (containsAll && !result.Contains(extra))
                        result.Insert(0, extra);
                }
            }
            else if (extra != null && !result.Contains(extra))
            {
                // Вставляем код перед первым кодом, идущим в AllCodes после него.
                var extraIdx = Array.IndexOf(AllCodes, extra);
                var insertAt = result.Count;
                for (var i = 0; i < result.Count; i++)
                {
                    if (Array.IndexOf(AllCodes, result[i]) > extraIdx)
                    {
                        insertAt = i;
                        break;
                    }
                }
                result.Insert(insertAt, extra);
            }

            return result;
        }

        /// <summary>
        /// Fails on blank or unparseable codes and leaves normalized null; on success it returns
        /// the canonical spec code.
        /// </summary>
        public static bool TryGet(string code, out string normalized)
        {
            normalized = null;
            if (string.IsNullOrWhiteSpace(code)) return false;
            if (!NumberSet.TryParse(code, out var spec)) return false;
            normalized = spec.Code;
            return true;
        }

        /// <summary>Совместимый режим целых для арифметики и обратной связи.</summary>
        public static NumberSignMode ToNumberSignMode(string code)
        {
            // Unparseable codes and non-integer sets both map to NonNegative.
            if (!NumberSet.TryParse(code, out var spec)) return NumberSignMode.NonNegative;
            if (spec.Kind != NumberSetKind.Integers) return NumberSignMode.NonNegative;
            if (spec.IntegerDomain == CodePositive) return NumberSignMode.PositiveOnly;
            if (spec.IntegerDomain == CodeNonNegative) return NumberSignMode.NonNegative;
            return NumberSignMode.AllIntegers;
        }

        public static string FromNumberSignMode(NumberSignMode mode)
        {
            switch (mode)
            {
                case NumberSignMode.PositiveOnly: return CodePositive;
                case NumberSignMode.NonNegative: return CodeNonNegative;
                // Every other mode, including AllIntegers, maps to the all-integers code.
                default: return CodeAllIntegers;
            }
        }

        /// <summary>Парсит код из параметра уровня; отсутствующее значение трактуется как «все целые».</summary>
        public static string ParseCodeOrThrow(object nObj)
        {
            // A missing parameter means all integers, while an unknown value throws with the raw
            // value in the message.
            if (nObj == null) return CodeAllIntegers;
            if (!TryGet(nObj.ToString(), out var code))
                throw new InvalidOperationException("Unknown allowed numbers n=" + nObj?.ToString());
            return code;
        }
    }
}
