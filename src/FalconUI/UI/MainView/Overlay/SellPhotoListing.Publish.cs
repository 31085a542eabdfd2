/*
 * Handles the publish button for a photo listing being sold. It blocks repeat taps, then checks
 * the photo, title and price validation messages in that order, and only then awaits the listing's
 * publish call. On success it logs analytics, shows a completion popup, waits for the popup to
 * close and calls the close action with true. On failure it shows the returned error instead. The
 * isPublishing flag is shared state that is reset before each normal return.
 */
using System;
using System.Threading.Tasks;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using FalconUI.ViewModel;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FalconDB.ViewModel;

namespace FalconUI.UI.MainView.Overlay
{
	public partial class SellPhotoListing : ContentView
	{
        async Task OnPublishClicked() {
            // Guards against re-entry: a second tap while alerts or the publish call are being
            // awaited returns immediately.
            if (isPublishing) {
                return;
            }

            isPublishing = true;

            Analytics.LogEvent(Analytics.Event.SellPublishClicked);

            // Only the first non-empty message is shown, and the view scrolls to that section.
            if (!string.IsNullOrEmpty(photoListing.PhotosValidation)) {
                await mainPage.DisplayAlert("Cannot Publish", "There's an issue with your Photos: " + photoListing.PhotosValidation, "Ok");
                await scrollView.ScrollToAsync(layoutPhotos, ScrollToPosition.Start, true);
                // Without this reset the button would stay blocked after a validation failure.
                isPublishing = false;
                return;
            }

            if (!string.IsNullOrEmpty(photoListing.TitleValidation)) {
                await mainPage.DisplayAlert("Cannot Publish", "There's an issue with your Title: " + photoListing.TitleValidation, "Ok");
                await scrollView.ScrollToAsync(layoutTitle, ScrollToPosition.Start, true);
                isPublishing = false;
                return;
            }

            if (!string.IsNullOrEmpty(photoListing.PriceValidation)) {
                await mainPage.DisplayAlert("Cannot Publish", "There's an issue with your Price: " + photoListing.PriceValidation, "Ok");
                await scrollView.ScrollToAsync(layoutPrice, ScrollToPosition.Start, true);
                isPublishing = false;
                return;
            }

            buttonPublish.IsAnimateWait = true;

            // A null or empty result means success; any other text is the error shown below.
            var errorMessage = await photoListing.Publish();

            buttonPublish.IsAnimateWait = false;

            if (string.IsNullOrEmpty(errorMessage)) {
                Analytics.LogEventWithAPIEnvironment(Analytics.Event.SellListingPublished, Settings.APIEnvironmentOverride);

                var popup = new SellListingCompletePopup(mainPage, card, photoListing);
                await popup.Show();
                // The overlay stays open until the user dismisses the popup.
                await popup.PopupClosedTask;

                closeAction?.Invoke(true);
            }
            else {
                await mainPage.DisplayAlert("Unable to Publish", "There was an error attempting to publish this listing: " + errorMessage + "\n\nPlease try again.", "Ok");
            }

            isPublishing = false;
        }
	}
}
