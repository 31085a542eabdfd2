/*
 * Builds a full-screen black popup that shows an image loaded by FallbackImage from the given
 * sources, with a loading indicator behind it and a close button on top. The indicator starts
 * animating once the popup is built and stops when FallbackImage runs its SuccessCommand.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Garsania.UI.Controls;
using Xamarin.Forms;
namespace Garsania.UI.Popup
{
	public class ImageViewPopup : CloseablePopup
	{
		public ImageViewPopup(IList<ImageSource> imageSources)
		{
			// This row is kept at zero height, so the 44-unit bar in row 1 sits at the very top.
			var topRow = new RowDefinition() {Height = new GridLength(0)};
			var loadingIndicator = new LoadingIndicatorDots() {
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Fill
			};
			var closeButton = new RoundedOutlineButton {
				LabelHorizontalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				WidthRequest = 100,
				BorderColor = Color.Transparent,
				ButtonFillColor = Color.Transparent,
				TextColor = Color.White,
				Text = FontAwesomeLabel.FATimes,
				UseSolidFont = false,
				FontSize = 18,
				Command = new Command(async () => {
					await Close();
				}),
				AutomationId = "imageViewPopupButtonClose"
			};
			var fallbackImg = new FallbackImage {
				ImageSources = imageSources,
				SuccessCommand = new Command(() => {
					loadingIndicator.StopAnimation();
				})
			};
			var imgContainerView = new ContentView {
				Content = fallbackImg
			};
			var layout = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Black,
				RowDefinitions = {
					topRow,
					new RowDefinition() {Height = new GridLength(44)},
					new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
				}
			};
			// The indicator and the image both start at row 1 and span the 44-unit bar plus the
			// star row, so they fill the screen. The close button shares only the bar.
			layout.Children.Add(loadingIndicator, 0, 1);
			Grid.SetRowSpan(loadingIndicator, 2);
			layout.Children.Add(imgContainerView, 0, 1);
			Grid.SetRowSpan(imgContainerView, 2);
			// Added last so it is drawn above the image and stays tappable.
			layout.Children.Add(closeButton, 0, 1);

			Content = layout;
			loadingIndicator.StartAnimation(700);
		}
	}
}
