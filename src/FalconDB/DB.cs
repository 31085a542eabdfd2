using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using System.IO;
using System.Diagnostics;
using SQLite;
using Garsania;
using Garsania.Utils;
using FalconS3;
using Android.App;
using FalconDB.ViewModel.Factory;

namespace FalconDB
{
    /// <summary>
    /// An SQLite data access layer.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Log for this class
        /// </summary>
        static private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// File name of the user data SQLite database.
        /// </summary>
        public const string USER_DATA_SQLITE_FILE = "userdata.sqlite";

        /// <summary>
        /// Just a flag to make sure we don't load twice.
        /// </summary>
        public static bool AlreadyLoading { get; private set; } = false;

        /// <summary>
        /// This is the SQLite connection object.
        /// </summary>
        public static SQLiteAsyncConnection SQLdb { get; private set; }

        /// <summary>
        /// Helper method to make a full path for a given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>The full path to the SQLite file, as made for the current platform we are running on.</returns>
        public static string MakePath(string filename)
        {
            // The app's resources are read-only on Android.
            // Both iOS and Droid agree to put writable data in this particular folder:
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
        }

        /// <summary>
        /// Opens the main SQLite DB file.
        /// </summary>
        /// <param name="filename"></param>
        public static void Load(string filename = "falcon.sqlite")
        {
            // Only the first call opens a connection; the flag stays set even if opening fails, so
            // later calls return without retrying until Close resets it.
            if (AlreadyLoading)
            {
                return;
            }
            AlreadyLoading = true;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Log.Debug("FalconDB is loading...");

            try
            {
                // Opened ReadWrite without Create, so a missing file is not created here; the open
                // failure is only reported and SQLdb keeps its previous value.
                SQLdb = new SQLiteAsyncConnection(MakePath(filename),
                    SQLiteOpenFlags.ReadWrite,
                    true);
            }
            catch (Exception e)
            {
                Logging.ReportError(Log, e, "Exception when attempting to open the SQLite DB!");
            }

            stopwatch.Stop();
            // Elapsed time is truncated to whole milliseconds for the log, e.g. 12.8ms logs as
            // 12ms.
            Log.Debug($"FalconDB loaded in {(int)stopwatch.Elapsed.TotalMilliseconds}ms.");
        }


        /// <summary>
        /// Asynchronously open the main SQLite DB file.
        /// </summary>
        /// <param name="filename"></param>
        public static async Task LoadAsync(string filename = "falcon.sqlite")
        {
            // Runs the synchronous Load on a pool thread so the caller's thread is not blocked
            // while the file opens.
            await Task.Run(() =>
            {
                Load(filename);
            });
        }

        /// <summary>
        /// Asynchronously open the user data SQLite file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>Was the db freshly created/empty?</returns>
        public static async Task<bool> LoadUserDataAsync(string filename = USER_DATA_SQLITE_FILE)
        {
            bool created = false;
            // ATTACH needs the main connection, so Load or LoadAsync must have run first;
            // otherwise nothing is attached and false is returned.
            if (SQLdb != null)
            {
                // Check for existence of the userdata.sqlite.
                // If it doesn't exist, create it.
                if (!Exists(filename))
                {
                    Log.Debug("User data SQLite not found.  Creating now...");
                    // Opening a SQLiteConnection with the default flags creates the empty file,
                    // which is then closed so that ATTACH can open it by path.
                    var db = new SQLiteConnection(MakePath(filename), true);
                    if (db != null)
                    {
                        db.Close();
                    }
                    else
                    {
                        Logging.ReportError(Log, "Error creating UserData SQLite db!");
                    }
                    created = true;
                }

                // ATTACH it to our SQLite connection
                try
                {
                    // The path is passed as a bound parameter, so spaces or quotes in it need no
                    // escaping; tables are then reached as UserData.<table>.
                    await SQLdb.ExecuteAsync("ATTACH ? as UserData;", MakePath(filename));
                    Log.Debug("User data SQLite ATTACHed.");
                }
                catch (SQLiteException exc)
                {
                    Logging.ReportError(
                        Log,
                        exc,
                        "Unable to attach UserData",
                        new Dictionary<string, string> {
                            { "created", created.ToString() },
                            { "path", MakePath(filename) },
                            { "sqliteResult", exc.Result.ToString() },
                        });
                    // A failed ATTACH clears the flag, so table creation is skipped and callers
                    // are not told that a fresh store is ready.
                    created = false;
                }

                // If just created, create relevant User tables
                if (created)
                {
                    // Tables are created only on the first run, after the attach, because they are
                    // reached through the UserData schema name.
                    await UserListHelper.CreateUserDataTablesAsync();
                }
            }
            else
            {
                Logging.ReportError(Log, "SQLdb is null!");
            }
            return created;
        }

