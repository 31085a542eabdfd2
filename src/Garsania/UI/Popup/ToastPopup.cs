/*
 * Shows a small message box that slides in from the left and closes itself after a timeout or when
 * tapped. ShowToast builds the popup and returns once Show completes, without waiting for it to
 * close. The countdown starts in OnAppearing.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Garsania.UI.Popup
{
	public class ToastPopup : CloseablePopup
	{
		public static async Task ShowToast(string message, int timeout = 2500)
		{
			// The object initializer runs after the constructor, which is what lets Message be set
			// here: it writes to toastLabel, which is created there.
			var toast = new ToastPopup {
				Message = message,
				Timeout = timeout
			};
			await toast.Show();
		}

		private const int animationDurationOut = 300;
		private Label toastLabel;

		#region Properties

		public string Message {
			get { return toastLabel.Text; }
			set { toastLabel.Text = value; }
		}

		public int Timeout { get; set; }

		#endregion

		public ToastPopup() : base()
		{
			Timeout = 2500;
			BackgroundColor = Color.Transparent;
			InputTransparent = true;

			this.Animation = new ScaleAnimation {
				ScaleIn = 1,
				ScaleOut = 0.9,
				EasingIn = Easing.CubicInOut,
				EasingOut = Easing.CubicIn,
				DurationIn = 500,
				DurationOut = animationDurationOut,
				PositionIn = MoveAnimationOptions.Left,
				PositionOut = MoveAnimationOptions.Left
			};

			toastLabel = new Label {
				AutomationId = "toastLabelMessage",
				Margin = new Thickness(20, 0, 20, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.White
			};

			var labelContainer = new ContentView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromRgba(60, 181, 74, 230),
				Content = toastLabel
			};

			var toastContainer = new ContentView {
				Margin = new Thickness(0, 100, 0, 0),
				WidthRequest = 250,
				HeightRequest = 100,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				Content = labelContainer
			};

			var tapHandler = new TapGestureRecognizer();
			// Lets a tap dismiss the toast before the timer does.
			tapHandler.Tapped += async (s, e) => {
				await Close();
			};
			toastContainer.GestureRecognizers.Add(tapHandler);

			Content = toastContainer;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			Task.Run(async () => {
				// Waits Timeout minus the 300 ms exit animation so the close finishes near the
				// timeout. The default 2500 gives a 2200 ms wait, and any Timeout under 300 is
				// clamped to no wait.
				await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, Timeout - animationDurationOut)));
				await Close();
			});
		}
	}
}
