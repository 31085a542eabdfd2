/*
 * Runs the post-download callbacks that Downloader registered, on the background work thread of a
 * JobIntentService. DownloadBroadcastReceiver enqueues an intent with the download ID and either
 * the complete or the error action. OnHandleWork removes the ID's destination and callbacks from
 * Downloader's dictionaries and frees the destination for new downloads. It then waits for the
 * success or error callback to finish before returning.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using NLog;
using Garsania.Utils;
using System;
using Android.Util;
using System.Threading.Tasks;

namespace Garsania.Android.Platform
{
    [Service(Exported = false, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class DownloaderJobIntentService : JobIntentService
    {
        //Unique job ID for this service.
        const int JOB_ID = 1000;
        /// <summary>
        /// Extra key holding the download ID as a long.
        /// </summary>
        public const string DOWNLOAD_ID = "DownloadID";
        public const string ACTION_DOWNLOAD_COMPLETE = "com.elrefen.elrefen.DOWNLOAD_COMPLETE";
        public const string ACTION_DOWNLOAD_ERROR = "com.elrefen.elrefen.DOWNLOAD_ERROR";

        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Convenience method for enqueuing work in to this service.
        /// </summary>
        /// <param name="context">An Android context instance.</param>
        /// <param name="work">The intent containing information about the desired completed work.</param>
        public static void EnqueueWork(Context context, Intent work)
        {
            Java.Lang.Class jobService = Java.Lang.Class.FromType(typeof(DownloaderJobIntentService));
            // Every work item shares one job ID, so all downloads are processed by the same queued
            // service.
            EnqueueWork(context, jobService, JOB_ID, work);
        }

        protected override void OnHandleWork(Intent intent)
        {
            // -1 marks a missing extra and sends the intent to the error log below.
            long downloadId = intent.GetLongExtra(DOWNLOAD_ID, -1);

            if(downloadId >= 0)
            {
                // Entries are removed before anything runs, so a second intent for the same ID
                // finds no destination and takes the null-destination path.
                Downloader.destinationFilenames.TryRemove(downloadId, out string destinationFile);
                Downloader.actionsAfterDownload.TryRemove(downloadId, out Func<string, Task> action);
                Downloader.actionsOnError.TryRemove(downloadId, out Func<string, Exception, Task> errorAction);

                if (string.IsNullOrEmpty(destinationFile))
                {
                    Logging.ReportError(Log, "Retrieved null destination file for download ID.", new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "receivedDownloadId", downloadId.ToString() },
                        { "numberOfOtherFilenames", Downloader.destinationFilenames.Count.ToString() }
                    });

                    if(errorAction != null)
                    {
                        // The error callback receives the null or empty destination here.
                        Task.Run(async () => await errorAction(destinationFile, new Exception("Unspecified error when retrieving downloaded destination filename."))).Wait();
                    }
                    return;
                }

                //sync using the concurrent dictionary
                Downloader.currentlyDownloading.TryRemove(destinationFile, out long currentDownloadId);

                //this shouldn't happen, but I want a log if something goes wrong.
                if(downloadId != currentDownloadId)
                {
                    Logging.ReportError(Log, "Enqueued download ID does NOT match received download ID", new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "enqueuedDownloadId", currentDownloadId.ToString() },
                        { "receivedDownloadId", downloadId.ToString() },
                        { "destinationFile", destinationFile }
                    });
                }

                if(intent.Action == ACTION_DOWNLOAD_COMPLETE)
                {
                    if (action != null)
                    {
                        // Wait blocks the work thread until the async callback completes, so the
                        // job does not finish early.
                        Task.Run(async () => await action(destinationFile)).Wait();
                    }
                }
                else if(intent.Action == ACTION_DOWNLOAD_ERROR)
                {
                    if (errorAction != null)
                    {
                        // Intents with any other action run neither callback.
                        Task.Run(async () => await errorAction(destinationFile, new Exception($"Unspecified error when downloading '{destinationFile}'"))).Wait();
                    }
                }
            }
            else //couldn't get a download ID somehow :(
            {
                Logging.ReportError(Log, "Unable to get download ID from work intent in DownloaderJobIntentService!");
            }
        }
    }
}