        /// <summary>
        /// Does the SQLite DB file exist?
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool Exists(string filename = "falcon.sqlite")
        {
            return File.Exists(MakePath(filename));
        }

        /// <summary>
        /// Close and dispose of the SQLite database connection object.
        /// </summary>
        public static void Close()
        {
            if (SQLdb != null)
            {
                // The reference is dropped and the pool reset rather than closing the connection
                // directly; after this Load can open a file again.
                SQLdb = null;
                SQLiteAsyncConnection.ResetPool();
            }
            AlreadyLoading = false;
        }

        /// <summary>
        /// Deletes the given SQLite database file.
        /// </summary>
        /// <param name="filename"></param>
        public static void Delete(string filename = "falcon.sqlite")
        {
            var path = MakePath(filename);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Move a database file from one place to another.
        /// </summary>
        /// <param name="srcFilename"></param>
        /// <param name="destFilename"></param>
        /// <returns></returns>
        public static bool Move(string srcFilename, string destFilename = "falcon.sqlite")
        {
            var source = MakePath(srcFilename);
            // If the file isn't actually there with that name, try treating srcFilename
            // as like a full path name
            if (!File.Exists(source))
            {
                // Falls back to treating the name as a full path, so files outside the Personal
                // folder can also be moved.
                source = srcFilename;
            }
            var dest = MakePath(destFilename);

            if (File.Exists(source))
            {
                // If it exists, it's easier to just delete, rather than try to force over-writing.
                if (File.Exists(dest))
                {
                    // The destination is removed first because File.Move fails when the target
                    // already exists.
                    Delete(destFilename);
                }
                File.Move(source, dest);
                // Success is judged by the destination file existing after the move.
                return File.Exists(dest);
            }

            return false;
        }

        /// <summary>
        /// Gets the meta data about the latest version that is available from the server.
        /// </summary>
        /// <param name="cloudFrontUrl"></param>
        /// <returns></returns>
        public async static Task<DBMeta> GetLatestVersionMeta(string cloudFrontUrl)
        {
            DBMeta dbMeta = null;
            try
            {
                dbMeta = await CloudFront.FetchLatestDBVersion(cloudFrontUrl);
            }
            catch (Exception exc)
            {
                Logging.ReportError(Log, exc, $"Cannot get latest version metadata from {cloudFrontUrl}!");
                // Any fetch failure is reported and turned into null, so callers must check for
                // null rather than catch.
                dbMeta = null;
            }
            return dbMeta;
        }

        /// <summary>
        /// Download the SQLite database file from S3, via CloudFront
        /// </summary>
        /// <param name="distro">full URL of the CloudFront distro</param>
        /// <param name="dbVersion">a datestamp (YYYYMMDD) of the DB version you are requesting</param>
        /// <returns>was it successful?</returns>
        public async static Task<bool> DownloadDB(string distro, int dbVersion, string targetFilename = "falcon.sqlite", string tempFilename = "download.sqlite", Action<string, int> progressCallback = null)
        {
            bool success = false;

            try
            {
                progressCallback?.Invoke("Starting download", 0);

                // This clears a copy of the target in the Android cache directory, a different
                // place from the Personal folder used by MakePath.
                Java.IO.File file = new Java.IO.File(Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, targetFilename));
                if (file.IsFile)
                {
                    Log.Debug("Deleting the old cached Android FalconDB...");
                    file.Delete();
                }

                // A partial download left from an earlier attempt is removed before the new
                // download starts.
                Delete(tempFilename);

                var timeSpent = new Stopwatch();
                timeSpent.Start();

                // Do the time-consuming part here
                await CloudFront.DownloadDB(
                    MakePath(tempFilename),
                    distro,
                    dbVersion,
                    (int percent) =>
                    {
                        // Download progress is scaled to 0–90 of the overall bar, e.g. 50%
                        // downloaded reports 45.
                        progressCallback?.Invoke("Downloading", percent*9/10);
                    });

                timeSpent.Stop();
                Log.Debug($"Database downloaded in {(int)timeSpent.Elapsed.TotalMilliseconds}ms.");

                // Indexes are built on the temporary file before it replaces the live database.
                // A file whose indexing failed is not moved into place.
                bool indexed = await CreateDatabaseIndexes(tempFilename, (int percent) =>
                {
                    // Indexing fills the last tenth of the bar, e.g. 99 reports 90 + 9 = 99 using
                    // integer division.
                    progressCallback?.Invoke("Indexing", 90 + percent / 10);
                });

                // OK, if we're here, downloading worked.  Copy download.sqlite over falcon.sqlite on the device.
                if (indexed && Move(tempFilename, targetFilename))
                {
                    progressCallback?.Invoke("Complete", 100);

                    success = true;
                }
            }
            catch (Exception exc)
            {
                // Any failure in the download, indexing or move path lands here, and the method
                // returns false without throwing.
                Logging.ReportError(Log, exc, $"Unable to download database {dbVersion} from {distro}!");
            }

            return success;
        }

