/*
 * Keeps a case-insensitive registry of integer representations, each a Spec with a radix, a sign
 * mode and an allowed value range. The sign mode is either a leading '-' or fixed-width
 * complement. One session-wide Active spec starts as decimal. Each Spec turns an int into display
 * text with Format, reads text back with TryParse, and cleans keyboard input with SanitizeTyping
 * and CommitTyping. GetCodesCompatibleWith filters the fixed catalog order by range, so a set of
 * values is offered only the representations that can hold every one of them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Centraliza la conversión entre texto y valor entero real para cada representación numérica.
    /// Separa la lógica de formato/parseo de las reglas de edición (teclado, sanitización, etc.).
    /// </summary>
    public static class NumberRepresentation
    {
        /// <summary>Código canónico decimal; <see cref="Game.r"/> puede venir vacío o null.</summary>
        public const string CodeDecimal = "10";

        /// <summary>Máximo de caracteres en representación con signo.</summary>
        public const int MaxTotalCharsIncludingMinus = 6;

        /// <summary>Catálogo completo de códigos (orden estable del catálogo: decimal ... complementos hex).</summary>
        public static readonly string[] AllCodes =
        {
            CodeDecimal,   // "10"
            "2",           // binario con signo
            "2C6",         // complemento 2 en 6 bits (radix 2)
            "4",           // base 4 con signo
            "4C4",         // 8 bits, alfabeto base 4, complemento 4 en 4 dígitos
            "8",           // octal con signo
            "8C4",         // 12 bits, complemento 8 en 4 dígitos
            "8C3S",        // 8 bits, complemento 8 en 3 dígitos
            "8C2",         // 6 bits, complemento 8 en 2 dígitos
            "16",          // hexadecimal con signo
            "16C4",        // 16 bits, complemento 16 en 4 dígitos
            "16C2",        // 8 bits, complemento 16 en 2 dígitos
        };

        /// <summary>
        /// Filled once in the static constructor. The case-insensitive comparer lets "16c4" find
        /// the "16C4" entry.
        /// </summary>
        private static readonly Dictionary<string, Spec> ByCode;

        static NumberRepresentation()
        {
            ByCode = new Dictionary<string, Spec>(StringComparer.OrdinalIgnoreCase);
            // Arguments are code, radix, sign allowed, complement digits, bit width, special octal
            // byte, minimum and maximum. Signed maxima are six digits in the base, for example
            // 8^6-1 = 262143. Minima allow five digits because '-' uses one of the six characters,
            // for example -(8^5-1) = -32767.
            Register(new Spec(CodeDecimal, 10, true, 0, 0, false, -99999, 999999));
            Register(new Spec("2", 2, true, 0, 0, false, -31, 63));
            // Complement ranges are those of two's complement over BitWidth bits: 6 bits give
            // -32..31, 8 bits give -128..127, 12 bits give -2048..2047 and 16 bits give
            // -32768..32767.
            Register(new Spec("2C6", 2, false, 6, 6, false, -32, 31));
            Register(new Spec("4", 4, true, 0, 0, false, -1023, 4095));
            Register(new Spec("4C4", 4, false, 4, 8, false, -128, 127));
            Register(new Spec("8", 8, true, 0, 0, false, -32767, 262143));
            Register(new Spec("8C4", 8, false, 4, 12, false, -2048, 2047));
            // Three octal digits could reach 511, but the range is held to one signed byte.
            Register(new Spec("8C3S", 8, false, 3, 8, true, -128, 127));
            Register(new Spec("8C2", 8, false, 2, 6, false, -32, 31));
            Register(new Spec("16", 16, true, 0, 0, false, -1048575, 16777215));
            Register(new Spec("16C4", 16, false, 4, 16, false, -32768, 32767));
            Register(new Spec("16C2", 16, false, 2, 8, false, -128, 127));

            // Active is decimal until SetActive is called.
            Active = ByCode[CodeDecimal];
        }

        private static void Register(Spec spec)
        {
            // A repeated code replaces the earlier entry.
            ByCode[spec.Code] = spec;
        }

        /// <summary>Normaliza el tratamiento de representación: códigos vacíos o nulos se consideran decimal.</summary>
        public static string NormalizeCode(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return CodeDecimal;
            // Known codes come back in their registered casing, so " 16c4 " gives "16C4". Unknown
            // codes come back trimmed and upper-cased, so "xyz" gives "XYZ".
            string trimmed = code!.Trim();
            if (ByCode.TryGetValue(trimmed, out Spec spec))
                return spec.Code;
            return trimmed.ToUpperInvariant();
        }

        public static bool IsDecimalCode(string? code)
        {
            // Blank codes count as decimal.
            return string.IsNullOrWhiteSpace(code) || string.Equals(NormalizeCode(code), CodeDecimal, StringComparison.Ordinal);
        }

        public static bool TryGet(string? code, out Spec spec)
        {
            // Unlike Get, a blank code here is reported as not found, and spec is left null.
            if (string.IsNullOrWhiteSpace(code))
            {
                spec = null!;
                return false;
            }

            return ByCode.TryGetValue(code!.Trim(), out spec);
        }

        public static Spec Get(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return Decimal;
            if (TryGet(code, out Spec spec))
                return spec;
            // Unknown non-blank codes throw instead of falling back.
            throw new ArgumentException("Unknown number representation code: " + code, nameof(code));
        }

        public static Spec Decimal => ByCode[CodeDecimal];

        /// <summary>Representación activa de la sesión.</summary>
        public static Spec Active { get; private set; }

        public static void SetActive(string? code)
        {
            // Never throws: blank or unknown codes select decimal.
            Active = !string.IsNullOrWhiteSpace(code) && TryGet(code, out Spec spec) ? spec : Decimal;
        }

        public static void SetActive(Spec? spec)
        {
            Active = spec ?? Decimal;
        }

        /// <summary>
        /// Convierte un código de complemento al código de su base estándar (p. ej. "16C4" → "16");
        /// los códigos desconocidos se tratan como decimal.
        /// </summary>
        public static string ToStandardRadixCode(string? code)
        {
            if (!TryGet(code, out Spec spec))
                return CodeDecimal;
            if (!spec.IsComplement)
                return spec.Code;
            // The radix printed as text matches the signed code of that base, so "8C3S" gives "8"
            // and "2C6" gives "2".
            return spec.Radix.ToString();
        }

        /// <summary>
        /// Representaciones permitidas para todos los valores enteros suministrados.
        /// Las de complemento se excluyen si <paramref name="excludeComplements"/>; el resto se filtra por rango.
        /// Si <paramref name="alwaysIncludeCode"/> queda fuera por rango, se añade para preservar el valor actual.
        /// </summary>
        public static IReadOnlyList<string> GetCodesCompatibleWith(IEnumerable<int> values, string? alwaysIncludeCode = null, bool excludeComplements = false)
        {
            // The values are copied so the input is enumerated only once. A null or empty input
            // applies no range filter, so every code passes apart from complements when they are
            // excluded.
            List<int>? list = null;
            if (values != null)
            {
                list = new List<int>();
                foreach (int v in values)
                    list.Add(v);
            }

            string forceCode = null;
            // Only a registered code can be forced, and it is stored in its registered casing.
            if (!string.IsNullOrWhiteSpace(alwaysIncludeCode) && TryGet(alwaysIncludeCode, out Spec forceSpec))
                forceCode = forceSpec.Code;

            var result = new List<string>(AllCodes.Length);
            foreach (string code in AllCodes)
            {
                Spec spec = ByCode[code];
                if (excludeComplements && spec.IsComplement)
                    continue;
                bool ok = true;
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (!spec.IsInRange(list[i]))
                        {
                            ok = false;
                            break;
                        }
                    }
                }

                if (ok)
                    result.Add(code);
            }

            // The forced code is inserted even if it failed the range check or is a complement
            // while complements are excluded.
            if (forceCode != null && !result.Contains(forceCode))
            {
                // Inserts before the first kept code that comes later in the catalog, which keeps
                // catalog order. Example: value 200 keeps 10, 4, 8, 8C4, 16 and 16C4. Forcing "2"
                // inserts it at position 1, before "4". Forcing "16C2" finds nothing later, so it
                // goes at the end.
                int insertAfter = Array.IndexOf(AllCodes, forceCode);
                int insertAt = result.Count;
                for (int i = 0; i < result.Count; i++)
                {
                    int ri = Array.IndexOf(AllCodes, result[i]);
                    if (ri > insertAfter)
                    {
                        insertAt = i;
                        break;
                    }
                }

                result.Insert(insertAt, forceCode);
            }

            return result;
        }

        public sealed class Spec
        {
            public string Code { get; }
            public int Radix { get; }
            /// <summary>true si admite signo '-' delante (decimal / 2 / 4 / 8 / 16).</summary>
            public bool UsesMinus { get; }
            public int ComplementDigits { get; }
            public int BitWidth { get; }
            /// <summary>true sólo para 8C3S.</summary>
            public bool SpecialOctalByte { get; }
            public int MinValue { get; }
            public int MaxValue { get; }

            public bool IsComplement => ComplementDigits > 0;

            /// <summary>
            /// True for "16", "16C4" and "16C2".
            /// </summary>
            public bool UsesChoiceFieldBase16 => Radix == 16;

            /// <summary>Máximo de caracteres de texto (incluyendo el '-' si aplica).</summary>
            public int MaxCharCount => IsComplement
                // complemento nunca muestra signo en texto: usamos exactamente ComplementDigits dígitos.
                ? ComplementDigits
                : MaxTotalCharsIncludingMinus;

            internal Spec(string code, int radix, bool usesMinus, int complementDigits, int bitWidth, bool specialOctalByte, int minValue, int maxValue)
            {
                Code = code;
                Radix = radix;
                UsesMinus = usesMinus;
                ComplementDigits = complementDigits;
                BitWidth = bitWidth;
                SpecialOctalByte = specialOctalByte;
                MinValue = minValue;
                MaxValue = maxValue;
            }

            /// <summary>¿El carácter es un dígito válido en la base?</summary>
            public bool IsDigitAllowed(char c)
            {
                // DigitValue accepts 0-9 and both cases of a-f, so 'A' is allowed in base 16 and
                // 'g' is never allowed.
                int d = DigitValue(c);
                return d >= 0 && d < Radix;
            }

            public bool IsInRange(int value)
            {
                return value >= MinValue && value <= MaxValue;
            }

            /// <summary>Formatea el valor entero al texto que se muestra en el InputField (sin caracteres en blanco).</summary>
            public string Format(int value)
            {
                // Values outside MinValue..MaxValue throw rather than wrap.
                if (!IsInRange(value))
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Value out of range for representation " + Code);

                if (IsComplement)
                {
                    // Non-negative complement values are written without padding, so 16C4 formats
                    // 5 as "5", not "0005".
                    if (value >= 0)
                        return FormatUnsignedMagnitude(value, true);

                    // Negative values keep their low BitWidth bits and are zero-padded to
                    // ComplementDigits. Example: 16C2 with -1 gives 255, which is "ff". For 8C3S,
                    // -128 gives 128, which is "200".
                    int mask = BitWidth >= 31 ? int.MaxValue : (1 << BitWidth) - 1;
                    int raw = value & mask;
                    return FormatFixedWidth(raw, ComplementDigits);
                }
                else
                {
                    if (value == 0)
                        return "0";

                    bool neg = value < 0;
                    // Example: hexadecimal -255 becomes "-ff".
                    string digits = FormatUnsignedMagnitude(Math.Abs(value), true);
                    if (!neg)
                        return digits;
                    return "-" + digits;
                }
            }

            /// <summary>Interpreta el texto como entero; false si el texto no es válido para la representación.</summary>
            public bool TryParse(string? text, out int value)
            {
                value = 0;
                if (string.IsNullOrEmpty(text))
                    return false;

                if (IsComplement)
                {
                    // Complement text never carries a sign and may be shorter than
                    // ComplementDigits. Example: 16C2 rejects "1ff" because it is three characters
                    // long.
                    if (text.Length == 0 || text.Length > ComplementDigits)
                        return false;
                    if (text[0] == '-' || text[0] == '+')
                        return false;
                    if (!TryParseDigits(text, out int raw))
                        return false;
                    int mask, maxU;
                    if (SpecialOctalByte)
                    {
                        // The three octal digits are read as one byte and then reinterpreted as
                        // signed. "377" is 255 and gives -1, "200" gives -128, and "177" gives
                        // 127.
                        if (raw < 0 || raw > 255)
                            return false;
                        sbyte s = unchecked((sbyte)(byte)raw);
                        value = (int)s;
                        return IsInRange(value);
                    }

                    // Raw values must fit BitWidth bits. When the top bit is set, 2^BitWidth is
                    // subtracted. Example: 4C4 "3333" is 255 with bit 128 set, which gives 255 -
                    // 256 = -1. 16C4 "8000" gives -32768.
                    mask = (1 << BitWidth) - 1;
                    if (raw < 0 || raw > mask)
                        return false;
                    maxU = 1 << (BitWidth - 1);
                    if ((raw & maxU) != 0)
                        value = raw - (1 << BitWidth);
                    else
                        value = raw;
                    return IsInRange(value);
                }

                string s2 = text;
                bool neg2 = false;
                if (s2[0] == '-')
                {
                    // A lone "-" is not a number.
                    if (!UsesMinus || s2.Length == 1)
                        return false;
                    neg2 = true;
                    s2 = s2.Substring(1);
                }
                else if (s2[0] == '+')
                {
                    return false;
                }

                // The length check uses the full text with its '-', so "-999999" (seven
                // characters) is rejected for decimal.
                if (text.Length > MaxTotalCharsIncludingMinus)
                    return false;
                if (s2.Length == 0)
                    return false;

                if (!TryParseDigits(s2, out int mag))
                    return false;
                // "-0" is rejected, so every negative text has a non-zero magnitude.
                if (neg2 && mag == 0)
                    return false;

                long li = neg2 ? -mag : mag;
                if (li < MinValue || li > MaxValue)
                    return false;
                value = (int)li;
                return true;
            }

            /// <summary>
            /// Texto canónico al confirmar edición: igual que <see cref="SanitizeTyping"/>,
            /// pero un "-" suelto se descarta.
            /// </summary>
            public string CommitTyping(string? text, bool allowMinusKey)
            {
                string s = SanitizeTyping(text, allowMinusKey);
                return s == "-" ? "" : s;
            }

            /// <summary>
            /// Texto canónico tras cada pulsación de tecla: deja sólo dígitos válidos para esta
            /// base, normaliza a minúsculas, limita la longitud, quita ceros a la izquierda
            /// y filtra el signo "-" cuando no procede.
            /// </summary>
            public string SanitizeTyping(string? text, bool allowMinusKey)
            {
                if (string.IsNullOrEmpty(text))
                    return "";

                if (IsComplement)
                {
                    // Sólo se admiten los dígitos de la base del modo complemento, hasta
                    // ComplementDigits caracteres; luego se quitan ceros a la izquierda.
                    var sb = new StringBuilder(ComplementDigits);
                    // Example for 16C4: "00Ag9z12" keeps 0, 0, a and 9, then stops at four digits,
                    // and stripping the leading zeros leaves "a9".
                    foreach (char chr in text)
                    {
                        char c = char.ToLowerInvariant(chr);
                        if (!IsDigitAllowed(c))
                            continue;
                        sb.Append(c);
                        if (sb.Length >= ComplementDigits)
                            break;
                    }
                    string r = sb.ToString();
                    // At least one digit is kept, so "000" becomes "0".
                    while (r.Length >= 2 && r[0] == '0')
                        r = r.Substring(1);
                    return r;
                }

                bool acceptMinus = allowMinusKey && UsesMinus;
                var builder = new StringBuilder(MaxTotalCharsIncludingMinus);
                foreach (char rawCh in text)
                {
                    // Each '-' typed anywhere toggles the sign at the front, so "12-" gives "-12"
                    // and "-12-" gives "12". When the sign is not accepted, '-' is dropped.
                    if (rawCh == '-')
                    {
                        if (acceptMinus)
                        {
                            if (builder.Length == 0)
                                builder.Append('-');
                            else if (builder[0] == '-')
                                builder.Remove(0, 1);
                            else
                                builder.Insert(0, '-');
                        }

                        continue;
                    }

                    char c = char.ToLowerInvariant(rawCh);
                    if (IsDigitAllowed(c))
                        builder.Append(c);
                }

                string s = builder.ToString();
                if (s == "-" || s == "")
                    return s;
                // Keeps a leading "-" so the user can go on typing a negative number.
                if (s == "-0")
                    return acceptMinus ? "-" : "0";

                bool neg = s[0] == '-';
                string digits = neg ? s.Substring(1) : s;
                while (digits.Length >= 2 && digits[0] == '0')
                    digits = digits.Substring(1);

                int maxDigits = neg ? MaxTotalCharsIncludingMinus - 1 : MaxTotalCharsIncludingMinus;
                // Over-long input keeps its last digits: "1234567" becomes "234567", and with a
                // sign, "-123456" becomes "-23456".
                if (digits.Length > maxDigits)
                    digits = digits.Substring(digits.Length - maxDigits);

                // Example: "-000" strips to "0" and returns "-" so the sign stays while typing.
                if (digits == "0")
                    return (neg && acceptMinus) ? "-" : "0";

                return neg ? "-" + digits : digits;
            }

            private bool TryParseDigits(string digits, out int value)
            {
                value = 0;
                if (string.IsNullOrEmpty(digits))
                    return false;

                // Horner accumulation in a long. Any result above int.MaxValue fails instead of
                // overflowing.
                long acc = 0;
                foreach (char c in digits)
                {
                    int d = DigitValue(c);
                    if (d < 0 || d >= Radix)
                        return false;
                    acc = acc * Radix + d;
                    if (acc > int.MaxValue)
                        return false;
                }

                value = (int)acc;
                return true;
            }

            private string FormatUnsignedMagnitude(int value, bool skipLeadingZeros)
            {
                if (value == 0)
                    return "0";

                // Digits come out least significant first, and the stack reverses them. Example:
                // 255 in base 8 pushes 7, 7, 3 and reads "377".
                var stack = new Stack<char>();
                int v = value;
                while (v > 0)
                {
                    int d = v % Radix;
                    stack.Push(DigitChar(d));
                    v /= Radix;
                }

                var sb = new StringBuilder(stack.Count);
                while (stack.Count > 0)
                    sb.Append(stack.Pop());
                return sb.ToString();
            }

            private string FormatFixedWidth(int unsignedValue, int width)
            {
                char[] buf = new char[width];
                int v = unsignedValue;
                // Fills from the right and pads with '0'. Bits beyond width digits are dropped.
                // Example: 2C6 with -1 masks to 63, which is "111111".
                for (int i = width - 1; i >= 0; i--)
                {
                    int d = v % Radix;
                    buf[i] = DigitChar(d);
                    v /= Radix;
                }
                return new string(buf);
            }

            private static int DigitValue(char c)
            {
                if (c >= '0' && c <= '9')
                    return c - '0';
                if (c >= 'a' && c <= 'f')
                    return 10 + (c - 'a');
                if (c >= 'A' && c <= 'F')
                    return 10 + (c - 'A');
                // -1 marks any character that is not a hexadecimal digit, so callers must check
                // for it before using the value.
                return -1;
            }

            private static char DigitChar(int d)
            {
                if (d < 10)
                    return (char)('0' + d);
                // Letters are written lowercase, which matches the lowercasing done in
                // SanitizeTyping.
                return (char)('a' + (d - 10));
            }
        }
    }
}
