/*
 * Holds the draft of one custom listing: a title, a price, a description, a fixed quantity of one
 * and up to five photo slots, all raising change notifications for binding. Each Update*Validation
 * method computes an error message or null, stores it, and raises change events for the message
 * and for its derived icon and color, so a view refreshes all three together. Photo slots are
 * observed through SetPhotoAtIndex, so upload progress re-runs photo validation. Publish sends the
 * fields and photo keys to the store API, and FetchPublishedUrl later looks the listing up by a
 * photo key and caches its URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FalconUI.UI;
using Garsania.UI.Controls;
using Garsania.Services;
using Garsania.Utils;
using MelrorenApiModel.Store;
using SolnoLin;
using Xamarin.Forms;

namespace FalconUI.ViewModel
{
    public class Listo : INotifyPropertyChanged
    {
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public const int MAX_PHOTOS = 5;
        /// <summary>
        /// Equals 15,728,640 bytes (15 × 1024 × 1024).
        /// </summary>
        public const int MAX_IMAGE_SIZE = 1024 * 1024 * 15;

        /// <summary>
        /// Cache for FetchPublishedUrl. Empty means no URL has been found yet, so the lookup runs
        /// again on the next call.
        /// </summary>
        private string customListingUrl = "";

        // max db price
        public const decimal DB_MAX_PRICE = 214748.36m;

        /// <summary>
        /// Slots are indexed 0 to MAX_PHOTOS - 1 and may hold null. Slot 0 is the main photo, which
        /// photo validation requires. Replace entries through SetPhotoAtIndex so change
        /// subscriptions stay paired.
        /// </summary>
        public ListoPhoto[] Photos { get; private set; } = new ListoPhoto[MAX_PHOTOS];

        public event PropertyChangedEventHandler PropertyChanged;

        public int SkuId { get; set; }
        public int ProductId { get; set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        public string TitleValidation { get; private set; }
        public string TitleValidationIcon => ValidationIconForError(TitleValidation);
        public Color TitleValidationIconColor => ValidationColorForError(TitleValidation);
        /// <summary>
        /// Fails only for a null, empty or all-whitespace Title. The Title setter does not call
        /// this, so callers must run it after edits to refresh the message.
        /// </summary>
        public string UpdateTitleValidation()
        {
            string titleValidation = null;
            if (string.IsNullOrWhiteSpace(Title))
            {
                titleValidation = "Title required";
            }
            TitleValidation = titleValidation;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleValidation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleValidationIcon)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleValidationIconColor)));
            return titleValidation;
        }

        private decimal _price;
        public decimal Price
        {
            get { return _price; }
            set
            {
                _price = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Price)));
            }
        }
        public string PriceValidation { get; private set; }
        public string PriceValidationIcon => ValidationIconForError(PriceValidation);
        public Color PriceValidationIconColor => ValidationColorForError(PriceValidation);
        /// <summary>
        /// Validates the raw text rather than Price, so text that does not parse can be reported;
        /// it never assigns Price. Checks run in order and the first failure wins. Rounding to
        /// cents makes "0.004" fail as not greater than zero, while "0.006" rounds to 0.01 and
        /// passes that step.
        /// </summary>
        public string UpdatePriceValidation(string enteredPriceText)
        {
            string priceValidation = null;
            if (string.IsNullOrEmpty(enteredPriceText))
            {
                priceValidation = "Price required";
            }
            else if (!decimal.TryParse(enteredPriceText, out decimal priceAsDecimal))
            {
                priceValidation = "Must be a real number";
            }
            else if (Math.Round(priceAsDecimal, 2) <= 0)
            {
                priceValidation = "Must be greater than zero";
            }
            else if (priceAsDecimal > DB_MAX_PRICE)
            {
                // cannot exceed max supported by database
                priceValidation = "Maximum price exceeded";
            }
            else if (SignInService.StoreInfo != null)
            {
                // Store limits apply only once store info is present, and a limit of zero or less
                // counts as no limit.
                if (SignInService.StoreInfo.productPriceMax > 0 && priceAsDecimal > SignInService.StoreInfo.productPriceMax)
                {
                    // A whole-number limit is shown without decimals. A limit of 500 gives "Limit
                    // of $500 exceeded", while 499.99 is shown as is.
                    if (Math.Round(SignInService.StoreInfo.productPriceMax) == SignInService.StoreInfo.productPriceMax)
                    {
                        priceValidation = $"Limit of ${Math.Round(SignInService.StoreInfo.productPriceMax)} exceeded";
                    }
                    else
                    {
                        priceValidation = $"Limit of ${SignInService.StoreInfo.productPriceMax} exceeded";
                    }
                }
                else if (SignInService.StoreInfo.inventoryValueLimit > 0 && priceAsDecimal + SignInService.StoreInfo.inventoryValueCurrent > SignInService.StoreInfo.inventoryValueLimit)
                {
                    // The price is added to the current inventory value. With a current value of
                    // 900 and a limit of 1000, a price of 150 makes 1050 and fails, while 100
                    // makes exactly 1000 and passes.
                    priceValidation = "Exceeds inventory value limit";
                }
            }
            PriceValidation = priceValidation;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PriceValidation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PriceValidationIcon)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PriceValidationIconColor)));
            return priceValidation;
        }

        // Currently, this should always be 1
        public int Quantity => 1;

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        /// <summary>
        /// Unsubscribes from the photo being replaced before subscribing to the new one, so the old
        /// photo's later events no longer affect this listing's validation. Passing null clears the
        /// slot. The index must be within 0 to MAX_PHOTOS - 1, or the array access throws.
        /// </summary>
        public void SetPhotoAtIndex(int index, ListoPhoto photo)
        {
            if (Photos[index] != null)
            {
                Photos[index].PropertyChanged -= Photo_PropertyChanged;
            }
            Photos[index] = photo;
            if (Photos[index] != null)
            {
                Photos[index].PropertyChanged += Photo_PropertyChanged;
            }
            UpdatePhotosValidation();
        }

        private void Photo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ListoPhoto raises an empty property name when its file is replaced, meaning all of
            // its properties may have changed, so that case also revalidates.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ListoPhoto.UploadStatus))
            {
                UpdatePhotosValidation();
            }
        }

        public string PhotosValidation { get; private set; }
        public string PhotosValidationIcon => ValidationIconForError(PhotosValidation);
        public Color PhotosValidationIconColor => ValidationColorForError(PhotosValidation);
        /// <summary>
        /// An error outranks progress: one failed photo reports "Upload error" even if others are
        /// still uploading. UploadInProgress is true for any photo that has not completed, so a
        /// photo whose upload has not started also yields "Uploading...". A null result means slot
        /// 0 is filled and every filled slot has completed.
        /// </summary>
        public string UpdatePhotosValidation()
        {
            string photosValidation = null;
            if (Photos[0] == null)
            {
                photosValidation = "Main photo required";
            }
            else
            {
                foreach (ListoPhoto photo in Photos)
                {
                    if (photo != null && photo.UploadInError)
                    {
                        photosValidation = "Upload error";
                        break;
                    }
                }

                if (string.IsNullOrEmpty(photosValidation))
                {
                    foreach (ListoPhoto photo in Photos)
                    {
                        if (photo != null && photo.UploadInProgress)
                        {
                            photosValidation = "Uploading...";
                            break;
                        }
                    }
                }
            }

            PhotosValidation = photosValidation;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhotosValidation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhotosValidationIcon)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhotosValidationIconColor)));
            return photosValidation;
        }

        /// <summary>
        /// Any non-empty message selects the exclamation icon; null or empty selects the check
        /// icon.
        /// </summary>
        private string ValidationIconForError(string err)
        {
            if (!string.IsNullOrEmpty(err))
            {
                return FontAwesomeLabel.FAExclamationCircle;
            }

            return FontAwesomeLabel.FACheckCircle;
        }

        /// <summary>
        /// Uses the same emptiness test as the icon, so icon and color always switch together.
        /// </summary>
        private Color ValidationColorForError(string err)
        {
            if (!string.IsNullOrEmpty(err))
            {
                return Color.FromRgb(240, 218, 134);
            }

            return Color.FromRgb(97, 178, 140);
        }

        /// <summary>
        /// Returns null on success and a message otherwise. A non-null response ends the call with
        /// its first error, or with null when it has none. Only a null response or an exception
        /// gives the generic message; a filled slot whose UploadKey is still null throws in the
        /// loop and ends that way.
        /// </summary>
        public async Task<string> Publish()
        {
            string err = null;
            try
            {
                var photoGuids = new List<string>();
                foreach (var photo in Photos)
                {
                    // The key is sent without ".jpg", so "abc.jpg" becomes "abc". Replace removes
                    // that text anywhere in the key, not only at its end.
                    if (photo != null)
                    {
                        // the file extension can't be sent
                        photoGuids.Add(photo.UploadKey.Replace(".jpg", ""));
                    }
                }

                // Quantity is cast to short for the API call. A null StoreInfo throws here and
                // ends in the generic failure message.
                MelrorenResponse<string> response = await MelrorenApi.Instance.CreateCustomListing(SignInService.StoreInfo.storeKey, SkuId, this.Price, (short)Quantity, Title, Description, photoGuids);
                if (response != null)
                {
                    Log.Debug($"Successfully published listo for {SkuId}: {Title}");
                    // Only the first error is returned and reported, and the results are logged
                    // either way.
                    if (response.errors.Length > 0)
                    {
                        err = response.errors[0];
                        Logging.ReportError(Log, "Custom listing error", new Dictionary<string, string>() { { "err", err } });
                    }
                    foreach (string result in response.results)
                    {
                        Log.Debug("Custom listing result: " + result);
                    }
                    return err;
                }

                err = "Unable to publish listing";
            }
            catch (Exception ex)
            {
                err = "Unable to publish listing";
                Logging.ReportError(Log, ex, "Error uploading listo photo");
            }

            return err;
        }

        /// <summary>
        /// The lookup uses the key of the last filled photo slot, because the loop keeps
        /// overwriting photoId. A found URL is cached, and later calls return it without asking the
        /// API. On failure nothing is cached, the miss is reported, and the shop URL for ProductId
        /// is returned instead.
        /// </summary>
        public async Task<string> FetchPublishedUrl()
        {
            if (string.IsNullOrEmpty(customListingUrl))
            {
                string photoId = null;
                foreach (var photo in Photos)
                {
                    if (photo != null)
                    {
                        photoId = photo.UploadKey.Replace(".jpg", "");
                    }
                }

                if (!string.IsNullOrEmpty(photoId))
                {
                    MelrorenResponse <MelrorenStoreCustomListing> response = await MelrorenApi.Instance.FindCustomListingByPhotoGuid(SignInService.StoreInfo.storeKey, photoId);
                    // A response counts only when it reports success and has at least one result,
                    // and the first result's Url is taken.
                    if (response != null && response.success && response.results.Length > 0)
                    {
                        customListingUrl = response.results.First().Url;
                    }
                }

                if (string.IsNullOrEmpty(customListingUrl))
                {
                    Logging.ReportError(Log, "Unable to retrieve Listo URL", new Dictionary<string, string>
                    {
                        { "photoId", photoId },
                        { "environment", Utils.Settings.APIEnvironmentOverride },
                    });
                    return UI.MainView.ShopView.GetURLForProductId(ProductId);
                }
            }

            return customListingUrl;
        }
    }
}
