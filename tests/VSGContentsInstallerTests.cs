// The content installer of the editor (src/VOCALOID5/VSGKit/VSGContentsInstaller.cs): its failure
// branches, against the content server stand-in. The success branch
// unzips into the Windows application-data folder and is not run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Puts this class in the same collection as VSGKitTests, so they share the
    /// ContentServerFixture and never run in parallel; that matters because both rewrite the
    /// baseURL of the shared VCSServerAPI instance.
    /// </summary>
    [Collection("VCS server")]
    public class VSGContentsInstallerTests : VSGContentsInstallerDelegate
    {
        readonly ContentServerFixture fx;
        /// <summary>
        /// Filled by contentsInstallDidComplete with one result per item, in install order; the
        /// tests read it only after install has been awaited.
        /// </summary>
        List<VSGInstallItem> done;

        public VSGContentsInstallerTests(ContentServerFixture fx)
        {
            this.fx = fx;
            // fx.url ends in a slash, as the fx.url + "files/..." paths show, and the base URL is
            // set without it.
            VCSServerAPI.shared().baseURL = fx.url.TrimEnd('/');
        }

        /// <summary>
        /// Progress is not checked by these tests.
        /// </summary>
        void VSGContentsInstallerDelegate.contentsInstallProgressNotification(VSGContentsInstaller presenter, float progress) { }

        void VSGContentsInstallerDelegate.contentsInstallDidComplete(VSGContentsInstaller presenter, List<VSGInstallItem> items)
        {
            done = items;
        }

        VCSContentDetailKey VSGContentsInstallerDelegate.contentsInstallGetDetailKey(string drp)
        {
            // Content 102's product has a key without a serial code, which the server refuses.
            return drp == "SAMPLE-DRP-A" ? new VCSContentDetailKey("SERIAL-1", "COMPONENT-1", "") : new VCSContentDetailKey("", "COMPONENT-2", "");
        }

        // Both sample contents, as the content list gives them.
        static List<VCSContentDetail> Contents()
        {
            // The content list is requested with default parameters.
            return VCSServerAPI.shared().sendContentRequest(new VCSContentParam()).contents;
        }

        // Answers the next detail request with the stand-in's file at fileUrl and the given MD5.
        static Thread ServeDetail(string fileUrl, string md5)
        {
            return ContentServerFixture.ServeOnce("{\"status\":\"success\",\"code\":\"200000\",\"message\":\"OK\",\"content\":{\"id\":101,"
                + "\"tags\":[\"SingingSkill\"],\"file_url\":\"" + fileUrl + "\",\"file_md5\":\"" + md5 + "\"}}");
        }

        [Fact]
        public async Task BadMd5FailsTheItemAndSkipsTheRest()
        {
            var contents = Contents();
            // Thirty-two zeros are a well-formed MD5 hex string that sample.zip does not match, so
            // the download succeeds and the hash check fails.
            var server = ServeDetail(fx.url + "files/sample.zip", new string('0', 32));
            await new VSGContentsInstaller(this).install(contents);
            server.Join();

            Assert.Equal(VSGInstallStatus.eVSGInstallStatus.failed, done[0].status.value);
            Assert.Equal("invalid hash", done[0].status.reason.message);
            // Once the first item fails, the second is marked skipped rather than tried.
            Assert.Equal(VSGInstallStatus.eVSGInstallStatus.skipped, done[1].status.value);
            // The download lands in the temp folder as sample.zip; File.Delete does not throw if
            // it is already gone.
            File.Delete(Path.Combine(Path.GetTempPath(), "sample.zip"));
        }

        [Fact]
        public async Task DownloadErrorIsAnApiFailureWithItsStatusCode()
        {
            // Only content 102 is taken, and its drp is changed so contentsInstallGetDetailKey
            // gives the key with a serial. The detail request therefore passes, and the download
            // of missing.zip fails.
            var contents = Contents().GetRange(1, 1);
            contents[0].products[0].drp = "SAMPLE-DRP-A";
            var server = ServeDetail(fx.url + "files/missing.zip", new string('0', 32));
            await new VSGContentsInstaller(this).install(contents);
            server.Join();

            var reason = Assert.Single(done).status.reason;
            Assert.Equal(VSGFailReason.eVSGFailReason.api, reason.value);
            // For a download failure the message is the HTTP status as text, "404"; for a refused
            // detail request it is the server's code, as in the next test.
            Assert.Equal("404", reason.message);
        }

        [Fact]
        public async Task DetailRefusedWithoutASerialIsAnApiFailure()
        {
            await new VSGContentsInstaller(this).install(Contents().GetRange(1, 1));

            var reason = Assert.Single(done).status.reason;
            Assert.Equal(VSGFailReason.eVSGFailReason.api, reason.value);
            Assert.Equal("400000", reason.message);
        }
    }
}
