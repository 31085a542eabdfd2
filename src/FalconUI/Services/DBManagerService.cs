/*
 * Checks a remote server for a newer database version and decides which DatabaseUpdateResponse
 * applies. When a download is allowed, it downloads the new file, builds its indexes and renames
 * it to "{version}.sqlite". Settings.LatestDBVersion then records that staged version, and
 * ApplyNewDatabase later renames the staged file to "falcon.sqlite". Initialize must run before a
 * check can start a download. Download results reach callers through MessageService flags, not
 * through the returned value.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.OS;
using FalconS3;
using FalconUI.Utils;
using Newtonsoft.Json;
using Garsania.Services;
using Garsania.UI.Platform;
using Garsania.Utils;
using Xamarin.Essentials;
using NLog;
using FalconDB;
using FalconDB.ViewModel.Factory;

namespace FalconUI.Services
{
    public static class DBManagerService
    {
        /// <summary>
        /// WaitingToApply means a staged file for the latest version already exists, so nothing is
        /// downloaded again.
        /// </summary>
        public enum DatabaseUpdateResponse { Error, UpToDate, DatabaseUpdateRequired, RequiresUserPermission, InProgress, AppUpdateRequired, WaitingToApply }

        static Logger Log = LogManager.GetCurrentClassLogger();
        static IAppInfo appInfo;
        static IDownloader downloader;

        /// <summary>
        /// Must be called before DatabaseUpdateCheck. Until then, any check that finds a newer
        /// version returns Error.
        /// </summary>
        public static void Initialize(IAppInfo iAppInfo, IDownloader iDownloader)
        {
            appInfo = iAppInfo;
            downloader = iDownloader;
        }

        public static bool OnWifi()
        {
            return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }

        /// <summary>
        /// Looks for the file staged by a finished download. For example, LatestDBVersion 42 checks
        /// for "42.sqlite".
        /// </summary>
        public static bool IsNewDatabaseReadyToApply()
        {
            return DB.Exists($"{Settings.LatestDBVersion}.sqlite");
        }

        /// <summary>
        /// Returns DB.Move's result, so callers can tell whether the staged file replaced the live
        /// database.
        /// </summary>
        public static bool ApplyNewDatabase()
        {
            return DB.Move($"{Settings.LatestDBVersion}.sqlite", "falcon.sqlite");
        }


        /// <returns>The state of the database update check.</returns>
        /// <param name="userGavePermission"><c>true</c> if the user has given explicit consent for this check, otherwise <c>false</c>.</param>
        public static async Task<DatabaseUpdateResponse> DatabaseUpdateCheck(bool userGavePermission = false, bool doDownload = true)
        {
            Log.Debug("Checking for database update...");
            // The user's "Always" auto-update preference counts as consent, so it skips the Wi-Fi
            // permission prompt below.
            userGavePermission = userGavePermission || Settings.AutoUpdatePreference == Settings.AutoUpdatePreferenceOptions.Always;

            // Stays Error unless a later branch sets it, so an unreachable server or an
            // uninitialized service both end as Error.
            DatabaseUpdateResponse retVal = DatabaseUpdateResponse.Error;

            try
            {
                var dbMeta = await CloudFront.FetchLatestDBVersion(Settings.DatabaseCloudFront);

                // Ok, so which version do we have?
                if (dbMeta == null)
                {
                    Log.Debug($"WARNING: Unable to query for latest database version.");
                    goto Complete;
                }

                int latestVersion = dbMeta.Version;
                int? currentVersion = DBMetaUI.LoadedMetadata?.Version;

                bool onWifi = OnWifi();
                // When no metadata is loaded, currentVersion is null, and the comparison logs
                // False even though an update will go ahead.
                Log.Debug($"Latest version is {latestVersion}.  Our current version is {currentVersion}.  Update?  {(latestVersion > currentVersion)}   On Wi-Fi? {onWifi}");

                // Do we need to (and can) we do anything?
                if (DBMetaUI.LoadedMetadata != null && dbMeta.Version <= DBMetaUI.LoadedMetadata.Version)
                {
                    MessageService.PostFlag(MessageService.Events.DatabaseUpToDate);
                    retVal = DatabaseUpdateResponse.UpToDate;

                    goto Complete;
                }

                // This comes after the up-to-date test, so an uninitialized service can still
                // report UpToDate.
                if (appInfo == null || downloader == null)
                {
                    Logging.ReportError(Log, "There's a new database version but DBManagerService was never initialized!");
                    goto Complete;
                }

                // Both tests are needed. The setting alone could point to a staged file that no
                // longer exists, and then the file would be downloaded again.
                if (Settings.LatestDBVersion == dbMeta.Version && IsNewDatabaseReadyToApply())
                {
                    retVal = DatabaseUpdateResponse.WaitingToApply;
                    goto Complete;
                }

                // For example, MinimumAppVersion 120 with build 115 blocks the download and asks
                // for an app update instead.
                if (dbMeta.MinimumAppVersion > appInfo.AppBuildNumber)
                {
                    MessageService.PostFlag(MessageService.Events.AppUpdateRequired);
                    retVal = DatabaseUpdateResponse.AppUpdateRequired;
                    goto Complete;
                }

                // Off Wi-Fi, a download needs consent, either passed in or from the Always
                // preference.
                if (onWifi == false && userGavePermission == false)
                {
                    MessageService.PostFlag(MessageService.Events.UserPermissionRequredForDatabaseUpdate);
                    retVal = DatabaseUpdateResponse.RequiresUserPermission;
                    goto Complete;
                }

                // doDownload will be set to let the caller know as much.  Some callers like the wizard want to give a little control here
                if (doDownload == false)
                {
                    retVal = DatabaseUpdateResponse.DatabaseUpdateRequired;
                    goto Complete;
                }

                // Ok, we're clear to the best of our knowledge... let's kick off the large file download
                retVal = DatabaseUpdateResponse.InProgress;

                // At this point, the actual URL to get the latest file
                var targetFilename = $"{dbMeta.Version}.sqlite";
                // For version 42 this gives "download_42.sqlite", while the URL and final name
                // both use "42.sqlite".
                var downloadMessageKey = $"download_{dbMeta.Version}.sqlite";
                var downloadFileURL = $"{Settings.DatabaseCloudFront}{targetFilename}";

                MessageService.PostFlag(MessageService.Events.DatabaseUpdateProgress);       // Reset any progress
                Log.Debug($"Kicking off large download of '{downloadFileURL}' to '{downloadMessageKey}'");

                // The returned task is not awaited, so this method returns InProgress. Completion
                // and failure are reported only through the flags posted in the callbacks.
                downloader.DownloadLargeFile(downloadFileURL, downloadMessageKey, async (downloadedFilename) =>
                {
                    // Ok, now that it's downloaded, now we need to index it
                    Log.Debug($"Creating database indices for newly downloaded file at '{downloadedFilename}'...");

                    // The progress callback ignores the percentage it receives.
                    var indexSuccess = await DB.CreateDatabaseIndexes(downloadedFilename, (percent) =>
                    {
                    });

                    if (indexSuccess == true)
                    {
                        // Now that it's indexed and gravy, move it to the actual filename
                        Log.Debug($"Moving database file from {downloadedFilename} to {targetFilename}...");

                        // Renaming to "{version}.sqlite" before LatestDBVersion is set means
                        // IsNewDatabaseReadyToApply finds the file once the setting changes.
                        DB.Move(downloadedFilename, targetFilename);

                        Log.Debug($"Updating most recent DB version from {Settings.LatestDBVersion} to {dbMeta.Version}");
                        Settings.LatestDBVersion = dbMeta.Version;
                        MessageService.PostFlag(MessageService.Events.DatabaseUpdateReady);

                        Log.Debug($"Posted flag that database update is ready!");
                    }
                    else
                    {
                        Logging.ReportError(Log, "Unable to index database from DBManagerService", new System.Collections.Generic.Dictionary<string, string> { { "filename", downloadedFilename } });
                        MessageService.PostFlag(MessageService.Events.DatabaseUpdateError);


                        // A failed cleanup is logged and not rethrown, so the error flag posted
                        // above still stands.
                        try
                        {
                            DB.Delete(downloadedFilename);
                        }
                        catch (Exception exceptionDeletingFile)
                        {
                            Logging.ReportError(Log, exceptionDeletingFile, $"Unable to delete downloaded database from {downloadedFilename} after indexing failed");
                        }
                    }
                }, (downloadedFilename, e) =>
                {
                    // A download failure only posts the error flag. The handler returns a
                    // completed task because the downloader expects a Task.
                    MessageService.PostFlag(MessageService.Events.DatabaseUpdateError);
                    return Task.CompletedTask;
                });
            }
            catch (Exception e)
            {
                // Any exception from the version fetch or the checks, or thrown synchronously by
                // DownloadLargeFile, ends as Error.
                retVal = DatabaseUpdateResponse.Error; 
                Logging.ReportError(Log, e, $"Failed to check for database update from {Settings.DatabaseCloudFront}!");
            }

            Complete:
            return retVal;
        }
    }
}
