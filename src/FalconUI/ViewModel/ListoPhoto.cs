/*
 * Tracks one captured image through its upload to a presigned URL. UploadStatus moves from
 * Uninitialized to InProgress and then to Completed or Error, and each change also raises events
 * for the derived flags. Upload fetches one presigned key and URL from the store API, strips EXIF
 * data into a memory stream, and sends it through a content wrapper whose callbacks report
 * progress, completion and failure. Assigning File resets all upload state. After each await,
 * Upload compares the file it started with to the current one, so a replaced file's late results
 * are dropped.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Garsania.Services;
using Garsania.UI.Controls;
using Garsania.Utils;
using MelrorenApiModel.Store;
using SolnoLin;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FalconUI.ViewModel
{
    public class ListoPhoto : INotifyPropertyChanged
    {
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public enum ListoPhotoUploadStatus
        {
            Uninitialized,
            InProgress,
            Completed,
            Error,
        }
        private ListoPhotoUploadStatus _UploadStatus;
        public ListoPhotoUploadStatus UploadStatus
        {
            get { return _UploadStatus; }
            private set
            {
                _UploadStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadStatus)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadInProgress)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadInError)));
            }
        }
        /// <summary>
        /// True for every status except Completed, so a photo that has not started or has failed
        /// also counts as in progress.
        /// </summary>
        public bool UploadInProgress => UploadStatus != ListoPhotoUploadStatus.Completed;
        public bool UploadInError => UploadStatus == ListoPhotoUploadStatus.Error;
        public string UploadError { get; private set; }

        private double _UploadProgress;
        public double UploadProgress
        {
            get { return _UploadProgress; }
            private set
            {
                _UploadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadProgress)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string UploadKey { get; private set; }
        public string UploadUrl { get; private set; }

        /// <summary>
        /// Each read builds a new source that opens a fresh stream from File when the image loads;
        /// it is null when no file is set.
        /// </summary>
        public ImageSource ImgSrc
        {
            get
            {
                if (File != null)
                {
                    return ImageSource.FromStream(async (CancellationToken cancelationToken) => await File.OpenReadAsync());
                }

                return null;
            }
        }

        private CapturedImage _File;
        public CapturedImage File
        {
            get { return _File; }
            set
            {
                // Clearing the key and URL makes the next Upload fetch a new presigned pair. The
                // empty property name tells listeners that every property may have changed, which
                // Listo uses to revalidate its photos.
                _File = value;
                UploadKey = null;
                UploadUrl = null;
                UploadError = null;
                UploadStatus = ListoPhotoUploadStatus.Uninitialized;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public async Task Upload()
        {
            // An upload that outlives its file, replaced meanwhile, leaves the new file's state alone.
            var file = File;
            try
            {
                // Starts only from Uninitialized or Error, so a call during an upload or after
                // completion does nothing. After an error, a key and URL already fetched are
                // reused.
                if (UploadStatus != ListoPhotoUploadStatus.InProgress && UploadStatus != ListoPhotoUploadStatus.Completed)
                {
                    UploadStatus = ListoPhotoUploadStatus.InProgress;
                    if (string.IsNullOrEmpty(UploadKey) || string.IsNullOrEmpty(UploadUrl))
                    {
                        MelrorenResponse<PreSignedObject> response = await MelrorenApi.Instance.FetchPresignedUploadUrls(SignInService.StoreInfo.storeKey, 1);
                        if (file != File)
                            return;
                        if (response != null && response.results.Length > 0)
                        {
                            UploadKey = response.results[0].Key;
                            UploadUrl = response.results[0].Url;
                        }
                        else
                        {
                            Logging.ReportError(Log, "Unable to fetch listo presigned upload URL");
                        }
                    }

                    if (string.IsNullOrEmpty(UploadKey) || string.IsNullOrEmpty(UploadUrl))
                    {
                        UploadError = "Unable to retrieve upload key";
                        UploadStatus = ListoPhotoUploadStatus.Error;
                        Logging.ReportError(Log, "Unable to upload listo photo with key", new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "UploadKey", UploadKey },
                            { "UploadUrl", UploadUrl },
                        });
                        return;
                    }

                    // The EXIF-stripped copy is written into a new MemoryStream, and rewinding to
                    // 0 lets the upload read it from the start.
                    var filteredStream = Utils.ExifRemover.PatchAwayExif(await File.OpenReadAsync(), new MemoryStream());
                    filteredStream.Position = 0;
                    if (file != File)
                        return;
                    // Each callback checks the file again when it fires, so progress, completion
                    // or errors from a replaced file's upload cannot change the new file's state.
                    var progressableStreamContent = new ProgressableStreamContent(filteredStream, (progress, total) => file == File ? OnUploadProgress(progress, total) : Task.CompletedTask,
                        () => file == File ? OnUploadComplete() : Task.CompletedTask, e => file == File ? OnUploadError(e) : Task.CompletedTask);
                    
                    await MelrorenApi.Instance.ApiPutRequest(UploadUrl, progressableStreamContent);
                }
            }
            catch (Exception ex)
            {
                // Failures from an upload whose file has since been replaced are dropped without
                // logging.
                if (file != File)
                    return;
                UploadError = ex.Message;
                UploadStatus = ListoPhotoUploadStatus.Error;
                Logging.ReportError(Log, ex, "Error uploading listo photo");
            }
        }

        private Task OnUploadProgress(long progress, long total)
        {
            // A total of zero keeps the previous value. Otherwise progress becomes a fraction from
            // 0 to 1, so 512 of 2048 bytes gives 0.25.
            if (total > 0)
            {
                UploadProgress = (double)progress / total;
            }
            Log.Debug($"Upload Progress: {UploadProgress}% for {UploadKey} ({progress} / {total})");
            return Task.CompletedTask;
        }

        private Task OnUploadComplete()
        {
            UploadProgress = 1;
            UploadStatus = ListoPhotoUploadStatus.Completed;
            Log.Debug($"Completed upload of Listo image {UploadKey} to {UploadUrl}");
            return Task.CompletedTask;
        }

        private Task OnUploadError(Exception exception)
        {
            Logging.ReportError(Log, exception, "Error when uploading Listo image");
            UploadError = exception.Message;
            UploadStatus = ListoPhotoUploadStatus.Error;
            return Task.CompletedTask;
        }
    }
}
