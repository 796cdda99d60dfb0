/*
 * Checks TJJson on the shapes the SDK meets: an ad list with a number, escaped and Unicode text,
 * booleans and null; an analytics payload that must survive a write and a read; and text that is
 * not JSON.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace BelviNia.EvviTec.EvroNex.Tests
{
    public class TJJsonTests
    {
        [Fact]
        public void ReadsAdList()
        {
            List<object> list = TJJson.Deserialize("[\n{\n\"id\": 17,\n\"title\": \"推啊\\n\\\"互动\\\"\\u5e7f\\u544a\",\n\"enable\": \"on\",\n\"rate\": 0.5,\n\"top\": false,\n\"videoUrl\": null\n}\n]") as List<object>;
            Dictionary<string, object> item = list[0] as Dictionary<string, object>;

            Assert.Single(list);
            // The id reads back as the long 17, so it is compared through ToString.
            Assert.Equal("17", item["id"].ToString());
            Assert.Equal("推啊\n\"互动\"广告", item["title"]);
            Assert.Equal("on", item["enable"]);
            Assert.Equal(0.5, item["rate"]);
            Assert.Equal(false, item["top"]);
            Assert.Null(item["videoUrl"]);
        }

        [Fact]
        public void WritesAnalyticsPayloadThatReadsBack()
        {
            Dictionary<string, object> context = new Dictionary<string, object> { { "deviceid", "d\\1" } };
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                { "appid", "key" }, { "what", "g1|ID:17|\"推啊\"|展示图标" }, { "context", context },
                { "list", new List<object> { 1L, 2.5, true, null } }
            };

            // Assert.Equal compares the nested dictionaries and lists by content. The list holds
            // 1L rather than 1 because numbers read back as long, and an int would not equal them.
            Assert.Equal(info, TJJson.Deserialize(TJJson.Serialize(info)));
        }

        [Fact]
        public void TextThatIsNotJsonThrows()
        {
            Assert.ThrowsAny<Exception>(() => TJJson.Deserialize("<html>404 Not Found</html>"));
        }
    }
}
