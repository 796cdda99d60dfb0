using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace BelviNia.EvviTec.EvroNex.Tests
{
    /// <summary>
    /// Starts the AdServer stand-in on a free port with a copy of its folder, points http_proxy at
    /// it and logs in once, as a game would.
    /// </summary>
    public class SdkFixture : IDisposable
    {
        public static readonly string www = Path.Combine(AppContext.BaseDirectory, "www");
        /// <summary>
        /// A Guid keeps each fixture's copy apart from any other run's.
        /// </summary>
        public readonly string folder = Path.Combine(Path.GetTempPath(), "evronex-" + Guid.NewGuid());
        public readonly AdServer.AdServer server;
        public readonly StringWriter log = new StringWriter();

        public SdkFixture()
        {
            foreach (string file in Directory.GetFiles(www, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(www, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Binding port 0 lets the OS pick a free port; the probe is then stopped so the
            // AdServer can listen on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new AdServer.AdServer(port, folder);
            server.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            // Synchronized because the server thread also writes to the console while tests run.
            Console.SetOut(TextWriter.Synchronized(log));
            TJMain.Instance.Init("g1");
            PlayerLoop.Run();
        }

        public void Dispose()
        {
            // Only the copied folder is removed; the server's background thread ends with the
            // process.
            Directory.Delete(folder, true);
        }
    }

    public class TJMainTests : IClassFixture<SdkFixture>
    {
        private SdkFixture sdk;
        /// <summary>
        /// Every test uses the one instance, so ad lists, shown indexes and login state carry over
        /// between tests, and the constructor below puts the lists back.
        /// </summary>
        private TJMain main = TJMain.Instance;
        private int mark;

        // Each test starts from the shipped ad lists.
        public TJMainTests(SdkFixture sdk)
        {
            this.sdk = sdk;
            // Other tests delete or replace these files, so both are rewritten from the shipped
            // copy first.
            Serve("api/promo/icon", File.ReadAllText(Path.Combine(SdkFixture.www, "api/promo/icon")));
            Serve("api/promo/inters", File.ReadAllText(Path.Combine(SdkFixture.www, "api/promo/inters")));
            main.FreshAdData(ADTYPE.icon);
            main.FreshAdData(ADTYPE.insert);
            PlayerLoop.Run();
            // The shown index outlives a reload.
            while (main.GetIconData().id != "101")
                main.FreshIcon();
            // Inserts are rotated the same way, so each test starts on 101 and 201.
            while (main.GetInsertData().id != "201")
                main.FreshInsert();
            // Requests before this mark, including those of earlier tests, are left out of Events.
            mark = Requests(0).Count;
        }

        private void Serve(string path, string text)
        {
            File.WriteAllText(Path.Combine(sdk.folder, path), text);
        }

        private List<string> Requests(int from)
        {
            lock (sdk.server.requests)
            {
                // The copy is taken under the lock because the server thread appends to the list
                // while tests read it.
                return sdk.server.requests.GetRange(from, sdk.server.requests.Count - from);
            }
        }

        private List<string> Events()
        {
            List<string> events = new List<string>();
            foreach (string line in Requests(mark))
            {
                // The trailing space anchors the match to the end of the event URL, where AdServer
                // appends the POST body; the body is parsed from its first brace, so a body whose
                // "what" is "g1|广告关闭" adds g1|广告关闭.
                if (line.StartsWith("POST ") && line.Contains("/receive/rest/event "))
                    events.Add(((Dictionary<string, object>)TJJson.Deserialize(line.Substring(line.IndexOf('{'))))["what"].ToString());
            }
            return events;
        }

        private int Count(List<string> lines, string part)
        {
            return lines.FindAll(line => line.Contains(part)).Count;
        }

        [Fact]
        public void LogInPostsAnalyticsAndInstallOnce()
        {
            // A second login after the mark is expected to post config, startup, register,
            // loggedin and the heartbeat once each, and no install.
            main.Init("g1");
            TJAnalysis.Heartbeat();
            PlayerLoop.Run();

            List<string> requests = Requests(mark);
            Assert.Equal(1, Count(requests, "/api/config/?appid=g1&version=1.0.1"));
            Assert.Equal(1, Count(requests, "/receive/rest/startup {"));
            Assert.Equal(1, Count(requests, "/receive/rest/register {"));
            Assert.Equal(1, Count(requests, "/receive/rest/loggedin {"));
            Assert.Equal(1, Count(requests, "/receive/rest/heartbeat {"));
            Assert.Equal(0, Count(requests, "/receive/rest/install"));
            // Counting from request 0 takes in the fixture's login too, so install must have been
            // posted once over both logins.
            Assert.Equal(1, Count(Requests(0), "/receive/rest/install {"));
            Assert.Contains("g1|服务器连接成功", Events());
            Assert.Contains("com.location.Main.init(g1)", sdk.log.ToString());
        }

        [Fact]
        public void IconsAndInsertsLoadWithImagesAndTakeTurns()
        {
            Assert.True(main.isIconReady());
            Assert.Equal(2, main.GetIconCount());
            // Each item's sprite size is checked along with its id, so an item holding the wrong
            // image shows up.
            Assert.Equal(64, main.GetIconData().iconSprite.rect.width);
            main.FreshIcon();
            Assert.Equal("102", main.GetIconData().id);
            Assert.Equal(32, main.GetIconData().iconSprite.rect.width);
            main.FreshIcon();
            Assert.Equal("101", main.GetIconData().id);

            Assert.True(main.isInsertReady());
            Assert.Equal(2, main.GetInsertCount());
            Assert.Equal(128, main.GetInsertData().insertSprite_portrait.rect.height);
            main.FreshInsert();
            Assert.Equal("202", main.GetInsertData().id);
            Assert.Equal(72, main.GetInsertData().insertSprite_portrait.rect.height);
            main.FreshInsert();
            Assert.Equal("201", main.GetInsertData().id);
            // The packages of item 202 reach the Java side as id, title and package name.
            Assert.Contains("com.tjad.Main.addPackages(202, 赛车大师, com.adserver.racing)", sdk.log.ToString());

            // The second icon is shown when a shorter list comes: the first one is shown instead.
            main.FreshIcon();
            Serve("api/promo/icon", "[" + TJJson.Serialize(new Dictionary<string, object> {
                { "id", 103 }, { "title", "新图标" }, { "enable", "on" }, { "appTitle", "" }, { "appDescription", "" },
                { "appCtatext", "" }, { "clickUrl", "" }, { "iconPicUrl", "http://image.adserver.example/promo1.png" },
                { "portraitPicUrl", "" }, { "landscapePicUrl", "" }, { "videoUrl", "" }, { "urlType", "h5" }, { "packages", "" } }) + "]");
            main.FreshAdData(ADTYPE.icon);
            PlayerLoop.Run();
            Assert.Equal("103", main.GetIconData().id);
            Assert.Equal(1, main.GetIconCount());
            Assert.Equal(48, main.GetIconData().iconSprite.rect.width);
        }

        [Fact]
        public void ShowAndClickPostEventsAndOpenLinks()
        {
            main.ShowIconEvent();
            main.OpenIconUrl();
            main.FreshIcon();
            // After FreshIcon the explicit item is 102, whose link leads to a download rather than
            // a page, as the log checks below show.
            main.OpenIconUrl(main.GetIconData());
            main.ShowInsertEvent();
            main.OpenInsertUrl();
            main.FreshInsert();
            main.OpenInsertUrl(main.GetInsertData());
            main.OnADEvent("广告关闭");
            PlayerLoop.Run();

            List<string> events = Events();
            Assert.Contains("g1|ID:101|星空跑酷|展示图标", events);
            Assert.Contains("g1|ID:201|海岛农场|展示插屏", events);
            Assert.Contains("g1|ID:101|星空跑酷|打开图标连接", events);
            Assert.Contains("g1|ID:102|方块消除|下载图标文件", events);
            Assert.Contains("g1|ID:201|海岛农场|打开插屏连接", events);
            Assert.Contains("g1|ID:202|赛车大师|下载插屏文件", events);
            // Each open, whether page or download, also posts a click event, which gives two per
            // kind.
            Assert.Equal(2, Count(events, "|点击图标"));
            Assert.Equal(2, Count(events, "|点击插屏"));
            Assert.Contains("g1|广告关闭", events);
            string log = sdk.log.ToString();
            Assert.Contains("com.tjad.Main.openUrl(101, 星空跑酷, http://www.adserver.example/h5/101)", log);
            Assert.Contains("com.tjad.Main.downloadFile(102, 方块消除, http://www.adserver.example/app/102.apk)", log);
            Assert.Contains("com.tjad.Main.openUrl(201, 海岛农场, http://www.adserver.example/h5/201)", log);
            Assert.Contains("com.tjad.Main.downloadFile(202, 赛车大师, http://www.adserver.example/app/202.apk)", log);
        }

        [Fact]
        public void FailedIconListGivesDefaultIconAndBadListKeepsOldOne()
        {
            File.Delete(Path.Combine(sdk.folder, "api/promo/icon"));
            // A non-JSON body makes TJJson throw; the test expects one parse-failure event and the
            // two earlier inserts kept.
            Serve("api/promo/inters", "<html>502 Bad Gateway</html>");
            main.FreshAdData(ADTYPE.icon);
            main.FreshAdData(ADTYPE.insert);
            PlayerLoop.Run();

            Assert.Equal("17", main.GetIconData().id);
            Assert.Equal(16, main.GetIconData().iconSprite.rect.width);
            Assert.Contains("g1|请求数据失败: 404 Not Found", Events());
            Assert.Single(Events().FindAll(evt => evt.StartsWith("g1|解析数据失败: ")));
            Assert.True(main.isInsertReady());
            Assert.Equal(2, main.GetInsertCount());
        }

        [Fact]
        public void PromosWithImagesAreReadyAndOthersAreNot()
        {
            // The "on" promo lists two image links split by ';', hence two textures; "off" has
            // state off and is expected not to be ready.
            main.OnPromoEvent("[{\"promoName\": \"on\", \"promoLink\": \"http://www.adserver.example/promo/on\", \"promoState\": \"on\","
                + " \"promoImgLinks\": \"http://image.adserver.example/promo1.png;http://image.adserver.example/promo2.png\"},"
                + " {\"promoName\": \"off\", \"promoLink\": \"\", \"promoState\": \"off\", \"promoImgLinks\": \"http://image.adserver.example/promo3.png\"}]");
            PlayerLoop.Run();

            Assert.True(main.isPromoReady("on"));
            TJPromoDataItem promo = main.GetPromoData("on");
            Assert.Equal(2, promo.texture2DList.Count);
            Assert.Equal(48, promo.sprite.rect.height);
            Assert.False(main.isPromoReady("off"));
            Assert.Null(main.GetPromoData("off"));
            Assert.False(main.isPromoReady("none"));
            Assert.Null(main.GetPromoData("none"));

            main.ShowPromoEvent("on");
            main.ClickPromoEvent("on");
            // A name with no promo is expected to post nothing, so only two events follow the
            // mark.
            main.ShowPromoEvent("none");
            main.OpenUrl(promo.promoLink);
            PlayerLoop.Run();
            Assert.Equal(1, Count(Events(), "|on|展示推广图标"));
            Assert.Equal(1, Count(Events(), "|on|点击推广图标"));
            Assert.Equal(2, Events().Count);
            // OpenUrl with only a link reaches the Java side with id -1 and a fixed title.
            Assert.Contains("com.tjad.Main.openUrl(-1, 无内容, http://www.adserver.example/promo/on)", sdk.log.ToString());
        }
    }
}
