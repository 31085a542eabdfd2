/*
 * Slides a 250-wide white drawer in from the right edge that lists seller navigation choices, and
 * records which one was tapped. Each button calls PickItem, which stores its Selections value in
 * SelectedItem and then closes the popup, so a caller reads SelectedItem once the popup is gone.
 * The entry matching the screen passed to the constructor is drawn in blue. SelectedItem stays
 * None if the popup closes by a background tap.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace Garsania.UI.Popup
{
	public class SellTabDrawerPopup : CloseablePopup
	{
		public enum Selections
		{
			/// <summary>
			/// Means no choice. SelectedItem starts here, and passing it as currentScreen leaves
			/// every entry black.
			/// </summary>
			None,
			SellerDashboard,
			MarketplaceSellerResources,
			SellerPortal
		}

		public Selections SelectedItem { get; private set; }

		public SellTabDrawerPopup(Selections currentScreen)
		{
			SelectedItem = Selections.None;
			HasSystemPadding = true;
			BackgroundColor = Color.FromRgba(0, 0, 0, 50);
			CloseWhenBackgroundIsClicked = true;

			// ScaleIn and ScaleOut are both 1, so the drawer only moves in and out from the right
			// without resizing.
			Animation = new ScaleAnimation {
				ScaleIn = 1,
				ScaleOut = 1,
				EasingIn = Easing.CubicInOut,
				EasingOut = Easing.CubicIn,
				DurationIn = 250,
				DurationOut = 200,
				PositionIn = MoveAnimationOptions.Right,
				PositionOut = MoveAnimationOptions.Right
			};

			Content = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(20, 40, 0, 0),
				Spacing = 5,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 250,
				BackgroundColor = Color.White,
				Children = {
					new Label {
						Text = "Sell",
						FontSize = 22,
						FontAttributes = FontAttributes.Bold
					},
					new RoundedFillButton {
						Text = FontAwesomeLabel.FAUsdCircle + "  Seller Dashboard",
						UseSolidFont = false,
						LabelHorizontalOptions = LayoutOptions.Start,
						FontSize = 16,
						HeightRequest = 40,
						TextColor = currentScreen == Selections.SellerDashboard ? Color.FromHex("1C75BD") : Color.Black,
						ButtonFillColor = Color.White,
						BorderColor = Color.White,
						Command = new Command(async () => {
							await PickItem(Selections.SellerDashboard);
						})
					},
					new BoxView {
						Color = (Color) Application.Current.Resources["TCGlightGrey"],
						HeightRequest = 1,
						Margin = new Thickness(0, 10, 0, 0)
					},
					new Label {
						Text = "Help & More",
						Margin = new Thickness(0, 20, 0, 5),
						FontSize = 22,
						FontAttributes = FontAttributes.Bold
					},
					new RoundedFillButton {
						Text = "Marketplace Seller Resources",
						LabelHorizontalOptions = LayoutOptions.Start,
						FontSize = 16,
						HeightRequest = 40,
						TextColor = currentScreen == Selections.MarketplaceSellerResources ? Color.FromHex("1C75BD") : Color.Black,
						ButtonFillColor = Color.White,
						BorderColor = Color.White,
						Command = new Command(async () => {
							await PickItem(Selections.MarketplaceSellerResources);
						})
					},
					new RoundedFillButton {
						Text = "Seller Portal",
						LabelHorizontalOptions = LayoutOptions.Start,
						FontSize = 16,
						HeightRequest = 40,
						TextColor = currentScreen == Selections.SellerPortal ? Color.FromHex("1C75BD") : Color.Black,
						ButtonFillColor = Color.White,
						BorderColor = Color.White,
						Command = new Command(async () => {
							await PickItem(Selections.SellerPortal);
						})
					}
				}
			};
		}

		private async Task PickItem(Selections item)
		{
			// Set before Close so the value is in place by the time anything waiting on the closed
			// popup reads it.
			SelectedItem = item;
			await this.Close();
		}
	}
}