        /// <summary>
        /// Just indexing SQLite takes too long in the cloud.  In order to make the download
        /// procedure slightly faster, we do this on the device after downloading the file.
        /// </summary>
        /// <returns></returns>
        public async static Task<bool> CreateDatabaseIndexes(string sqliteFilePath, Action<int> progressCallback)
        {
            var success = false;
            int retryCnt = 0;

            // Up to five attempts are made; every failure raises the delay before the next try.
            while (!success && retryCnt < 5)
            {
                SQLiteAsyncConnection db = null;

                // Do the time-consuming part here
                try
                {
                    // progressCallback is called without a null check, so callers must always pass
                    // one.
                    progressCallback.Invoke(0);
                    Log.Debug("Creating database indexes...");

                    var timeSpent = new Stopwatch();
                    timeSpent.Start();

                    db = new SQLiteAsyncConnection(
                        MakePath(sqliteFilePath),
                        SQLiteOpenFlags.ReadWrite,
                        true
                    );

                    progressCallback.Invoke(1);

                    // IF NOT EXISTS makes each statement a no-op when the index is already there,
                    // so a retry can safely repeat earlier steps.
                    await db.ExecuteAsync("CREATE INDEX IF NOT EXISTS \"CardPrinting_MetaCardId\" on \"CardPrinting\"(\"MetaCardId\")");
                    progressCallback.Invoke(3);
                    await db.ExecuteAsync("CREATE INDEX IF NOT EXISTS \"CardPrinting_SimilarPrintingGroupId\" on \"CardPrinting\"(\"SimilarPrintingGroupId\")");
                    progressCallback.Invoke(4);
                    await db.ExecuteAsync("CREATE INDEX IF NOT EXISTS \"ProductCondition_ProductId\" on \"ProductCondition\"(\"ProductId\")");
                    progressCallback.Invoke(99);

                    timeSpent.Stop();
                    Log.Debug($"Database indexes created in {(int)timeSpent.Elapsed.TotalMilliseconds}ms.");

                    success = true;

                }
                catch (Exception exc)
                {
                    retryCnt++;
                    Logging.ReportError(Log, exc, $"Error #{retryCnt} when attempting to index '{sqliteFilePath}'");
                    // Give it 500ms, and then 1000ms, and then 1500ms...
                    await Task.Delay(retryCnt * 500);
                }
                finally
                {
                    db = null;
                    // The pool is reset after every attempt so this file's connection is not
                    // reused by a later open of the same path.
                    SQLiteAsyncConnection.ResetPool();
                }

                db = null;

            }

            // 100 is reported even when every attempt failed; the return value is what shows the
            // outcome.
            progressCallback.Invoke(100);

            return success;
        }

    }
}
