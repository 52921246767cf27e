/*
 * Models a selectable number system (unbounded integers, cyclic residues, permutations, or a
 * direct sum of cyclic components) and does its arithmetic on elements encoded as single ints. A
 * permutation is packed as its decimal image list (213 maps 1→2, 2→1, 3→3). A direct-sum vector is
 * packed as one digit per modulus in radix 10 or 16, so every operation unpacks, works per
 * component and repacks with that same radix. Operations check membership with IsElement first and
 * return null for non-members or when no unique result exists. Subtraction is built from negation
 * and addition, and division from a brute-force quotient search. TryParse, Format and the typing
 * helpers convert between packed ints and entered digit strings, while NumberSetOps picks an
 * operation from a hexagon link direction and dispatches it to the spec.
 */
using System;
using System.Globalization;
using System.Text;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using HexagonUtil = Assets.Scripts.Util.HexagonUtil;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Normalized description of the active number system.</summary>
    public sealed class NumberSetSpec
    {
        public string Code { get; set; }
        public NumberSetKind Kind { get; set; }
        /// <summary>
        /// Component moduli. Cyclic sets read only the first entry, while direct sums use one entry
        /// per digit, with index 0 as the most significant packed digit. Defaults to an empty array
        /// rather than null.
        /// </summary>
        public int[] Moduli { get; set; } = Array.Empty<int>();
        /// <summary>
        /// Number of points a permutation set moves, which is also the count of decimal digits in
        /// each packed element.
        /// </summary>
        public int PermDegree { get; set; }
        /// <summary>
        /// IsElement compares this against "N" (positive) and "N+0" (non-negative), and any other
        /// string leaves integers unrestricted; only "Z" enables AllowsMinus.
        /// </summary>
        public string IntegerDomain { get; set; }

        /// <summary>
        /// Integers are the only unbounded kind; every other kind can be sampled and is typed
        /// through the fixed-width digit bank.
        /// </summary>
        public bool IsFinite => Kind != NumberSetKind.Integers;
        /// <summary>
        /// Permutation composition is the only non-commutative operation here, which is why left
        /// and right subtraction can differ only for permutations.
        /// </summary>
        public bool IsAbelian => Kind != NumberSetKind.Permutation;
        public bool AllowsMinus => Kind == NumberSetKind.Integers && IntegerDomain == "Z";
        /// <summary>Multiplication is unavailable for permutation sets.</summary>
        public bool AllowsMultiply => Kind != NumberSetKind.Permutation;
        /// <summary>True when a cyclic or direct-sum digit can exceed 9 (digit radix 16). Permutations never use a–f.</summary>
        public bool RequiresHexDigits
        {
            get
            {
                // Only the first modulus matters for a cyclic set; a modulus of 11 or more has
                // residues of 10 and above, which need a letter digit such as 'a' to stay one
                // symbol.
                if (Kind == NumberSetKind.Cyclic)
                    return Moduli != null && Moduli.Length > 0 && Moduli[0] > 10;
                if (Kind == NumberSetKind.DirectSum && Moduli != null)
                {
                    // A direct sum needs letters as soon as any single component does, because all
                    // components share one pack radix.
                    for (int i = 0; i < Moduli.Length; i++)
                    {
                        if (Moduli[i] > 10)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Legacy alias for platform hex-key affordances.</summary>
        public bool RequiresHexChoiceField => RequiresHexDigits;

        /// <summary>
        /// Radix used to pack direct-sum digit vectors: radix 16 when any component modulus exceeds 10, else radix 10.
        /// All other kinds use radix 10.
        /// </summary>
        public int ComponentPackRadix =>
            Kind == NumberSetKind.DirectSum ? DirectSumPackRadix(Moduli) : 10;

        /// <summary>Expected number of banked display symbols (finite sets) or 0 for Z / N.</summary>
        public int ElementWidth
        {
            get
            {
                // Counts the symbols a complete typed element occupies: one residue digit, one
                // image digit per permuted point, or one digit per direct-sum component; 0 marks
                // integers, which have no fixed width.
                switch (Kind)
                {
                    case NumberSetKind.Cyclic:
                        return 1;
                    case NumberSetKind.Permutation:
                        return PermDegree;
                    case NumberSetKind.DirectSum:
                        return Moduli.Length;
                    default:
                        return 0;
                }
            }
        }

        public bool IsTypingComplete(string text)
        {
            // Integers never report completion because they have no fixed width.
            if (!IsFinite || ElementWidth <= 0)
                return false;
            // Sanitizing first stops stray or disallowed characters from counting toward the
            // width; since the sanitized string stops at ElementWidth, the check in effect asks
            // for equality.
            string s = SanitizeTyping(text);
            return s.Length >= ElementWidth;
        }

        public static int DirectSumPackRadix(int[] moduli)
        {
            if (moduli == null)
                return 10;
            // Example: moduli {2, 3} pack in radix 10, while {12, 5} switch to radix 16 so the
            // component value 11 still fits one digit.
            for (int i = 0; i < moduli.Length; i++)
            {
                if (moduli[i] > 10)
                    return 16;
            }
            return 10;
        }

        public static int HexDigitValue(char c)
        {
            // Accepts 0–9 and a–f in either case; any other character returns -1, which callers
            // treat as rejection.
            if (c >= '0' && c <= '9')
                return c - '0';
            char lc = char.ToLowerInvariant(c);
            if (lc >= 'a' && lc <= 'f')
                return 10 + (lc - 'a');
            return -1;
        }

        public static char HexDigitChar(int digit)
        {
            if (digit < 0 || digit > 15)
                throw new ArgumentOutOfRangeException(nameof(digit));
            // Letters come out lowercase, matching the lowercasing done by SanitizeTyping and the
            // case-insensitive HexDigitValue.
            return digit >= 10 ? (char)('a' + (digit - 10)) : (char)('0' + digit);
        }

        public bool IsElement(int value)
        {
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    // For "N" only positive values are members and "N+0" adds zero; the second
                    // branch short-circuits to true for every other domain string, so Z accepts
                    // any int.
                    return IntegerDomain == "N" ? value > 0 : !(IntegerDomain == "N+0") || value >= 0;
                case NumberSetKind.Cyclic:
                    // Residues run from 0 to modulus minus one; negative values are not normalized
                    // here.
                    return value >= 0 && value < Moduli[0];
                case NumberSetKind.Permutation:
                    return IsPermutationPacked(value, PermDegree);
                case NumberSetKind.DirectSum:
                    return IsDirectSumPacked(value, Moduli);
                default:
                    return false;
            }
        }

        public int? Add(int a, int b)
        {
            // Both operands must already be members, so callers get null instead of a result
            // computed from invalid encodings.
            if (!IsElement(a) || !IsElement(b))
                return null;
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    return a + b;
                case NumberSetKind.Cyclic:
                    // Mod keeps the sum in range; with modulus 5, 3 + 4 = 7 becomes 2.
                    return Mod(a + b, Moduli[0]);
                case NumberSetKind.Permutation:
                    // On permutations, addition is composition with a as σ and b as τ, so Add(a,
                    // b) applies b first.
                    return ComposePerm(a, b, PermDegree);
                case NumberSetKind.DirectSum:
                    return AddDirectSum(a, b, Moduli);
                default:
                    return null;
            }
        }

        public int? Neg(int a)
        {
            if (!IsElement(a))
                return null;
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    return -a;
                case NumberSetKind.Cyclic:
                    // Zero is its own inverse; without this case it would map to the modulus
                    // itself, which is not a residue. With modulus 5, 3 negates to 2.
                    return a == 0 ? 0 : Moduli[0] - a;
                case NumberSetKind.Permutation:
                    // The inverse permutation plays the role of negation, so Add(a, Neg(a)) yields
                    // the identity, such as 123.
                    return InvertPerm(a, PermDegree);
                case NumberSetKind.DirectSum:
                    return NegDirectSum(a, Moduli);
                default:
                    return null;
            }
        }

        /// <summary>Right subtraction <c>c ⊖ b</c> satisfies <c>(c ⊖ b) ⊕ b = c</c>.</summary>
        public int? RightSubtract(int c, int b)
        {
            // Integers skip negation so the result can be checked against overflow and the ℕ/ℕ₀
            // domain; both subtraction directions reduce to the same difference there.
            if (Kind == NumberSetKind.Integers)
                return IntegerDifference(c, b);
            // For finite kinds c ⊖ b is c ⊕ (−b), which for permutations is c∘b⁻¹, so (c∘b⁻¹)∘b =
            // c. With modulus 5, c = 1 and b = 3: −3 = 2, 1 + 2 = 3, and 3 + 3 = 1.
            int? negB = Neg(b);
            if (negB == null)
                return null;
            return Add(c, negB.Value);
        }

        /// <summary>Left subtraction <c>C ⊖ a</c> satisfies <c>a ⊕ (C ⊖ a) = C</c>.</summary>
        public int? LeftSubtract(int c, int a)
        {
            if (Kind == NumberSetKind.Integers)
                return IntegerDifference(c, a);
            int? negA = Neg(a);
            if (negA == null)
                return null;
            // The inverse goes on the left, a⁻¹∘c, so that a∘(a⁻¹∘c) = c; for commutative kinds
            // the order makes no difference.
            return Add(negA.Value, c);
        }

        /// <summary>Exact integer difference, only when the true difference lies in the chosen <c>ℕ</c>/<c>ℕ₀</c> domain.</summary>
        private int? IntegerDifference(int minuend, int subtrahend)
        {
            if (!IsElement(minuend) || !IsElement(subtrahend))
                return null;
            // Widening to long detects overflow before the cast, so int.MinValue − 1 in the Z
            // domain returns null.
            long diff = (long)minuend - subtrahend;
            if (diff > int.MaxValue || diff < int.MinValue)
                return null;
            int r = (int)diff;
            // The domain check rejects results outside ℕ or ℕ₀; in "N", 3 − 5 = −2 yields null.
            if (!IsElement(r))
                return null;
            return r;
        }

        public int? Multiply(int a, int b)
        {
            // Permutations are excluded both by AllowsMultiply and by the switch default.
            if (!AllowsMultiply || !IsElement(a) || !IsElement(b))
                return null;
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    return MultiplyIntegers(a, b);
                case NumberSetKind.Cyclic:
                    // Residues are multiplied, then reduced; with modulus 7, 4 × 5 = 20 gives 6.
                    return Mod(a * b, Moduli[0]);
                case NumberSetKind.DirectSum:
                    return MultiplyDirectSum(a, b, Moduli);
                default:
                    return null;
            }
        }

        /// <summary>Right division <c>c ⊘ b</c> returns the unique <c>x</c> with <c>x ⊗ b = c</c>.</summary>
        public int? RightDivide(int c, int b) => UniqueQuotient(c, b);

        /// <summary>Left division <c>C ⊘ a</c> returns the unique <c>x</c> with <c>a ⊗ x = C</c>.</summary>
        public int? LeftDivide(int c, int a) => UniqueQuotient(c, a);

        /// <summary>True when <c>a ⊗ b</c> equals <c>c</c> (both in-carrier, abelian multiplication).</summary>
        public bool ProductHolds(int a, int b, int c)
        {
            // Relies on Multiply returning null for invalid operands, so a non-member or a
            // permutation set simply fails the check.
            int? product = Multiply(a, b);
            return product != null && product.Value == c;
        }

        /// <summary>Exact integer product, only when it fits in an int and lies in the chosen domain.</summary>
        private int? MultiplyIntegers(int a, int b)
        {
            // Long multiplication catches overflow before the cast, and IsElement then enforces
            // the chosen domain.
            long product = (long)a * b;
            if (product > int.MaxValue || product < int.MinValue)
                return null;
            int r = (int)product;
            if (!IsElement(r))
                return null;
            return r;
        }

        /// <summary>
        /// Both division directions land here because every kind that allows multiplication
        /// multiplies commutatively, so x ⊗ b = c and b ⊗ x = c share their solutions. Arguments
        /// are the product first, then the known factor.
        /// </summary>
        private int? UniqueQuotient(int product, int factor)
        {
            if (!AllowsMultiply || !IsElement(product) || !IsElement(factor))
                return null;
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    return UniqueIntegerQuotient(product, factor);
                case NumberSetKind.Cyclic:
                    return UniqueCyclicQuotient(product, factor, Moduli[0]);
                case NumberSetKind.DirectSum:
                    return UniqueDirectSumQuotient(product, factor, Moduli);
                default:
                    return null;
            }
        }

        private int? UniqueIntegerQuotient(int product, int factor)
        {
            // A zero factor has either no solution or infinitely many, so it never divides.
            if (factor == 0)
                return null;
            // Only exact divisions count, so 7 ⊘ 2 is null while 6 ⊘ 3 is 2; IsElement then
            // enforces the domain on the quotient.
            if (product % factor != 0)
                return null;
            int quotient = product / factor;
            if (!IsElement(quotient))
                return null;
            return quotient;
        }

        private static int? UniqueCyclicQuotient(int product, int factor, int modulus)
        {
            int? result = null;
            // Tries every residue and demands exactly one solution. With modulus 6, product 4 and
            // factor 2 give x = 2 and x = 5, so null; with modulus 5, product 3 and factor 2 give
            // only x = 4. Cost grows linearly with the modulus.
            for (int x = 0; x < modulus; x++)
            {
                if (Mod(x * factor, modulus) == product)
                {
                    // A second match makes the quotient ambiguous, so the search stops early with
                    // null.
                    if (result != null)
                        return null;
                    result = x;
                }
            }
            return result;
        }

        public static int MultiplyDirectSum(int a, int b, int[] moduli)
        {
            // Both operands are unpacked with the same radix and width, multiplied per component
            // and repacked. With moduli {4, 3}, 32 × 22 gives digits (6 mod 4, 4 mod 3), which
            // packs to 21.
            int radix = DirectSumPackRadix(moduli);
            int[] da = UnpackDirectSumDigits(a, moduli.Length, radix);
            int[] db = UnpackDirectSumDigits(b, moduli.Length, radix);
            int[] dc = new int[moduli.Length];
            for (int i = 0; i < moduli.Length; i++)
                dc[i] = Mod(da[i] * db[i], moduli[i]);
            return PackDirectSumDigits(dc, radix);
        }

        private static int? UniqueDirectSumQuotient(int product, int factor, int[] moduli)
        {
            int radix = DirectSumPackRadix(moduli);
            int[] dp = UnpackDirectSumDigits(product, moduli.Length, radix);
            int[] df = UnpackDirectSumDigits(factor, moduli.Length, radix);
            int[] dx = new int[moduli.Length];
            for (int i = 0; i < moduli.Length; i++)
            {
                // Each component must have exactly one solution; a component with none or several
                // makes the whole quotient null.
                int? q = UniqueCyclicQuotient(dp[i], df[i], moduli[i]);
                if (q == null)
                    return null;
                dx[i] = q.Value;
            }
            return PackDirectSumDigits(dx, radix);
        }

        public string Format(int value)
        {
            switch (Kind)
            {
                case NumberSetKind.Integers:
                    return value.ToString(CultureInfo.InvariantCulture);
                case NumberSetKind.Cyclic:
                    // With a hex-digit modulus, residues print as one symbol; modulus 12 prints
                    // value 11 as "b". Smaller moduli keep decimal text.
                    return RequiresHexDigits ? HexDigitChar(value).ToString() : value.ToString(CultureInfo.InvariantCulture);
                case NumberSetKind.Permutation:
                    return value.ToString(CultureInfo.InvariantCulture).PadLeft(PermDegree, '0');
                case NumberSetKind.DirectSum:
                default:
                    // Direct sums and any unlisted kind share the digit-per-component format.
                    return FormatDirectSum(value, Moduli);
            }
        }

        public static string FormatDirectSum(int value, int[] moduli)
        {
            int radix = DirectSumPackRadix(moduli);
            // Width is the component count, so leading zero components are kept; with moduli {2,
            // 3}, value 2 prints "02".
            int[] digits = UnpackDirectSumDigits(value, moduli.Length, radix);
            StringBuilder sb = new StringBuilder(moduli.Length);
            for (int i = 0; i < digits.Length; i++)
                sb.Append(radix == 16 ? HexDigitChar(digits[i]) : (char)('0' + digits[i]));
            return sb.ToString();
        }

        public static int[] UnpackDirectSumDigits(int value, int width, int radix)
        {
            int[] digits = new int[width];
            int v = value;
            // Digits are taken from the low end and stored right to left, so index 0 is the most
            // significant component. In radix 16, 179 with width 2 gives {11, 3}; digits beyond
            // the width are discarded.
            for (int i = width - 1; i >= 0; i--)
            {
                digits[i] = v % radix;
                v /= radix;
            }
            return digits;
        }

        public static int PackDirectSumDigits(int[] digits, int radix)
        {
            int packed = 0;
            // Horner-style fold that undoes UnpackDirectSumDigits for in-range digits; {11, 3} in
            // radix 16 packs to 179.
            for (int i = 0; i < digits.Length; i++)
                packed = packed * radix + digits[i];
            return packed;
        }

        /// <summary>
        /// Additive identity in the carrier: <c>0</c> for integers, cyclic and direct-sum sets, and the identity
        /// packed permutation (e.g. <c>123</c> for degree 3) for permutation sets.
        /// </summary>
        public int IdentityElement
        {
            get
            {
                if (Kind == NumberSetKind.Permutation)
                    return IdentityPermutation(PermDegree);
                return 0;
            }
        }

        /// <summary>
        /// Uniform random carrier sample using <paramref name="next"/>(inclusive lower, exclusive upper) semantics
        /// (same contract as <c>System.Random.Next(int, int)</c>). <c>Z</c>/<c>N</c> are not sample-able here.
        /// </summary>
        public int SampleRandom(Func<int, int, int> next)
        {
            if (next == null)
                throw new ArgumentNullException(nameof(next));
            switch (Kind)
            {
                case NumberSetKind.Cyclic:
                    // Uniform over the residues because next's upper bound is exclusive.
                    return next(0, Moduli[0]);
                case NumberSetKind.DirectSum:
                {
                    int radix = DirectSumPackRadix(Moduli);
                    int v = 0;
                    // Builds the packed value the same way PackDirectSumDigits does, drawing each
                    // component on its own from its modulus range, so each digit stays below its
                    // modulus.
                    for (int i = 0; i < Moduli.Length; i++)
                        v = v * radix + next(0, Moduli[i]);
                    return v;
                }
                case NumberSetKind.Permutation:
                    return SamplePermutation(PermDegree, next);
                default:
                    throw new InvalidOperationException("SampleRandom is only for finite number sets.");
            }
        }

        public static int IdentityPermutation(int degree)
        {
            int p = 0;
            // Writes 1..degree as decimal digits; degree 4 gives 1234 and degree 0 gives 0.
            for (int i = 1; i <= degree; i++)
                p = p * 10 + i;
            return p;
        }

        private static int SamplePermutation(int degree, Func<int, int, int> next)
        {
            // Starts from the identity image list; each later swap keeps it a permutation of
            // 1..degree.
            int[] map = new int[degree];
            for (int i = 0; i < degree; i++)
                map[i] = i + 1;
            // Fisher–Yates with image-list swaps; unbiased on S_degree.
            for (int i = degree - 1; i > 0; i--)
            {
                // j is drawn from 0..i inclusive, so an element may stay in place.
                int j = next(0, i + 1);
                int t = map[i];
                map[i] = map[j];
                map[j] = t;
            }
            return PackPerm(map);
        }

        public bool TryParse(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text))
                return false;
            if (Kind == NumberSetKind.Integers)
            {
                // NumberStyles.Integer accepts surrounding whitespace and a leading sign;
                // membership then applies the domain.
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    return false;
                return IsElement(value);
            }
            bool hexDigits = RequiresHexDigits;
            if (Kind == NumberSetKind.Cyclic)
            {
                if (hexDigits)
                {
                    // A cyclic set with letter digits takes exactly one character, so "10" is
                    // rejected even with modulus 16, where that residue is "a".
                    if (text.Length != 1)
                        return false;
                    int h = HexDigitValue(text[0]);
                    if (h < 0)
                        return false;
                    value = h;
                    return IsElement(value);
                }
                // NumberStyles.None accepts only plain digits, so signs, spaces and separators
                // fail.
                if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                    return false;
                return IsElement(value);
            }
            if (Kind == NumberSetKind.Permutation)
            {
                // The length check comes first so short or padded strings fail; IsElement then
                // rejects repeated or out-of-range images.
                if (text.Length != PermDegree)
                    return false;
                if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                    return false;
                return IsElement(value);
            }
            // DirectSum: one displayed digit per modulus, packed in the carrier component radix.
            if (text.Length != Moduli.Length)
                return false;
            int radix = ComponentPackRadix;
            int[] digits = new int[Moduli.Length];
            for (int i = 0; i < text.Length; i++)
            {
                // Each position is checked against its own modulus; with moduli {2, 3}, "12" is
                // accepted, "13" fails on the second digit and "20" on the first.
                int d = radix == 16 ? HexDigitValue(text[i]) : text[i] >= '0' && text[i] <= '9' ? text[i] - '0' : -1;
                if (d < 0 || d >= Moduli[i])
                    return false;
                digits[i] = d;
            }
            // The per-digit range checks already keep each digit below its modulus, so no
            // IsElement call follows.
            value = PackDirectSumDigits(digits, radix);
            return true;
        }

        public string SanitizeTyping(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            // Integer text passes through unchanged, signs included; parsing decides later whether
            // it is valid.
            if (Kind == NumberSetKind.Integers)
                return text;
            StringBuilder digits = new StringBuilder(ElementWidth);
            for (int i = 0; i < text.Length; i++)
            {
                // Lowercasing turns 'A' into 'a', so stored text matches Format output.
                char c = char.ToLowerInvariant(text[i]);
                if (IsDigitAllowed(c))
                {
                    digits.Append(c);
                    // Stops once the element width is reached, so extra typed characters are
                    // dropped. With permutation degree 3, "3x1a2" becomes "312".
                    if (digits.Length >= ElementWidth)
                        break;
                }
            }
            return digits.ToString();
        }

        /// <summary>
        /// Normalise a completed or partial component-bank string before storing it as a normal term expression.
        /// </summary>
        public string CommitTyping(string text)
        {
            return SanitizeTyping(text);
        }

        public bool IsDigitAllowed(char ch)
        {
            int hex = HexDigitValue(ch);
            if (hex < 0)
                return false;
            switch (Kind)
            {
                case NumberSetKind.Cyclic:
                    return hex < Moduli[0];
                case NumberSetKind.Permutation:
                    // Permutation images are 1..degree and single decimal digits, so 0 and every
                    // letter are refused.
                    return hex >= 1 && hex <= PermDegree && hex <= 9;
                case NumberSetKind.DirectSum:
                    // A direct-sum digit is allowed if it fits at least one component; limits for
                    // each position are enforced only by TryParse.
                    for (int i = 0; i < Moduli.Length; i++)
                    {
                        if (hex < Moduli[i])
                            return true;
                    }
                    return false;
                default:
                    // Integers accept any hex-digit character here, though SanitizeTyping returns
                    // before reaching this for them.
                    return true;
            }
        }

        public static int Mod(int x, int m)
        {
            // C# % keeps the sign of x, so a negative remainder is shifted up; Mod(-3, 5) = 2.
            int r = x % m;
            return r < 0 ? r + m : r;
        }

        public static bool IsPermutationPacked(int value, int degree)
        {
            // Validation works on the decimal text: the length must equal the degree, and each
            // digit from 1 to degree must appear once. For degree 3, 312 passes, 311 repeats 1 and
            // 3120 is too long; a negative value fails on its '-' character.
            string digits = value.ToString(CultureInfo.InvariantCulture);
            if (digits.Length != degree)
                return false;
            bool[] seen = new bool[degree + 1];
            for (int i = 0; i < degree; i++)
            {
                int d = digits[i] - '0';
                if (d < 1 || d > degree || seen[d])
                    return false;
                seen[d] = true;
            }
            return true;
        }

        public static bool IsDirectSumPacked(int value, int[] moduli)
        {
            int radix = DirectSumPackRadix(moduli);
            int v = value;
            // Peels digits from the low end and checks each against its matching modulus; a
            // leftover v catches values with more digits than components. With moduli {2, 3}, 12
            // passes, 13 fails on 3 ≥ 3 and 112 leaves v = 1. Negative values produce a negative
            // digit and fail.
            for (int i = moduli.Length - 1; i >= 0; i--)
            {
                int digit = v % radix;
                v /= radix;
                if (digit < 0 || digit >= moduli[i])
                    return false;
            }
            return v == 0;
        }

        public static int[] UnpackPerm(int packed, int degree)
        {
            // Expects packed to have degree decimal digits, which IsElement checks before Add and
            // Neg reach this.
            string s = packed.ToString(CultureInfo.InvariantCulture);
            int[] map = new int[degree];
            for (int i = 0; i < degree; i++)
                map[i] = s[i] - '0';
            return map;
        }

        public static int PackPerm(int[] map)
        {
            int p = 0;
            for (int i = 0; i < map.Length; i++)
                p = p * 10 + map[i];
            return p;
        }

        /// <summary>
        /// Composition <c>σ ∘ τ</c> with the explicit rule <c>(σ∘τ)(i) = σ(τ(i))</c>.
        /// Callers must pass <paramref name="leftSigma"/> as <c>σ</c> and <paramref name="rightTau"/> as <c>τ</c>.
        /// </summary>
        public static int ComposePerm(int leftSigma, int rightTau, int degree)
        {
            // The image of point i is σ(τ(i)), with 1-based points read from 0-based arrays.
            // Example: σ = 213 and τ = 132 give 231.
            int[] sigma = UnpackPerm(leftSigma, degree);
            int[] tau = UnpackPerm(rightTau, degree);
            int[] composed = new int[degree];
            for (int i = 1; i <= degree; i++)
            {
                int inner = tau[i - 1];
                composed[i - 1] = sigma[inner - 1];
            }
            return PackPerm(composed);
        }

        public static int InvertPerm(int packed, int degree)
        {
            // Each image position records its preimage, so 231 inverts to 312, and 231 ∘ 312 =
            // 123.
            int[] map = UnpackPerm(packed, degree);
            int[] inv = new int[degree];
            for (int i = 0; i < degree; i++)
            {
                int image = map[i];
                inv[image - 1] = i + 1;
            }
            return PackPerm(inv);
        }

        public static int AddDirectSum(int a, int b, int[] moduli)
        {
            int radix = DirectSumPackRadix(moduli);
            int[] da = UnpackDirectSumDigits(a, moduli.Length, radix);
            int[] db = UnpackDirectSumDigits(b, moduli.Length, radix);
            int[] dc = new int[moduli.Length];
            // Componentwise sum modulo each component; with moduli {2, 3}, 12 + 11 gives (0, 0),
            // which packs to 0.
            for (int i = 0; i < moduli.Length; i++)
                dc[i] = Mod(da[i] + db[i], moduli[i]);
            return PackDirectSumDigits(dc, radix);
        }

        public static int NegDirectSum(int a, int[] moduli)
        {
            int radix = DirectSumPackRadix(moduli);
            int[] da = UnpackDirectSumDigits(a, moduli.Length, radix);
            int[] dc = new int[moduli.Length];
            for (int i = 0; i < moduli.Length; i++)
                dc[i] = da[i] == 0 ? 0 : moduli[i] - da[i];
            return PackDirectSumDigits(dc, radix);
        }
    }

    public static class NumberSetOps
    {
        public static int? Combine(NumberSetSpec spec, int a, int b, NumberSetCombineKind kind)
        {
            // A missing spec yields null like an undefined operation, so callers handle both the
            // same way.
            if (spec == null)
                return null;
            // For subtraction and division the first operand becomes c, and the second is the
            // known operand.
            switch (kind)
            {
                case NumberSetCombineKind.Add:
                    return spec.Add(a, b);
                case NumberSetCombineKind.RightSubtract:
                    return spec.RightSubtract(a, b);
                case NumberSetCombineKind.LeftSubtract:
                    return spec.LeftSubtract(a, b);
                case NumberSetCombineKind.Multiply:
                    return spec.Multiply(a, b);
                case NumberSetCombineKind.RightDivide:
                    return spec.RightDivide(a, b);
                case NumberSetCombineKind.LeftDivide:
                    return spec.LeftDivide(a, b);
                default:
                    return null;
            }
        }

        public static bool IsDiagonalLink(HexagonUtil.LinkValueType link)
        {
            // The eight diagonal directions, single and '2' variants, count as diagonal; Up, Down,
            // Left, Right and their '2' variants do not.
            switch (link)
            {
                case HexagonUtil.LinkValueType.UpLeft:
                case HexagonUtil.LinkValueType.DownLeft:
                case HexagonUtil.LinkValueType.DownRight:
                case HexagonUtil.LinkValueType.UpRight:
                case HexagonUtil.LinkValueType.UpLeft2:
                case HexagonUtil.LinkValueType.DownLeft2:
                case HexagonUtil.LinkValueType.DownRight2:
                case HexagonUtil.LinkValueType.UpRight2:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Diagonal links use multiplication / division; orthogonal links use addition / subtraction.
        /// </summary>
        public static bool UsesProduct(HexagonUtil.LinkValueType link) => IsDiagonalLink(link);

        /// <summary>
        /// Map a link between two terms to the binary operation the geometry permits.
        /// </summary>
        public static NumberSetCombineKind KindFromLink(HexagonUtil.LinkValueType link)
        {
            // Each case group mixes orthogonal and diagonal directions, and diag picks the
            // additive or multiplicative member of that group's operation pair. UpLeft gives
            // Multiply, Left gives RightSubtract and Right2 gives LeftSubtract.
            bool diag = UsesProduct(link);
            switch (link)
            {
                case HexagonUtil.LinkValueType.Up:
                case HexagonUtil.LinkValueType.UpLeft:
                case HexagonUtil.LinkValueType.UpRight:
                case HexagonUtil.LinkValueType.Right:
                    return diag ? NumberSetCombineKind.Multiply : NumberSetCombineKind.Add;
                case HexagonUtil.LinkValueType.DownLeft:
                case HexagonUtil.LinkValueType.Down:
                case HexagonUtil.LinkValueType.DownRight:
                case HexagonUtil.LinkValueType.Left:
                    return diag ? NumberSetCombineKind.RightDivide : NumberSetCombineKind.RightSubtract;
                case HexagonUtil.LinkValueType.DownLeft2:
                case HexagonUtil.LinkValueType.Down2:
                case HexagonUtil.LinkValueType.DownRight2:
                case HexagonUtil.LinkValueType.Left2:
                    return diag ? NumberSetCombineKind.LeftDivide : NumberSetCombineKind.LeftSubtract;
                // The Up2 group resolves to the same left-sided operations as the Down2 group.
                case HexagonUtil.LinkValueType.Up2:
                case HexagonUtil.LinkValueType.UpLeft2:
                case HexagonUtil.LinkValueType.UpRight2:
                case HexagonUtil.LinkValueType.Right2:
                    return diag ? NumberSetCombineKind.LeftDivide : NumberSetCombineKind.LeftSubtract;
                default:
                    // Unlisted link values fall back to addition.
                    return NumberSetCombineKind.Add;
            }
        }

        /// <summary>True for the Up2 family of links (Up2, UpLeft2, UpRight2, Right2).</summary>
        public static bool IsUp2Family(HexagonUtil.LinkValueType link)
        {
            switch (link)
            {
                case HexagonUtil.LinkValueType.Up2:
                case HexagonUtil.LinkValueType.UpLeft2:
                case HexagonUtil.LinkValueType.UpRight2:
                case HexagonUtil.LinkValueType.Right2:
                    return true;
                default:
                    return false;
            }
        }
    }
}
