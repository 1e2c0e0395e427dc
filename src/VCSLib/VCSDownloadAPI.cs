/*
 * Downloads one file over HTTP through a shared instance. StartDownload streams the response body
 * to disk in 80 KB chunks while reporting progress. CancelDownload cancels the token of the
 * download started most recently. A non-2xx status is thrown as VCSFailStatusCodeException before
 * any file is created.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// コンテンツファイルのダウンロード
    /// </summary>
    public class VCSDownloadAPI
    {
        /// <summary>
        /// ダウンロード先が2xx以外を返した
        /// </summary>
        public class VCSFailStatusCodeException : VCSHttpResponseException
        {
            public VCSFailStatusCodeException(int statusCode)
                : base(statusCode)
            {
            }

            public bool isClientError()
            {
                // For example, 404 counts as a client error and 503 does not.
                return 400 <= statusCode && statusCode < 500;
            }
        }

        public class Result
        {
            public string fullpath;
        }

        static VCSDownloadAPI _shared = new VCSDownloadAPI();
        /// <summary>
        /// This source is replaced at the start of every download, so a cancel reaches only the
        /// latest download. A cancel made before any download hits this initial source, which the
        /// next download then replaces.
        /// </summary>
        CancellationTokenSource _cancel = new CancellationTokenSource();

        public static VCSDownloadAPI shared()
        {
            return _shared;
        }

        private VCSDownloadAPI()
        {
        }

        /// <summary>
        /// url のファイルを dirpath に URL と同じ名前で保存する。progress には 0.0 - 1.0 を渡す
        /// </summary>
        public async Task<Result> StartDownload(string url, string dirpath, Action<float> progress)
        {
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new VCSFailStatusCodeException((int)response.StatusCode);
                }
                // The file name is the last segment of the URL path, so '/files/a.zip?x=1' is
                // saved as 'a.zip'. File.Create overwrites any existing file with that name.
                string fullpath = Path.Combine(dirpath, Path.GetFileName(new Uri(url).LocalPath));
                long? total = response.Content.Headers.ContentLength;
                using (var input = await response.Content.ReadAsStreamAsync())
                using (var output = File.Create(fullpath))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int n;
                    while ((n = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, n, token);
                        done += n;
                        if (progress != null && total > 0)
                        {
                            // The check total > 0 skips progress when Content-Length is missing or
                            // zero. For example, 40960 of 163840 bytes reports 0.25.
                            progress((float)done / total.Value);
                        }
                    }
                }
                return new Result { fullpath = fullpath };
            }
        }

        public void CancelDownload()
        {
            _cancel.Cancel();
        }
    }
}
