/*
 * Starts large file downloads through the Android download manager. It also keeps the shared
 * bookkeeping that DownloadBroadcastReceiver and DownloaderJobIntentService use to finish them.
 * Each enqueued download is recorded in four static concurrent dictionaries: destination to ID, ID
 * to destination, and ID to the success and error callbacks. The receiver moves the finished file
 * using the ID-to-destination entry, and the job service removes the entries and runs the matching
 * callback.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using NLog;
using Garsania;
using Garsania.UI.Platform;
using Garsania.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.Downloader))]
namespace Garsania.Android.Platform
{
    public class Downloader : IDownloader
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Subfolder of the app's external files directory where the download manager writes files
        /// before they are moved.
        /// </summary>
        const string melrorenDownloadFolder = "elrefen";

        //dictionary of download IDs and actions to execute after they're done
        internal static ConcurrentDictionary<long, Func<string, Task>> actionsAfterDownload = new ConcurrentDictionary<long, Func<string, Task>>();

        //dictionary of file downloads and their error functions
        internal static ConcurrentDictionary<long, Func<string, Exception, Task>> actionsOnError = new ConcurrentDictionary<long, Func<string, Exception, Task>>();

        //maps downloaded Android file names to actual destination filenames - used for JobIntentService
        internal static ConcurrentDictionary<long, string> destinationFilenames = new ConcurrentDictionary<long, string>();

        //maps destination filenames to Android download IDs to track current downloads for cancellations
        internal static ConcurrentDictionary<string, long> currentlyDownloading = new ConcurrentDictionary<string, long>();

        public void DownloadLargeFile(string urlToDownload, string destinationFilename, Func<string, Task> afterDownload = null, Func<string, Exception, Task> onError = null)
        {
            Log.Debug("Requesting download of large file to " + destinationFilename);
            // A second request for the same destination while one is in flight is logged and
            // dropped. Its callbacks are never registered or called.
            if (currentlyDownloading.ContainsKey(destinationFilename))
            {
                Logging.ReportError(Log, "Requested download is already instantiated", new System.Collections.Generic.Dictionary<string, string>() { { "destinationFile", destinationFilename } });
                return;
            }

            if (FalconDB.DB.Exists(destinationFilename))
            {
                Logging.ReportError(Log, "Requested download of large file already exists.  Deleting file and trying again...", 
                    new System.Collections.Generic.Dictionary<string, string>() { { "url", urlToDownload }, { "destinationFile", destinationFilename } });

                FalconDB.DB.Delete(destinationFilename);
            }

            var request = new DownloadManager.Request(global::Android.Net.Uri.Parse(urlToDownload));

            request.SetDestinationInExternalFilesDir(Application.Context, melrorenDownloadFolder, destinationFilename);

            //NOTE https://developer.android.com/reference/android/app/DownloadManager.Request.html#setNotificationVisibility%28int%29
            request.SetNotificationVisibility(DownloadVisibility.Hidden);
            request.SetTitle("ElreFen Database Update");
            // The destination file name doubles as the description shown for the download.
            request.SetDescription("Version " + destinationFilename);
            request.SetAllowedNetworkTypes(DownloadNetwork.Wifi | DownloadNetwork.Mobile);

            var dm = (DownloadManager)Application.Context.GetSystemService(global::Android.Content.Context.DownloadService);
            // Enqueue returns the ID that the completion broadcast carries, which keys all the
            // bookkeeping below.
            long downloadId = dm.Enqueue(request);

            // Registered after enqueueing, so the four entries exist only once an ID exists; null
            // callbacks are stored as null and skipped by the job service.
            currentlyDownloading[destinationFilename] = downloadId;
            destinationFilenames[downloadId] = destinationFilename;

            actionsAfterDownload[downloadId] = afterDownload;
            actionsOnError[downloadId] = onError;
        }
    }
}
