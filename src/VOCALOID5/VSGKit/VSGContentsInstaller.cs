/*
 * Installs a batch of content items one at a time. For each item it gets the content detail from
 * the server using a key supplied by the delegate, downloads the file to the temp folder, checks
 * its MD5 against the server's value, and unzips it under the application-data VOCALOID5 folder.
 * Each stage awaits the next, and the last stage calls _installNextItem again, so the batch runs
 * as a chain of awaited calls rather than as a plain loop. A failure at any stage stops the batch,
 * and the items still queued are marked skipped. _done_items collects the finished items in
 * processing order and drives the progress fraction reported to the delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Linq;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// All run state lives in fields, and _cur_item is the item that every later stage reads and
    /// updates, so one install run should finish before install is called again.
    /// </summary>
    public class VSGContentsInstaller
    {
        /// <summary>
        /// May be null; each delegate call checks for that first.
        /// </summary>
        VSGContentsInstallerDelegate _d;
        VCSServerAPI                 _api   = VCSServerAPI.shared();
        VCSDownloadAPI               _dlapi = VCSDownloadAPI.shared();

        string singingSkillPath() {return _appDataPath + _kSingingSkillPath;}
        string otherPath(){return _appDataPath + _kOtherPath;}
        string _temporaryPath {get {return Path.GetTempPath();}}
        string _appDataPath {get {return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);}}

        /// <summary>
        /// Queue of items still to process, consumed from the front; _done_items receives each item
        /// once it has a final status.
        /// </summary>
        List<VSGInstallItem> _items = new List<VSGInstallItem>();
        List<VSGInstallItem> _done_items = new List<VSGInstallItem>();
        VSGInstallItem _cur_item;
        /// <summary>
        /// Fixed at the start of a run and used as the denominator for overall progress.
        /// </summary>
        int _items_count;
        /// <summary>
        /// Both paths begin with a separator because they are appended directly to the
        /// application-data folder path.
        /// </summary>
        string _kSingingSkillPath = @"\VOCALOID5\MIDIEffect\";
        string _kOtherPath = @"\VOCALOID5\";
        bool _cancelled;

        public VSGContentsInstaller (VSGContentsInstallerDelegate d)
        {
            _d = d;
        }

        /// <summary>
        /// Resets the per-run state and awaits the whole chain. An empty list goes straight to the
        /// completion callback with an empty result list.
        /// </summary>
        public async Task install (List<VCSContentDetail> products)
        {
            _cancelled = false;
            _items = products.Select(detail => new VSGInstallItem(detail)).ToList();
            _done_items.Clear();
            _items_count = _items.Count ();

            // true is passed so that the run is not marked cancelled before the first item.
            await _installNextItem (true);
        }

        /// <summary>
        /// Tries each product's drp in order and returns the first key the delegate can build;
        /// returns null when there is no delegate or no drp matches.
        /// </summary>
        VCSContentDetailKey _detailKey(VSGInstallItem item)
        {
            if (item == null || item.detail == null)
                return null;

            foreach (var product in item.detail.products) {
                if (product.drp != null && _d != null) {
                    var key = _d.contentsInstallGetDetailKey(product.drp);
                    if (key != null)
                        return key;
                }
            }
            return null;
        }

        /// <summary>
        /// Setting the flag stops _installNextItem from starting another item, and the remaining
        /// items are then marked skipped; repeated calls do nothing more.
        /// </summary>
        public void cancel ()
        {
            if (_cancelled == false) {
                _cancelled = true;
                _dlapi.CancelDownload ();
            }
        }

        async Task _installNextItem (bool prevResult)
        {
            // A false result from the previous stage stops the batch, so a single failure skips
            // every later item.
            if (prevResult == false)
                _cancelled = true;

            // The body always returns after one item, so this loop runs at most once per call;
            // later items are reached through the recursive calls made by the later stages.
            while (_items.Count() > 0 && _cancelled == false)
            {
                var item = _items.First ();
                _cur_item = item;
                _items.RemoveAt (0);

                var key = _detailKey (_cur_item);
                VSGFailReason reason;
                if (key != null) {

                    var param    = new VCSContentDetailParam(item.detail.id, key);
                    var response = await _api.sendContentDetailRequest (param);
                    var result = response;
                    if (result.isSuccess) {
                        // The request itself succeeded; the status response decides between
                        // continuing, a network failure when it is missing, and an api (client
                        // error) or server failure keyed by status code.
                        if (result.statusResponse != null && result.statusResponse.isSuccess) {
                            _cur_item.content = result.content;
                            // The rest of this item, and every following item, is handled inside
                            // this awaited chain.
                            await _downloadContentFile ();
                            return;
                        }else if (result.statusResponse == null) {
                            reason = new VSGFailReason(VSGFailReason.eVSGFailReason.network, "statusResponse is null");
                        }else {
                            string statusCode = string.Format ("{0}", result.statusResponse.code);
                            if (result.statusResponse.isClientError) {
                                reason = new VSGFailReason(VSGFailReason.eVSGFailReason.api, statusCode);
                            }else {
                                reason = new VSGFailReason(VSGFailReason.eVSGFailReason.server, statusCode);
                            }
                        }
                    }else {
                        reason = new VSGFailReason(VSGFailReason.eVSGFailReason.network, result.ex.ToString());
                    }
                }else {
                    reason = new VSGFailReason(VSGFailReason.eVSGFailReason.other, "key not found");
                }
                _cur_item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.failed, reason);
                _done_items.Add (_cur_item);
                // Passing false marks the run cancelled, so the queued items fall through to the
                // skip loop.
                await _installNextItem (false);
                return;
            }
            // skip rest
            while (_items.Count() > 0)
            {
                var item = _items.First ();
                var reason = new VSGFailReason(VSGFailReason.eVSGFailReason.other, "skipped");
                item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.skipped, reason);
                _done_items.Add (item);
                _items.RemoveAt (0);
            }
            // The delegate gets the complete result list at the end of the run, including skipped
            // items.
            if (_d != null) {
                _d.contentsInstallDidComplete (this, _done_items);
            }
        }

        async Task _downloadContentFile ()
        {
            // Archives go to the system temp folder and are deleted after the unzip attempt.
            string dirpath = _temporaryPath;

            try {
                if (_cur_item.content != null && _cur_item.content.file_url != null) {
                    var result = await _dlapi.StartDownload (_cur_item.content.file_url, dirpath, (progressRate) => {
                        // Downloading counts as the first half of each item. With 1 item done, 4
                        // in total and progressRate 0.5, the result is (1 + 0.25) / 4 = 0.3125.
                        float progress = (float)(_done_items.Count() + progressRate / 2) / _items_count;
                        if (_d != null) {
                            _d.contentsInstallProgressNotification (this, progress);
                        }
                    });
                    await downloadDidFinish (_dlapi, result.fullpath, null);
                }else {
                    await downloadDidFinish (_dlapi, null, new VSGFileUrlNilException());
                }
            } catch (Exception ex) {
                await downloadDidFinish (_dlapi, null, ex);
            }
        }

        async Task downloadDidFinish (VCSDownloadAPI api, string path, Exception ex)
        {
            bool complete = (ex == null);
            if (path != null && complete) {
                await _confirmMD5 (path);
            }else {
                VSGFailReason reason;
                // Status-code failures are split into api for client errors and server for the
                // rest; every other exception is recorded as other with its text.
                if (ex is VCSDownloadAPI.VCSFailStatusCodeException) {
                    var err = (VCSDownloadAPI.VCSFailStatusCodeException)ex;
                    string statusCode = string.Format ("{0}", err.statusCode);
                    if (err.isClientError ()) {
                        reason = new VSGFailReason(VSGFailReason.eVSGFailReason.api, statusCode);
                    }else {
                        reason = new VSGFailReason(VSGFailReason.eVSGFailReason.server, statusCode);
                    }
                }else {
                    reason = new VSGFailReason(VSGFailReason.eVSGFailReason.other, ex.ToString ());
                }
                _cur_item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.failed, reason);
                _done_items.Add (_cur_item);
                await _installNextItem (false);
            }
        }

        async Task _confirmMD5 (String path)
        {
            var md5 = MD5.Create ();
            // Hashing runs on the thread pool so the large file read does not block the caller's
            // thread.
            await Task.Run(()=>{
                md5.ComputeWithFile(path);
            });

            bool result = false;
            // Plain string equality, so the server's value must match the HexString output
            // exactly; missing content or a missing hash counts as a mismatch.
            if (_cur_item.content != null && _cur_item.content.file_md5 != null && _cur_item.content.file_md5 == md5.HexString()) {
                result = true;
            }
            if (result) {
                await _unzipContent (path);
            }else {
                var reason = new VSGFailReason(VSGFailReason.eVSGFailReason.other, "invalid hash");
                _cur_item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.failed, reason);
                _done_items.Add (_cur_item);
                await _installNextItem(false);
            }
        }

        async Task _unzipContent (String path)
        {
            bool result = false;
            // Only the first tag selects the destination. With no tags, result stays false and the
            // item fails as "unzip failed".
            if (_cur_item.content != null && _cur_item.content.tags != null && _cur_item.content.tags.Count() > 0) {
                string dstpath;
                string basepath;
                var tag = _cur_item.content.tags.First ();
                if (tag == "SingingSkill") {
                    basepath = singingSkillPath();
                }else {
                    basepath = otherPath();
                }
                // For example, the tag "SingingSkill" yields
                // ...\VOCALOID5\MIDIEffect\SingingSkill, and the tag "Voice" yields
                // ...\VOCALOID5\Voice.
                dstpath = basepath + tag;
                if (File.Exists (path)) {
                    // The archive is extracted only if the tag-derived folder resolves strictly
                    // inside the base folder.
                    if (_isInsideFolder (basepath, dstpath)) {
                        var zip = new VCSZip ();
                        zip.progressNotification = zipProgressNotification;
                        await Task.Run (()=>{
                            result = zip.UnzipSkipRoot (path, dstpath);
                        });
                    }

                    // The archive is deleted whether or not extraction ran, and any deletion error
                    // is ignored.
                    try {
                        File.Delete (path);
                    } catch (Exception) {
                    }
                }
            }

            if (result) {
                _cur_item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.installed);
            }else {
                var reason = new VSGFailReason(VSGFailReason.eVSGFailReason.other, "unzip failed");
                _cur_item.status = new VSGInstallStatus (VSGInstallStatus.eVSGInstallStatus.failed, reason);
            }
            _done_items.Add (_cur_item);
            // A failed unzip passes false and stops the rest of the batch.
            await _installNextItem (result);
        }

        /// <summary>
        /// Normalizes the base with one trailing separator and requires the full path to start with
        /// it and be longer. A tag of "..\x" resolves outside the base and gives false; an empty
        /// tag resolves to the base itself and fails the length check.
        /// </summary>
        static bool _isInsideFolder (string basepath, string path)
        {
            try {
                string root = Path.GetFullPath (basepath).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath (path);
                return full.StartsWith (root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
            } catch (Exception) {
                return false;
            }
        }

        void zipProgressNotification (VCSZip zip, float progress)
        {
            if (_d != null) {
                // Extraction counts as the second half of each item. With 1 item done, 4 in total
                // and progress 0.5, the result is (1 + 0.75) / 4 = 0.4375.
                float totalProgress = (_done_items.Count + (progress + 1) / 2) / _items_count;
                _d.contentsInstallProgressNotification (this, totalProgress);
            }
        }

        #region VSGFileUrlNilException

        /// <summary>
        /// Its ToString text becomes the failure reason, because downloadDidFinish records
        /// ex.ToString().
        /// </summary>
        class VSGFileUrlNilException : Exception
        {
            public override string ToString()
            {
                return "VSG: fileurl is null";
            }
        }

        #endregion
    }
}
