// Content download path of the editor that runs without WPF: the content list service,
// the download API and the MD5 check, against the content server stand-in.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Ralleria.VOCALOID.VCSLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the ContentServerFixture with VSGContentsInstallerTests and runs serially with it,
    /// since both classes set the shared base URL.
    /// </summary>
    [Collection("VCS server")]
    public class VSGKitTests : IDisposable
    {
        readonly ContentServerFixture fx;
        /// <summary>
        /// The Guid gives each test instance its own folder, which Dispose deletes with all its
        /// contents.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "vsgtest-" + Guid.NewGuid().ToString("N"));

        public VSGKitTests(ContentServerFixture fx)
        {
            this.fx = fx;
            VCSServerAPI.shared().baseURL = fx.url.TrimEnd('/');
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        [Fact]
        public void ContentsServiceListsTheContentsOfTheActivatedProducts()
        {
            // Only SAMPLE-DRP-B is activated, so the list holds just content 102.
            var service = new VCSContentsService { countPerPage = 50 };
            service.drps.Add("SAMPLE-DRP-B");
            Assert.True(service.getDataFromServer());
            Assert.Equal(102, Assert.Single(service.products).id);
        }

        [Fact]
        public void ContentsServiceFailsWhenTheServerIsDown()
        {
            // FreePort gives a port that nothing listens on, so the request fails. The next test's
            // constructor sets the base URL back.
            VCSServerAPI.shared().baseURL = "http://127.0.0.1:" + ContentServerFixture.FreePort();
            var service = new VCSContentsService();
            Assert.False(service.getDataFromServer());
            // A failed fetch leaves products empty rather than partly filled.
            Assert.Empty(service.products);
        }

        [Fact]
        public async Task DownloadedFileMatchesTheMd5OfItsDetail()
        {
            // Content 101 is requested with the key that has a serial, so the server returns its
            // file URL and MD5.
            var content = (await VCSServerAPI.shared().sendContentDetailRequest(new VCSContentDetailParam(101, new VCSContentDetailKey("SERIAL-1", "COMPONENT-1", "")))).content;
            float last = 0;
            // The progress callback keeps the last rate it is given; a finished download ends at
            // 1.
            var result = await VCSDownloadAPI.shared().StartDownload(content.file_url, temp, rate => last = rate);

            Assert.Equal(Path.Combine(temp, "sample.zip"), result.fullpath);
            Assert.Equal(1f, last);
            var md5 = MD5.Create();
            md5.ComputeWithFile(result.fullpath);
            // The hex string of the downloaded file's hash must equal the detail's file_md5.
            Assert.Equal(content.file_md5, md5.HexString());
        }

        [Fact]
        public async Task DownloadOfAMissingFileThrowsItsStatusCode()
        {
            // A missing file comes back as a status-code exception rather than a result.
            var status = await Assert.ThrowsAsync<VCSDownloadAPI.VCSFailStatusCodeException>(() => VCSDownloadAPI.shared().StartDownload(fx.url + "files/missing.zip", temp, null));
            Assert.Equal(404, status.statusCode);
            Assert.True(status.isClientError());
            // A failed download leaves no file behind in the target folder.
            Assert.Empty(Directory.GetFiles(temp));
        }
    }
}
