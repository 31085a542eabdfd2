/*
 * Full-screen popup that shows a centered, 100-unit running spinner over a mostly transparent
 * black backdrop. Tapping outside does not dismiss it, so it stays up until it is closed in code.
 */
using Xamarin.Forms;

//DoNotTranslate
namespace Garsania.UI.Popup
{
	public class ActivityIndicatorPopup : CloseablePopup
	{
		public ActivityIndicatorPopup()
		{
			HasSystemPadding = false;
			BackgroundColor = Color.FromRgba(0, 0, 0, 50);
			CloseWhenBackgroundIsClicked = false;

			var activityIndicator = new ActivityIndicator();
			activityIndicator.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false);
			activityIndicator.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false);
			activityIndicator.IsRunning = true;
			activityIndicator.WidthRequest = 100;
            activityIndicator.HeightRequest = 100;

			Content = activityIndicator;
		}
	}
}
