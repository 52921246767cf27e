/*
 * Tests NumberSet's parsing of set codes, the fallback code for the app, NumberSetOps.Combine on
 * two elements, and how elements of a set are formatted and parsed. Each data row states a result;
 * null marks refused input or an undefined result.
 */
using Assets.Scripts.Scenes.SelleRix;
using Xunit;

namespace SelleRix.Tests
{
    public class NumberSetTests
    {
        /// <summary>
        /// Parsing ignores case, surrounding blanks and an underscore before a number ("Z_12" gives
        /// "Z12"). Z17, Z1, P6 and Z2+Z17 are refused, as is Q, so out-of-range parts are refused
        /// even inside a sum.
        /// </summary>
        [Theory]
        [InlineData("z", "Z", NumberSetKind.Integers)]
        [InlineData(" N+0 ", "N+0", NumberSetKind.Integers)]
        [InlineData("Z_12", "Z12", NumberSetKind.Cyclic)]
        [InlineData("p4", "P4", NumberSetKind.Permutation)]
        [InlineData("z2+Z_3+z4", "Z2+Z3+Z4", NumberSetKind.DirectSum)]
        [InlineData("Z17", null, null)]
        [InlineData("Z1", null, null)]
        [InlineData("P6", null, null)]
        [InlineData("Z2+Z17", null, null)]
        [InlineData("Q", null, null)]
        public void ParsesCodes(string input, string code, NumberSetKind? kind)
        {
            Assert.Equal(code != null, NumberSet.TryParse(input, out NumberSetSpec spec));
            // On refusal spec is null, so the ?. reads give null, matching the rows' null code and
            // kind.
            Assert.Equal(code, spec?.Code);
            Assert.Equal(kind, spec?.Kind);
        }

        /// <summary>
        /// An unknown code and "P3" both fall back to "Z"; a valid cyclic code comes back
        /// normalized, "z_7" as "Z7".
        /// </summary>
        [Theory]
        [InlineData("P3", "Z")]
        [InlineData("z_7", "Z7")]
        [InlineData("bogus", "Z")]
        public void SanitizesCodeForApp(string code, string expected)
        {
            Assert.Equal(expected, NumberSet.SanitizeCodeForApp(code));
        }

        /// <summary>
        /// Worked rows: Z5 3+4 = 7 wraps to 2, 1-3 = -2 wraps to 3, 3·4 = 12 wraps to 2, and 2
        /// divided by 4 is 3 since 4·3 = 12 wraps to 2. In Z6, 2·1 and 2·4 both give 2, and the row
        /// expects null. In Z, 7/2 isn't whole and 65536·65536 = 4294967296 exceeds int, so both
        /// are null. N refuses 3-5 and any use of 0, while N+0 accepts 5-5 = 0. Z5 refuses 7 as an
        /// operand.
        /// </summary>
        [Theory]
        [InlineData("Z", 3, -5, NumberSetCombineKind.Add, -2)]
        [InlineData("Z", 3, 5, NumberSetCombineKind.RightSubtract, -2)]
        [InlineData("Z", 12, 4, NumberSetCombineKind.RightDivide, 3)]
        [InlineData("Z", 7, 2, NumberSetCombineKind.RightDivide, null)]
        [InlineData("Z", 0, 0, NumberSetCombineKind.LeftDivide, null)]
        [InlineData("Z", 65536, 65536, NumberSetCombineKind.Multiply, null)]
        [InlineData("N", 3, 5, NumberSetCombineKind.RightSubtract, null)]
        [InlineData("N", 0, 5, NumberSetCombineKind.Add, null)]
        [InlineData("N+0", 5, 5, NumberSetCombineKind.LeftSubtract, 0)]
        [InlineData("Z5", 3, 4, NumberSetCombineKind.Add, 2)]
        [InlineData("Z5", 1, 3, NumberSetCombineKind.RightSubtract, 3)]
        [InlineData("Z5", 3, 4, NumberSetCombineKind.Multiply, 2)]
        [InlineData("Z5", 2, 4, NumberSetCombineKind.RightDivide, 3)]
        [InlineData("Z6", 2, 2, NumberSetCombineKind.RightDivide, null)]
        [InlineData("Z5", 7, 1, NumberSetCombineKind.Add, null)]
        [InlineData("Z2+Z3", 12, 11, NumberSetCombineKind.Add, 0)]
        [InlineData("Z2+Z3", 12, 12, NumberSetCombineKind.Multiply, 11)]
        [InlineData("Z2+Z3", 11, 12, NumberSetCombineKind.RightSubtract, 2)]
        [InlineData("P3", 213, 132, NumberSetCombineKind.Add, 231)]
        [InlineData("P3", 213, 132, NumberSetCombineKind.Multiply, null)]
        public void Combines(string code, int a, int b, NumberSetCombineKind kind, int? expected)
        {
            Assert.True(NumberSet.TryParse(code, out NumberSetSpec spec));
            // Combine returns int?, so an undefined result is compared as null against the row,
            // not as an exception.
            Assert.Equal(expected, NumberSetOps.Combine(spec, a, b, kind));
        }

        /// <summary>
        /// Z12's 11 is written "b", and Z2+Z11's 26 is written "1a"; Z keeps its sign.
        /// </summary>
        [Theory]
        [InlineData("Z12", 11, "b")]
        [InlineData("Z7", 6, "6")]
        [InlineData("Z2+Z11", 26, "1a")]
        [InlineData("P3", 231, "231")]
        [InlineData("Z", -7, "-7")]
        public void FormatsAndParsesElements(string code, int value, string text)
        {
            Assert.True(NumberSet.TryParse(code, out NumberSetSpec spec));
            Assert.Equal(text, spec.Format(value));
            Assert.True(spec.TryParse(text, out int back));
            Assert.Equal(value, back);
        }

        /// <summary>
        /// Text one past a set's last element is refused, as "c" for Z12 and "7" for Z7; N refuses
        /// 0 while N+0 refuses only negatives like -1.
        /// </summary>
        [Theory]
        [InlineData("Z12", "c")]
        [InlineData("Z7", "7")]
        [InlineData("Z2+Z3", "13")]
        [InlineData("P3", "112")]
        [InlineData("N", "0")]
        [InlineData("N+0", "-1")]
        public void RejectsNonElements(string code, string text)
        {
            Assert.True(NumberSet.TryParse(code, out NumberSetSpec spec));
            Assert.False(spec.TryParse(text, out _));
        }
    }
}
