// Tests of the server client library (src/VCSLib) against the content server stand-in
// (stubs/ContentServer), which each test class run starts in-process on a free loopback port;
// also the stand-in's pages at the editor's help addresses.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Ralleria.VOCALOID.VCSLib;
using Xunit;

namespace Tests
{
    public class ContentServerFixture : IDisposable
    {
        public readonly string url;
        readonly ContentServer.Server server = new ContentServer.Server();

        public ContentServerFixture()
        {
            url = "http://127.0.0.1:" + FreePort() + "/";
            server.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServerData"), url);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port; the listener is stopped again so the
            // server can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Answers the next request with body, once, and points the server client at that answer.
        public static Thread ServeOnce(string body)
        {
            // The listener is started before the thread runs, so a request sent before GetContext
            // is reached is still queued and answered.
            string url = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var thread = new Thread(() => {
                var ctx = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                // Only one request is answered; any later request to this address finds nothing
                // listening.
                listener.Close();
            });
            thread.Start();
            // This changes the shared client until the next test constructor resets it. The
            // trailing slash is trimmed as in the other baseURL settings.
            VCSServerAPI.shared().baseURL = url.TrimEnd('/');
            return thread;
        }

        public void Dispose()
        {
            // The fixture is created once for the whole collection, so the server is stopped only
            // after its last test.
            server.Stop();
        }
    }

    // VCSServerAPI and VCSActivationAPI are shared instances: tests that point them at a server
    // belong to this collection so they do not run in parallel.
    [CollectionDefinition("VCS server")]
    public class VCSServerCollection : ICollectionFixture<ContentServerFixture> { }

    [Collection("VCS server")]
    public class VCSLibTests : IDisposable
    {
        readonly ContentServerFixture fx;
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "vcstest-" + Guid.NewGuid().ToString("N"));

