/*
 * Fetches a small JSON record naming the newest database version from a chosen base URL, then
 * downloads that version's SQLite file to disk. FetchLatestDBVersion turns any request or parse
 * failure into a null result, while DownloadDB logs and rethrows. Callers therefore call the
 * first, check its Version, and pass it to the second. Both methods append file names directly
 * onto the base URL, and each call creates and disposes its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json;


namespace FalconS3
{
    public static class CloudFront
    {
        /// <summary>
        /// Each base URL ends with a slash because file names are appended directly; a base without
        /// it would produce a wrong path.
        /// </summary>
        public const string DEV_CF_DISTRO    = "https://db-dev.example/";
        public const string STAGING_CF_DISTRO = "https://db-stg.example/";
        public const string PROD_CF_DISTRO    = "https://db.example/";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static async Task<DBMeta> FetchLatestDBVersion(string cloudFrontUrl)
        {
            // Stays null when the request, status check or JSON parse throws, so callers get null
            // instead of an exception.
            DBMeta latestDb = null;
            try
            {
                using (var hc = new System.Net.Http.HttpClient())
                {
                    // An error status throws, so an error page is never parsed as the version data.
                    var latestData = await (await hc.GetAsync(cloudFrontUrl + "latest.json")).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    latestDb = JsonConvert.DeserializeObject<DBMeta>(latestData);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Log.Warn("Unable to fetch latest.json due to web request error.  Are we not actually connected to the Internet?");
            }
            // A parsed record with Version 0 is only logged. It is still returned, so callers must
            // reject it themselves.
            if (latestDb != null && latestDb.Version == 0)
            {
                Log.Error($"Invalid dbVersion returned from FetchLatestDBVersion!",  new Dictionary<string, string>() { { "dbVersion", latestDb.Version.ToString() }, { "CloudFront Url", cloudFrontUrl } });
            }
            return latestDb;
        }

        public static async Task DownloadDB(string targetFile, string cloudFrontUrl, int dbVersion, Action<int> progressCallback = null)
        {
           try
            {
                using (var hc = new System.Net.Http.HttpClient())
                {
                    // For example, version 42 gives the base URL followed by 42.sqlite.
                    string dbUrl = string.Format("{0}{1}.sqlite", cloudFrontUrl, dbVersion);
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // to disk rather than buffered in memory.
                    using (var response = await hc.GetAsync(dbUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // An error status, e.g. a missing version, throws before the file is opened.
                        response.EnsureSuccessStatusCode();
                        var contentLength = response.Content.Headers.ContentLength;
                        using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                        {
                            // FileMode.Create truncates any existing file, so a failed download
                            // leaves a partial file in place; the error is passed on to the caller.
                            using (var streamToWriteTo = System.IO.File.Open(targetFile, System.IO.FileMode.Create))
                            {
                                // Without a callback, or when the server sends no Content-Length,
                                // the body is copied in one step and no progress is reported.
                                if (progressCallback == null || !contentLength.HasValue)
                                {
                                    await streamToReadFrom.CopyToAsync(streamToWriteTo);
                                }
                                else
                                {
                                    var buffer = new byte[81920]; // default size is 81920
                                    long totalBytesRead = 0;
                                    int bytesRead;
                                    while ((bytesRead = await streamToReadFrom.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) != 0)
                                    {
                                        await streamToWriteTo.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);
                                        totalBytesRead += bytesRead;
                                        // Example: with a 163840-byte body and a full first read
                                        // of 81920 bytes, progress is 50. The int cast truncates,
                                        // so 49.9 is reported as 49.
                                        var progress = ((float)totalBytesRead / contentLength.Value) * 100;
                                        progressCallback?.Invoke((int)progress);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Log.Warn("Unable to download database.  Are we not actually connected to the Internet?");
                // Unlike the fetch, failures are passed on, so the caller knows the file on disk
                // is incomplete.
                throw;
            }
        }
    }

    /// <summary>
    /// Deserialized from latest.json; Version is the number DownloadDB puts in the file name.
    /// </summary>
    public class DBMeta
    {
        public int Version { get; set; }
        
        public int MinimumAppVersion { get; set; }
    }
}
