/*
 * Pins the shapes MyJsonUtil.FromJson returns and checks that ToJson writes them back byte for
 * byte. Whole numbers come back as long, decimals as double, arrays as List<object> and objects as
 * Dictionary<string, object>; a date stays a plain string.
 */
using System.Collections.Generic;
using Assets.Scripts;
using Xunit;

namespace SelleRix.Tests
{
    public class MyJsonUtilTests
    {
        [Fact]
        public void FromJsonGivesMiniJsonShapesAndToJsonWritesThemBack()
        {
            var d = MyJsonUtil.FromJson("{\"a\":1,\"b\":2.5,\"c\":[true,null,\"x\"],\"d\":{\"e\":\"2027-01-01T00:00:00Z\"}}");
            Assert.IsType<long>(d["a"]);
            Assert.IsType<double>(d["b"]);
            var c = Assert.IsType<List<object>>(d["c"]);
            Assert.Equal(new object[] { true, null, "x" }, c.ToArray());
            Assert.Equal("2027-01-01T00:00:00Z", ((Dictionary<string, object>)d["d"])["e"]);
            // The round trip keeps key order and number forms: 1 stays "1", not "1.0".
            Assert.Equal("{\"a\":1,\"b\":2.5,\"c\":[true,null,\"x\"],\"d\":{\"e\":\"2027-01-01T00:00:00Z\"}}", MyJsonUtil.ToJson(d));
            Assert.Equal("\"q\\\"\"", MyJsonUtil.ToJson("q\""));
        }

        [Theory]
        [InlineData("[1,2]")]
        [InlineData("{\"a\":")]
        [InlineData("\"text\"")]
        [InlineData("")]
        public void FromJsonIsNullForNonObjects(string json)
        {
            // An array, a truncated object, a bare string and empty text all give null rather than
            // an exception.
            Assert.Null(MyJsonUtil.FromJson(json));
        }

        [Fact]
        public void Json2LstReadsTopLevelArrays()
        {
            Assert.Equal(2, MyJsonUtil.Json2Lst("[{},{}]").Count);
            // Json2Lst is the array counterpart: a top-level object gives null.
            Assert.Null(MyJsonUtil.Json2Lst("{}"));
        }
    }
}
