/*
 * Handles the download manager's completion broadcast for downloads started by Downloader,
 * recognised by their IDs in Downloader.destinationFilenames. It queries the finished download's
 * status and, on failure, enqueues an error job for DownloaderJobIntentService. On success it
 * moves the file from the download manager's location to the registered destination on a
 * background task, then enqueues a complete or error job. The job service, not this receiver, runs
 * the caller's callbacks.
 */
using Android.OS;
using System;
using Android.Content;
using Android.Util;
using Android.App;
using Garsania;
using Android.Database;
using Xamarin.Forms;
using System.Diagnostics;
using NLog;
using Garsania.Utils;
using System.Threading.Tasks;

namespace Garsania.Android.Platform
{
    /// <summary>
    /// Receives a Broadcast intent when the Download Manager completes a file download
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { DownloadManager.ActionDownloadComplete })]
    public class DownloadBroadcastReceiver : BroadcastReceiver
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public override void OnReceive(Context context, Intent intent)
        {
            DownloadManager manager = (DownloadManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.DownloadService);
            // A broadcast without the ID extra reads as 0 and goes on only if that key is
            // registered.
            long downloadId = intent.GetLongExtra(DownloadManager.ExtraDownloadId, 0);

            // Only IDs that Downloader registered proceed; any other completion is left alone.
            if (Downloader.destinationFilenames.ContainsKey(downloadId))
            {
                string action = intent.Action;
                Log.Debug($"Completed download #{downloadId} with action {action}");

                if (DownloadManager.ActionDownloadComplete.Equals(action))
                {
                    var query = new DownloadManager.Query();
                    query.SetFilterById(downloadId); //only retrieve data for the download that just finished!!
                    var cursor = manager.InvokeQuery(query);

                    if (cursor.MoveToFirst())
                    {
                        int statusColumnIndex = cursor.GetColumnIndex(DownloadManager.ColumnStatus);
                        int status = cursor.GetInt(statusColumnIndex);
                        // Any status other than successful is handed to the job service as an
                        // error. The cursor is closed first because this path returns before any
                        // background task could use it.
                        if (status != (int)DownloadStatus.Successful)
                        {
                            cursor.Close();
                            Intent errorIntent = new Intent(context, typeof(DownloaderJobIntentService))
                                .SetAction(DownloaderJobIntentService.ACTION_DOWNLOAD_ERROR)
                                .PutExtra(DownloaderJobIntentService.DOWNLOAD_ID, downloadId);
                            DownloaderJobIntentService.EnqueueWork(context, errorIntent);
                            return;
                        }

                        // GoAsync keeps the broadcast alive while the file move runs off the main
                        // thread. Finish is called afterward, also when the move fails, which goes
                        // to the service's error path.
                        var pendingResult = this.GoAsync();
                        Task.Run(() =>
                        {
                            string workAction = DownloaderJobIntentService.ACTION_DOWNLOAD_COMPLETE;
                            try
                            {
                                // The cursor is read inside the background task, so it stays open
                                // until then.
                                string localUri = new Uri(cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalUri))).LocalPath;
                                // Read before the job is enqueued, because the job service removes
                                // this entry when it handles the ID.
                                string destinationFile = Downloader.destinationFilenames[downloadId];

                                //move the file into the correct destination.
                                FalconDB.DB.Move(localUri, destinationFile);
                            }
                            catch (Exception e)
                            {
                                // A failed move is reported and turned into an error job, so the
                                // error callback runs instead of the completion callback.
                                Logging.ReportError(Log, e, "Unable to move the completed download to its destination.");
                                workAction = DownloaderJobIntentService.ACTION_DOWNLOAD_ERROR;
                            }
                            finally
                            {
                                cursor.Close();
                            }

                            Intent workIntent = new Intent(context, typeof(DownloaderJobIntentService))
                                .SetAction(workAction)
                                .PutExtra(DownloaderJobIntentService.DOWNLOAD_ID, downloadId);
                            // The job is enqueued before Finish, so the broadcast stays alive
                            // until the work is handed over.
                            DownloaderJobIntentService.EnqueueWork(context, workIntent);
                            pendingResult.Finish();
                        });
                    }
                    else
                    {
                        //unknown error occurred.
                        cursor.Close();
                        // No row for the ID means there is no status to read, so no job is
                        // enqueued for this download.
                        Logging.ReportError(Log, "Unable to query DownloadManager for information about received download.");
                    }
                }
            }
        }
    }
}
