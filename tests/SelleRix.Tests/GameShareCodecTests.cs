/*
 * Checks that GameShareCodec turns game JSON into the g parameter and back, and checks the error
 * codes that TryDecodeToJson reports.
 */
using System;
using Assets.Scripts.Scenes.SelleRix;
using Xunit;

namespace SelleRix.Tests
{
    public class GameShareCodecTests
    {
        [Theory]
        [InlineData(1, false)]
        [InlineData(40, true)]
        public void EncodeDecodeRoundTrip(int sources, bool gzipped)
        {
            // Builds a game with the given number of identical sources. The test expects only the
            // 40-source JSON to encode with the H4sI prefix, and neither encoding to carry '='
            // padding.
            string json = "{\"t\":[[3,4,7]],\"s\":[" + string.Join(",", Array.ConvertAll(new int[sources], _ => "[1,2,3]")) + "]}";
            string g = GameShareCodec.EncodeJsonToGParam(json);
            Assert.Equal(gzipped, g.StartsWith("H4sI"));
            Assert.DoesNotContain('=', g);
            Assert.Equal(json, GameShareCodec.DecodeGParamToJson(g));
            // TryDecodeToJson accepts a full share URL, a "g=" fragment or the bare parameter
            // alike.
            foreach (string input in new[] { GameShareCodec.BuildShareUrl(json), "g=" + g, g })
            {
                Assert.True(GameShareCodec.TryDecodeToJson(input, out string back, out _));
                Assert.Equal(json, back);
            }
        }

        [Theory]
        [InlineData("https://games.example/arcoring/play/current?s=abc", "no_g_param")]
        [InlineData("g=W10", "invalid_decoded_json")]
        [InlineData("  ", "empty")]
        public void TryDecodeReportsErrors(string input, string error)
        {
            // On failure, json is null and err holds a short code.
            Assert.False(GameShareCodec.TryDecodeToJson(input, out string json, out string err));
            Assert.Null(json);
            Assert.Equal(error, err);
        }
    }
}
