/*
 * Shows a listing photo at full size and lets the user replace it by taking a new picture or
 * picking one from the library. Either path acquires an image, validates it against the main page,
 * stores it on the photo, starts its upload and closes the popup. Any exception is shown as an
 * alert on the main page instead.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FalconUI.UI.MainView;
using FalconUI.UI.MainView.Overlay;
using FalconUI.Utils;
using FalconUI.ViewModel;

using Garsania.UI.Controls;


namespace FalconUI.UI.Popup
{
	public partial class SellPhotoDetailPopup : Garsania.UI.Popup.CloseablePopup
	{
		MainPage mainPage = null;
		ListoPhoto listoPhoto = null;
		public SellPhotoDetailPopup(MainPage parent, ListoPhoto photo)
		{
			mainPage = parent;
			listoPhoto = photo;
			this.InitializeComponent();

			var cachedImage = new FFImageLoading.Forms.CachedImage()
			{
				Source = photo.ImgSrc,
				Aspect = Aspect.AspectFit,
				AutomationId = "photodetailListoImage"
			};
			imageContainer.Content = cachedImage;

			buttonClose.Text = FontAwesomeLabel.FAChevronLeft + " Done";
			buttonClose.Command = new Command(async () => await Close(true));
			buttonRetake.Command = new Command(async () => await OnRetakeClicked());
			buttonChooseFromLibrary.Command = new Command(async () => await OnChooseFromLibraryClicked());
		}

		protected override async Task OnAppearingAnimationEndAsync()
		{
			Analytics.ScreenChange(Analytics.Screen.SellPhotoDetail);
			await base.OnAppearingAnimationEndAsync();
		}

		private async Task OnRetakeClicked()
		{
			try
			{
				// Passing true takes the camera path; the library handler below passes false.
				CapturedImage file = await CapturedImage.AcquirePhotoAsync(true);

				var isValid = await SellPhotoListing.CheckImageIsValid(mainPage, file);
				// An invalid image leaves the popup open and the existing photo unchanged.
				if (isValid == false) return;

				listoPhoto.File = file;
				// Upload is not awaited here, so closing the popup does not wait for it.
				listoPhoto.Upload();

				await Close(true);
			}
			catch (Exception e)
			{
				await mainPage.DisplayAlert("Could Not Retake", e.Message ?? "", "Ok");
			}
		}

		private async Task OnChooseFromLibraryClicked()
		{
			try
			{
				CapturedImage file = await CapturedImage.AcquirePhotoAsync(false);

				var isValid = await SellPhotoListing.CheckImageIsValid(mainPage, file);
				if (isValid == false) return;

				listoPhoto.File = file;
				listoPhoto.Upload();

				await Close(true);
			}
			catch (Exception e)
			{
				await mainPage.DisplayAlert("Could Not Choose From Library", e.Message ?? "", "Ok");
			}
		}


	}
}
