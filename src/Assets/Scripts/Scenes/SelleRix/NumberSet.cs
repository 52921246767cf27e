/*
 * Turns a text code into a NumberSetSpec: Z, N and N+0 as integer domains, cyclic Z2 to Z16,
 * permutation P3 to P5, or a direct sum of two or three cyclic groups. Active parses the session
 * code from AllowedNumbers, with Z as the fallback, and FormatActive, SanitizeCodeForApp and
 * NormalizeCode all build on TryParse's canonical Code.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Resolved number system plus display / typing rules.</summary>
    public static class NumberSet
    {
        /// <summary>
        /// An underscore is optional and the modulus must be 2 to 16, so "z_12" gives group 1 "12",
        /// while "Z1" and "Z17" fail.
        /// </summary>
        private static readonly Regex CyclicRx = new Regex(@"^Z_?([2-9]|1[0-6])$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Only degrees 3, 4 and 5 match.
        /// </summary>
        private static readonly Regex PermRx = new Regex(@"^P([345])$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Two summands are required and a third is optional, so group 3 succeeds only for
        /// three-part codes.
        /// </summary>
        private static readonly Regex DirectSumRx = new Regex(
            @"^Z_?([2-9]|1[0-6])\+Z_?([2-9]|1[0-6])(?:\+Z_?([2-9]|1[0-6]))?$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Falls back to integers Z when there is no session or when the session code fails to
        /// parse.
        /// </summary>
        public static NumberSetSpec Active =>
            TryParse(AllowedNumbers.HasSession ? AllowedNumbers.ActiveCode : "Z", out NumberSetSpec spec)
                ? spec
                : ParseIntegers("Z");

        /// <summary>
        /// Validate a starting / resume code on platforms where permutation banks are not shipped.
        /// Invalid or permutation codes fall back to <c>Z</c>.
        /// </summary>
        public static string SanitizeCodeForApp(string code)
        {
            if (!TryParse(code, out NumberSetSpec spec))
                return "Z";
            // Permutation codes parse but are still replaced by Z here.
            if (spec.Kind == NumberSetKind.Permutation)
                return "Z";
            return spec.Code;
        }

        public static string FormatActive(int value)
        {
            NumberSetSpec spec = Active;
            // Finite specs format the value themselves, and every other spec goes through the
            // active NumberRepresentation.
            if (spec.IsFinite)
                return spec.Format(value);
            return NumberRepresentation.Active.Format(value);
        }

        public static string NormalizeCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return "Z";
            if (TryParse(code, out NumberSetSpec spec))
                return spec.Code;
            // Unparseable codes are only trimmed and upper-cased, so "  foo " becomes "FOO"
            // without being validated.
            return code.Trim().ToUpperInvariant();
        }

        public static bool TryParse(string code, out NumberSetSpec spec)
        {
            spec = null;
            if (string.IsNullOrWhiteSpace(code))
                return false;
            string c = code.Trim();
            // The bare integer codes are checked first because CyclicRx needs a modulus and would
            // not match them.
            if (string.Equals(c, "Z", StringComparison.OrdinalIgnoreCase))
            {
                spec = ParseIntegers("Z");
                return true;
            }
            if (string.Equals(c, "N", StringComparison.OrdinalIgnoreCase))
            {
                spec = ParseIntegers("N");
                return true;
            }
            if (string.Equals(c, "N+0", StringComparison.OrdinalIgnoreCase))
            {
                spec = ParseIntegers("N+0");
                return true;
            }
            Match m = CyclicRx.Match(c);
            if (m.Success)
            {
                // This parse cannot fail because the regex allows only one or two digits in range.
                int n = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                spec = new NumberSetSpec { Code = "Z" + n, Kind = NumberSetKind.Cyclic, Moduli = new[] { n } };
                return true;
            }
            m = PermRx.Match(c);
            if (m.Success)
            {
                int deg = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                spec = new NumberSetSpec { Code = "P" + deg, Kind = NumberSetKind.Permutation, PermDegree = deg };
                return true;
            }
            m = DirectSumRx.Match(c);
            if (m.Success)
            {
                System.Collections.Generic.List<int> mods = new System.Collections.Generic.List<int>
                {
                    int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                    int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)
                };
                if (m.Groups[3].Success)
                    mods.Add(int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));
                // Rebuilds the canonical code, so "z_3+z4" becomes "Z3+Z4" with the underscores
                // dropped and the letters upper-cased.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < mods.Count; i++)
                {
                    if (i > 0) sb.Append('+');
                    sb.Append('Z').Append(mods[i]);
                }
                spec = new NumberSetSpec
                {
                    Code = sb.ToString(),
                    Kind = NumberSetKind.DirectSum,
                    Moduli = mods.ToArray()
                };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Code and IntegerDomain both keep the exact literal passed in, such as "N+0".
        /// </summary>
        private static NumberSetSpec ParseIntegers(string domain) =>
            new NumberSetSpec { Code = domain, Kind = NumberSetKind.Integers, IntegerDomain = domain };
    }
}
