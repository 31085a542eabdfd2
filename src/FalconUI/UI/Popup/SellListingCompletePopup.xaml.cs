/*
 * Shows a confirmation popup after a card listing is published, with the card art, title, price
 * and description. The constructor keeps the parent page, card and listing in fields, then fills
 * the view and wires the four buttons to async handlers. Each handler reads those fields later:
 * the listing supplies the link to copy and the shop to open, and the card's printing id opens
 * seller admin.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FalconDB.ViewModel;

using FalconUI.Utils;
using FalconUI.ViewModel;

using FFImageLoading.Forms;

using Garsania.UI.Popup;
using Garsania.UI.Platform;
using Garsania.UI.Controls;

namespace FalconUI.UI.Popup {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SellListingCompletePopup : CloseablePopup {
		MainPage mainPage;
		CardAsset card;
		Listo listo;

		public SellListingCompletePopup(MainPage parent, CardAsset cardListed, Listo listoListed) {
			mainPage = parent;
			card = cardListed;
			listo = listoListed;
			InitializeComponent();

			labelCheckmark.Text = FontAwesomeLabel.FACheckCircle;

			// Populate view
			imageCardArt.CacheDuration = TimeSpan.FromDays(1);
			imageCardArt.ImageSources = new List<ImageSource>() {
				new UriImageSource {
					Uri = new Uri($"https://elrefen-cdn.elrefen.com/product/{card.PrintingId}_in_1000x1000.jpg")
				},
				new UriImageSource {
					Uri = new Uri($"https://elrefen-cdn.elrefen.com/product/image-missing_in_1000x1000.jpg")
				}
			};

			labelTitle.Text = listoListed.Title;
			// The "n2" format adds group separators and two decimals under the current culture, so
			// 1234.5 shows as "$1,234.50".
			labelPrice.Text = "$" + listoListed.Price.ToString("n2");
			labelDescription.Text = listoListed.Description;

			buttonCopyLink.Text = FontAwesomeLabel.FALink + "  Copy Link";
			buttonCopyLink.Command = new Command(async () => {
				await OnCopyLink();
			});

			buttonSeeListing.Text = FontAwesomeLabel.FAShoppingCart + "  View in Shop";
			buttonSeeListing.Command = new Command(async () => {
				await OnSeeListing();
			});

			buttonSeeInAdmin.Text = FontAwesomeLabel.FATag + "  Manage Listing";
			buttonSeeInAdmin.Command = new Command(async () => {
				await OnSeeInAdminPanel();
			});

			buttonClose.Command = new Command(async () => {
				await Close(withAnimation: true);
			});
		}

		protected override async Task OnAppearingAnimationEndAsync() {
			// The screen view is logged only once the appearing animation has finished, before the
			// base handling runs.
			Analytics.ScreenChange(Analytics.Screen.SellListingPublished);
			await base.OnAppearingAnimationEndAsync();
		}

		async Task OnCopyLink() {
			Analytics.LogEvent(Analytics.Event.SellListingPublishedCopyLink);

			IClipboard clipboard = DependencyService.Get<IClipboard>();
			// The published URL is fetched on each tap. The clipboard write and the alert wait
			// until it returns.
			string url = await listo.FetchPublishedUrl();
			clipboard.CopyToClipboard(url);
			await mainPage.DisplayAlert("Copy Link", "A link to this item has been copied to the clipboard.", "OK");
		}

		async Task OnSeeListing() {
			Analytics.LogEvent(Analytics.Event.SellListingPublishedViewListing);
			await mainPage.OpenShopForListo(listo);
			// The popup closes only after the shop has opened. The admin handler below leaves the
			// popup open.
			await Close(withAnimation: true);
		}

		async Task OnSeeInAdminPanel() {
			await SellerAdmin.ShowSellerAdminForProductId(mainPage, card.PrintingId, Analytics.Screen.SellListingPublished);
		}
	}
}