        public VCSLibTests(ContentServerFixture fx)
        {
            this.fx = fx;
            VCSServerAPI.shared().baseURL = fx.url.TrimEnd('/');
            VCSActivationAPI.shared().baseURL = fx.url.TrimEnd('/');
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        static VCSContentDetailKey Key()
        {
            return new VCSContentDetailKey("SERIAL-1", "COMPONENT-1", "00:11:22:33:44:55");
        }

        [Fact]
        public void NewsIsPagedInTheAskedLanguage()
        {
            var service = new VCSNewsService { countPerPage = 2, lang = VCSLang.en };
            // Pages are numbered from 1. With 3 entries and 2 per page, page 1 holds 2 articles
            // and page 2 holds 1, giving pageCount 2.
            var first = service.getArticlces(1).Result;
            var second = service.getArticlces(2).Result;
            Assert.Equal(3, first.total_entries);
            Assert.Equal(2, service.pageCount);
            Assert.Equal(new[] { "New content", "Update" }, first.articles.Select(a => a.title));
            Assert.Equal(new[] { "Notice 1" }, second.articles.Select(a => a.title));
            Assert.Equal(new DateTime(2026, 10, 1, 10, 0, 0), second.articles[0].date);
        }

        [Fact]
        public void UpdateCheckComparesWithTheLatestVersion()
        {
            var res = VCSServerAPI.shared().sendAppVersionRequest(new VCSAppVersionParam("editor"));
            Assert.True(res.isSuccess && res.statusResponse.isSuccess);
            // 5.2.0 is older than the latest version, and 5.2.1 equals it, so only the first would
            // be offered an update.
            Assert.True(new VCSAppVersion(5, 2, 0).Less(res.version));
            var current = new VCSAppVersion(5, 2, 1);
            Assert.True(current.Equal(res.version));
            Assert.False(current.Less(res.version));
        }

        [Fact]
        public void ContentListIsFilteredByDrpAndSorted()
        {
            var all = VCSServerAPI.shared().sendContentRequest(new VCSContentParam { date_sort = true });
            // With date_sort the newer content 102 comes first. The list gives no file URL; only
            // the detail request does.
            Assert.Equal(new[] { 102, 101 }, all.contents.Select(c => c.id));
            Assert.Null(all.contents[0].file_url);

            var param = new VCSContentParam();
            param.drps.Add("SAMPLE-DRP-A");
            var one = VCSServerAPI.shared().sendContentRequest(param);
            Assert.Equal(1, one.total_entries);
            Assert.Equal("SAMPLE-DRP-A", one.contents.Single().products[0].drp);
        }

        [Fact]
        public void DetailGivesTheFileUrlAndMd5()
        {
            var res = VCSServerAPI.shared().sendContentDetailRequest(new VCSContentDetailParam(101, Key())).Result;
            Assert.True(res.isSuccess && res.statusResponse.isSuccess);
            // The file URL is absolute under the server address. An MD5 in hex is 32 characters.
            Assert.Equal(fx.url + "files/sample.zip", res.content.file_url);
            Assert.Equal(32, res.content.file_md5.Length);
        }

        [Fact]
        public void DetailWithoutSerialIsAClientError()
        {
            var res = VCSServerAPI.shared().sendContentDetailRequest(new VCSContentDetailParam(101, new VCSContentDetailKey())).Result;
            // isSuccess covers only the transport. The server's refusal shows in statusResponse,
            // and no content is returned with it.
            Assert.True(res.isSuccess);
            Assert.True(res.statusResponse.isClientError);
            Assert.Null(res.content);
        }

        [Fact]
        public void ContentZipInstallsWithoutItsRootFolder()
        {
            string zip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServerData", "files", "sample.zip");
            string dest = Path.Combine(temp, "Style");
            Assert.True(new VCSZip().UnzipSkipRoot(zip, dest));
            Assert.True(File.Exists(Path.Combine(dest, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "presets", "preset1.txt")));
        }

        // Entries "root/ok.txt" and "root/....//....//evil.txt" (stored).
        const string escapingZip = "UEsDBBQAAAAAABFUjV1H3dx5AgAAAAIAAAALAAAAcm9vdC9vay50eHRva1BLAwQUAAAAAAARVI1dUjH7jQQAAAAEAAAAGQAAAHJvb3QvLi4uLi8vLi4uLi8vZXZpbC50eHRldmlsUEsBAhQDFAAAAAAAEVSNXUfd3HkCAAAAAgAAAAsAAAAAAAAAAAAAAIABAAAAAHJvb3Qvb2sudHh0UEsBAhQDFAAAAAAAEVSNXVIx+40EAAAABAAAABkAAAAAAAAAAAAAAIABKwAAAHJvb3QvLi4uLi8vLi4uLi8vZXZpbC50eHRQSwUGAAAAAAIAAgCAAAAAZgAAAAAA";

        [Fact]
        public void ZipEntryLeavingTheFolderIsNotWritten()
        {
            string zip = Path.Combine(temp, "escape.zip");
            File.WriteAllBytes(zip, Convert.FromBase64String(escapingZip));
            // dest sits two folders below temp, so an entry that climbs out still lands inside
            // temp, where the search below would find it.
            string dest = Path.Combine(temp, "a", "b", "dest");
            new VCSZip().UnzipSkipRoot(zip, dest);
            Assert.True(File.Exists(Path.Combine(dest, "ok.txt")));
            Assert.Empty(Directory.GetFiles(temp, "evil.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public void ValidationIsRefused()
        {
            var product = new VCSValidationParamProduct { serialCode = "SERIAL-1" };
            product.componentIDs.Add("COMPONENT-1");
            var res = VCSActivationAPI.shared().sendValidateRequest(new VCSValidationParam(new List<VCSValidationParamProduct> { product }));
            // A refused validation gives no response, only an error with the HTTP code and a
            // message naming the serial.
            Assert.Null(res.response);
            Assert.Equal(403, res.errorResponse.errorCode);
            Assert.Contains("SERIAL-1", res.errorResponse.errorMessage);
        }

        [Fact]
        public void ServerNotRunningIsAFailure()
        {
            // Nothing listens on a freshly freed port, so the connection fails and the exception
            // is kept in the result.
            VCSServerAPI.shared().baseURL = "http://127.0.0.1:" + ContentServerFixture.FreePort();
            var res = VCSServerAPI.shared().sendContentRequest(new VCSContentParam());
            Assert.True(res.isFailure);
            Assert.NotNull(res.ex);
        }

        [Fact]
        public void ErrorStatusWithoutBodyIsAnHttpResponseException()
        {
            // An unknown path gives 404 with no JSON body, so the failure carries the HTTP status
            // instead of a parse error.
            VCSServerAPI.shared().baseURL = fx.url + "nowhere";
            var res = VCSServerAPI.shared().sendContentRequest(new VCSContentParam());
            Assert.True(res.isFailure);
            Assert.Equal(404, Assert.IsType<VCSHttpResponseException>(res.ex).statusCode);
        }

        [Fact]
        public void MalformedJsonIsAParseException()
        {
            // The JSON is cut off after "code", so parsing fails even though the status was 200.
            var reply = ContentServerFixture.ServeOnce("{\"status\": \"success\", \"code\": ");
            var res = VCSServerAPI.shared().sendContentRequest(new VCSContentParam());
            // Join waits until the answer is sent and the listener is closed, so the next test
            // does not meet it.
            reply.Join();
            Assert.True(res.isFailure);
            Assert.Equal(200, Assert.IsType<VCSJSONParseException>(res.ex).statusCode);
        }
    }
}
