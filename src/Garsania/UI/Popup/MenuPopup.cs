/*
 * Shows a bottom-anchored sheet of text buttons, one per menu string, and reports which one was
 * tapped. ShowMenu sets up a popup, shows it, waits for it to close and then returns SelectedItem.
 * Setting MenuItems rebuilds the button stack each time, and LastItemIsDestructive is read during
 * that rebuild.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace Garsania.UI.Popup
{
	public class MenuPopup : CloseablePopup
	{
		public static async Task<string> ShowMenu(string[] menuItems, bool lastItemIsDestructive = false)
		{
			var menu = new MenuPopup();
			// Must be set before MenuItems, because the MenuItems setter rebuilds the buttons and
			// reads this flag only then. Swapping these two lines would leave the last item black.
			menu.LastItemIsDestructive = lastItemIsDestructive;
			menu.MenuItems = menuItems;
			await menu.Show();
			await menu.PopupClosedTask;

			// Null when the popup closed without a button press, such as by a background tap.
			return menu.SelectedItem;
		}

		private StackLayout buttonStack;
		private ContentView popupContainer;
		private string[] _menuItems;

		public MenuPopup()
		{
			HasSystemPadding = true;
			BackgroundColor = Color.FromRgba(0, 0, 0, 50);
			CloseWhenBackgroundIsClicked = true;

			this.Animation = new ScaleAnimation() {
				ScaleIn = 1,
				ScaleOut = 0.9,
				EasingIn = Easing.CubicInOut,
				EasingOut = Easing.CubicIn,
				DurationIn = 250,
				DurationOut = 200,
				PositionIn = MoveAnimationOptions.Bottom,
				PositionOut = MoveAnimationOptions.Bottom
			};

			buttonStack = new StackLayout {
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			popupContainer = new ContentView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Color.White,
				Content = buttonStack
			};

			Content = popupContainer;
		}

		#region Properties

		public string[] MenuItems
		{
			get { return _menuItems; }
			set { _menuItems = value; RebuildMenuContainer(); }
		}

		public string SelectedItem { get; private set; }

		public bool LastItemIsDestructive { get; set; }

		#endregion

		#region Methods

		private void RebuildMenuContainer()
		{
			buttonStack.Children.Clear();

			// On null or empty items the stack stays cleared and the previous height is kept.
			if(MenuItems != null && MenuItems.Length > 0)
			{
				// Each item takes a 1-unit divider plus a 55-unit button, so 56 per item; three
				// items give 168.
				popupContainer.HeightRequest = MenuItems.Length * 56;

				RoundedOutlineButton button = null;
				foreach(var item in MenuItems)
				{
					var line = new ContentView {
						BackgroundColor = (Color) Application.Current.Resources["TCGlightGrey"],
						HeightRequest = 1,
						VerticalOptions = LayoutOptions.Start,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					buttonStack.Children.Add(line);

					button = new RoundedOutlineButton {
						HeightRequest = 55,
						BorderColor = Color.Transparent,
						ButtonFillColor = Color.Transparent,
						TextColor = Color.Black,
						Text = item,
						FontSize = 18,
						Command = new Command(async () => {
							SelectedItem = item;
							await Close();
						})
					};
					buttonStack.Children.Add(button);
				}

				// button holds the last one created, and the length check above guarantees it is
				// not null.
				if(LastItemIsDestructive)
				{
					button.TextColor = Color.Red;
				}
			}
		}

		#endregion
	}
}
