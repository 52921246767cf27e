/*
 * Tests NumberRepresentation by its codes: formatting and parsing must round-trip, text outside a
 * code's digits or range must be refused, typed input is cleaned before it is committed, and the
 * codes offered for a set of values are filtered.
 */
using System;
using Assets.Scripts.Scenes.SelleRix;
using Xunit;

namespace SelleRix.Tests
{
    public class NumberRepresentationTests
    {
        /// <summary>
        /// Each row is checked both ways: Format(value) must give the text, and TryParse(text) must
        /// give the value back.
        /// </summary>
        [Theory]
        [InlineData("10", -42, "-42")]
        [InlineData("2", -5, "-101")]
        [InlineData("16", 255, "ff")]
        [InlineData("4", 4095, "333333")]
        [InlineData("2C6", -1, "111111")]
        [InlineData("4C4", -128, "2000")]
        [InlineData("8C4", -2048, "4000")]
        [InlineData("8C3S", -1, "377")]
        [InlineData("16C2", -2, "fe")]
        [InlineData("16C2", 5, "5")]
        public void FormatAndParseRoundTrip(string code, int value, string text)
        {
            var spec = NumberRepresentation.Get(code);
            Assert.Equal(text, spec.Format(value));
            Assert.True(spec.TryParse(text, out int back));
            Assert.Equal(value, back);
        }

        /// <summary>
        /// Cases: "-0" and "+5" are refused in base 10, as is "1000000"; "2" isn't a digit of code
        /// "2"; "2C6" refuses seven digits although "111111" is accepted; "16C2" takes no minus
        /// sign, as its negatives are written with digits only ("fe" for -2).
        /// </summary>
        [Theory]
        [InlineData("10", "-0")]
        [InlineData("10", "+5")]
        [InlineData("10", "1000000")]
        [InlineData("2", "2")]
        [InlineData("2C6", "1111111")]
        [InlineData("8C3S", "400")]
        [InlineData("16C2", "-1")]
        public void ParseRejectsInvalidText(string code, string text)
        {
            Assert.False(NumberRepresentation.Get(code).TryParse(text, out _));
        }

        [Fact]
        public void FormatOutOfRangeThrows()
        {
            // Formatting refuses a value the code can't show: "2C6" rejects 32 with an exception,
            // while TryParse reports refusal through its result.
            Assert.Throws<ArgumentOutOfRangeException>(() => NumberRepresentation.Get("2C6").Format(32));
        }

        /// <summary>
        /// Rows: leading zeros are dropped ("007" to "7"); with minus allowed, a minus typed
        /// anywhere moves to the front ("1-2" to "-12"), otherwise it is dropped; a lone minus
        /// leaves empty text; for "16C2", "AbZc" gives "ab".
        /// </summary>
        [Theory]
        [InlineData("10", "007", true, "7")]
        [InlineData("10", "1-2", true, "-12")]
        [InlineData("10", "1-2", false, "12")]
        [InlineData("10", "-", true, "")]
        [InlineData("16C2", "AbZc", false, "ab")]
        public void CommitTypingSanitizes(string code, string typed, bool allowMinus, string expected)
        {
            Assert.Equal(expected, NumberRepresentation.Get(code).CommitTyping(typed, allowMinus));
        }

        [Fact]
        public void CompatibleCodesFilterByRangeAndKeepForcedCode()
        {
            // With complement codes excluded, the plain codes remain, all of which can show 100
            // and -3; the forced "2" stays in the list, and the result starts with "10".
            var codes = NumberRepresentation.GetCodesCompatibleWith(new[] { 100, -3 }, "2", excludeComplements: true);
            Assert.Equal(new[] { "10", "2", "4", "8", "16" }, codes);
        }
    }
}
