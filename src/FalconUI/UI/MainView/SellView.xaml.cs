/*
 * Runs the sell tab. The tab shows a main area that depends on sign-in state and store info, and
 * it can lay one child view (a photo listing or a web page) over that area. RebuildMainContent
 * picks which main area to show. SetChild and CloseChild keep the childView field, the close
 * button and the layout in step, and every close rebuilds the main area. MessageService flags
 * raised while the tab is visible trigger a rebuild, and the UIBusy flag on the main page stops
 * overlapping popups.
 */
using FalconDB.ViewModel;
using FalconUI.UI.MainView.Overlay;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using Garsania.Services;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using System;
using System.Threading.Tasks;
using SolnoLin;
using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
	public partial class SellView : ContentView, IMainView
	{
		/// <summary>
		/// Child views that ShowChild can open. Only NewListing needs a card argument.
		/// </summary>
		public enum ChildView
		{
			NewListing,
			SellerPortal,
			SellerOrders,
			SellerInventory
		}

		private MainPage mainPage;
		/// <summary>
		/// The open child view. Null means the main area is uncovered, and CloseChild and the
		/// hamburger drawer rely on that.
		/// </summary>
		private ContentView childView;
		private Label labelReadyToShipOrderCount, labelActiveInventoryCount;

		/// <summary>
		/// Number of ready-to-ship orders from the last count. It is 0 after a failed fetch and is
		/// sent with the analytics event when the ready-to-ship View button is pressed.
		/// </summary>
		private int readyToShipCount;

		public SellView(MainPage parent)
		{
			mainPage = parent;

			InitializeComponent();

			helplinkboxStartSelling.MainPage = mainPage;

			buttonClose.Text = FontAwesomeLabel.FATimes;
			buttonHamburger.FAIcon = FontAwesomeLabel.FABars;
			buttonHamburger.Command = new Command(async () => await OnHamburgerClick());
			buttonClose.Command = new Command(async () => await CloseChild());
			buttonScanToSell.Command = new Command(async () => await OnScanToSell());

			// The close button stays hidden until SetChild opens a child.
			buttonClose.IsVisible = false;
		}

		#region Event handlers
		/// <summary>
		/// Shows the drawer with the current screen marked, then acts on the chosen item.
		/// </summary>
		private async Task OnHamburgerClick()
		{
			if (mainPage.UIBusy)
				return;

			Analytics.LogEvent(Analytics.Event.SellHamburgerClick);

			SellTabDrawerPopup.Selections selection = SellTabDrawerPopup.Selections.None;

			try
			{
				mainPage.UIBusy = true;

				SellTabDrawerPopup.Selections currentSelection = SellTabDrawerPopup.Selections.None;
				// Marks the drawer item from the open child. Any WebViewGeneric child, including
				// the orders and inventory pages, maps to SellerPortal. A photo listing child
				// leaves it at None.
				if (childView == null)
					currentSelection = SellTabDrawerPopup.Selections.SellerDashboard;
				else if (childView is WebViewGeneric)
					currentSelection = SellTabDrawerPopup.Selections.SellerPortal;

				var drawer = new SellTabDrawerPopup(currentSelection);

				await drawer.Show();
				await drawer.PopupClosedTask;

				selection = drawer.SelectedItem;
			}
			finally
			{
				// UIBusy is cleared before acting on the choice below, because CloseChild and
				// ShowChild can open screens that run their own UIBusy checks.
				mainPage.UIBusy = false;
			}

			switch (selection)
			{
				case SellTabDrawerPopup.Selections.SellerDashboard:
					Analytics.LogEvent(Analytics.Event.SellMenuDashboardClick);
					await CloseChild();
					break;

				case SellTabDrawerPopup.Selections.MarketplaceSellerResources:
					Analytics.LogEvent(Analytics.Event.SellMenuSellResourcesClick);
					// Opens the resources page in a popup, so any open child view stays in place.
					await new WebViewPopup(new WebViewGeneric(mainPage, "https://help.sellerhub.example/hc/en-us/sections/introduction-to-selling", Analytics.Screen.Unknown), "Seller Resources").Show();
					break;

				case SellTabDrawerPopup.Selections.SellerPortal:
					Analytics.LogEvent(Analytics.Event.SellMenuSellerPortalClick);
					await ShowChild(ChildView.SellerPortal);
					break;

				default:
					break;
			}
		}
		#endregion

		#region IMainView
		public async Task OnAppearingAsync()
		{
			// Subscribes before the rebuild so that flags raised while the rebuild runs are not
			// missed. Each call must be matched by OnDisappearingAsync, or the handler is added
			// twice and each flag triggers two rebuilds.
			MessageService.OnFlagRaised += OnFlagRaised;

			await RebuildMainContent(true);

			if (Settings.ShowFirstSellTabOnboarding)
			{
				await new SellCoach(SellCoach.Help.FirstSellTab).Show();
				// The flag is cleared only after the coach popup has been shown, so the onboarding
				// appears once.
				Settings.ShowFirstSellTabOnboarding = false;
			}
		}

		public Task OnDisappearingAsync()
		{
			MessageService.OnFlagRaised -= OnFlagRaised;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Returns true only if a child was open, so the back press is consumed. The child is
		/// hidden and removed before the call returns, because CloseChild does that before its
		/// first await.
		/// </summary>
		public bool OnHardwareBack()
		{
			bool childOpen = childView != null;
			CloseChild();
			return childOpen;
		}

		public async Task OnTabReselectedAsync()
		{
			// CloseChild already rebuilds when it closes something, so the rebuild here runs only
			// when no child was open.
			if (!await CloseChild())
				await RebuildMainContent(true);
		}
		#endregion

		#region MessageService Events
		private void OnFlagRaised(MessageService.Events eventType, MessageService.FlagRaisedEventArgs e)
		{
			// Only sign-in and store-info changes cause a rebuild. Passing false refreshes the
			// counts from the StoreInfo already loaded, without calling RefreshStoreInfo again.
			if (eventType == MessageService.Events.UserSignInChanged || eventType == MessageService.Events.StoreInfoChanged)
			{
				Device.BeginInvokeOnMainThread(async () => await RebuildMainContent(false));

				// Make sure no other handlers process our event
				e.Handled = true;
			}
		}
		#endregion

		#region Private Helpers
		/// <summary>
		/// Picks the main area in order: not signed in gives the login invite, sign-in still
		/// running gives the loading label, store info present gives the dashboard, a failed login
		/// gives the error view, and otherwise the seller invite. With needToFetchStoreInfo false
		/// and store info present, the counts are filled in right away.
		/// </summary>
		private async Task RebuildMainContent(bool needToFetchStoreInfo)
		{
			if (SignInService.IsSignedIn)
			{
				if (!SignInService.InitialLoginComplete.Task.IsCompleted)
				{
					mainContent.Content = BuildLoadingView();
				}
				else if (SignInService.StoreInfo != null)
				{
					// The dashboard is built before the counts are fetched, so its labels show
					// "..." until UpdateMarketplaceAmounts writes into them.
					mainContent.Content = BuildFullMainView();

					if (needToFetchStoreInfo)
						await SignInService.RefreshStoreInfo();
					else
						await UpdateMarketplaceAmounts();
				}
				else if (!SignInService.InitialLoginComplete.Task.Result)
				{
					mainContent.Content = BuildErrorView();
				}
				else
				{
					mainContent.Content = BuildInviteToSellView();
				}
			}
			else
			{
				mainContent.Content = BuildInviteToLoginView();
			}
		}

		/// <summary>
		/// Lays out a grid with rows of 120, 60, 40, 60 and 20 units. The title spans all four
		/// columns of row 0. Counts, captions and View buttons go in the two star columns of rows 1
		/// to 3, and the 50-unit side columns and row 4 stay empty. Each call replaces the two
		/// count label fields.
		/// </summary>
		private Grid BuildFullMainView()
		{
			var grid = new Grid
			{
				BackgroundColor = (Color)Application.Current.Resources["TCGnearWhite"],
				RowSpacing = 0,
				ColumnSpacing = 0,

				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(120) },
					new RowDefinition { Height = new GridLength(60) },
					new RowDefinition { Height = new GridLength(40) },
					new RowDefinition { Height = new GridLength(60) },
					new RowDefinition { Height = new GridLength(20) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(50) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(50) },
				},
			};

			var labelMarketplaceOverview = new Label
			{
				Text = "Marketplace Overview",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 32,
				TextColor = Color.Black,
			};
			grid.Children.Add(labelMarketplaceOverview, 0, 0);
			Grid.SetColumnSpan(labelMarketplaceOverview, 4);

			labelReadyToShipOrderCount = new Label
			{
				Text = "...",
				FontSize = 28,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			grid.Children.Add(labelReadyToShipOrderCount, 1, 1);

			labelActiveInventoryCount = new Label
			{
				Text = "...",
				FontSize = 28,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			grid.Children.Add(labelActiveInventoryCount, 2, 1);

			var labelReadyToShip = new Label
			{
				Text = "Ready to Ship",
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = (Color)Application.Current.Resources["TCGdarkestGrey"]
			};
			grid.Children.Add(labelReadyToShip, 1, 2);

			var labelActiveListings = new Label
			{
				Text = "Active Listings",
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = (Color)Application.Current.Resources["TCGdarkestGrey"]
			};
			grid.Children.Add(labelActiveListings, 2, 2);

			var buttonViewReadyToShip = new RoundedFillButton
			{
				AutomationId = "sellButtonViewReadyToShip",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 80,
				HeightRequest = 44,
				BorderColor = Color.FromHex("#E8F1F9"),
				ButtonFillColor = Color.FromHex("#E8F1F9"),
				TextColor = Color.Black,
				Text = "View",
				FontSize = 14,
				CornerRadius = 3,
				Command = new Command(async () =>
				{
					Analytics.LogEventWithCount(Analytics.Event.SellViewReadyToShip, readyToShipCount);
					await ShowChild(ChildView.SellerOrders);
				})
			};
			grid.Children.Add(buttonViewReadyToShip, 1, 3);

			var buttonViewActiveListings = new RoundedFillButton
			{
				AutomationId = "sellButtonViewActiveListings",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 80,
				HeightRequest = 44,
				BorderColor = Color.FromHex("#E8F1F9"),
				ButtonFillColor = Color.FromHex("#E8F1F9"),
				TextColor = Color.Black,
				Text = "View",
				FontSize = 14,
				CornerRadius = 3,
				Command = new Command(async () =>
				{
					// Reads the listing count from StoreInfo when the button is pressed, not from
					// the label text.
					Analytics.LogEventWithCount(Analytics.Event.SellViewActiveListings, (int)SignInService.StoreInfo.productCountCurrent);
					await ShowChild(ChildView.SellerInventory);
				})
			};
			grid.Children.Add(buttonViewActiveListings, 2, 3);

			return grid;
		}

		/// <summary>
		/// Must run after BuildFullMainView, because it writes into the labels that call created.
		/// The listing count comes from StoreInfo. The order count comes from the list of
		/// ready-to-ship order IDs, for example 3 IDs shows "3".
		/// </summary>
		private async Task UpdateMarketplaceAmounts()
		{
			labelActiveInventoryCount.Text = SignInService.StoreInfo.productCountCurrent.ToString();

			string[] orderIds = await MelrorenApi.Instance.GetReadyToShipOrderIdsForStore(SignInService.StoreInfo.storeKey);
			if (orderIds != null)
			{
				readyToShipCount = orderIds.Length;
				labelReadyToShipOrderCount.Text = readyToShipCount.ToString();
			}
			else
			{
				// A null result from the order fetch shows "err" and resets the count to 0, so the
				// analytics event never reports a stale number.
				readyToShipCount = 0;
				labelReadyToShipOrderCount.Text = "err";
			}
		}

		private View BuildLoadingView()
		{
			return new Label
			{
				Text = "Logging in...",
				BackgroundColor = (Color)Application.Current.Resources["TCGlightestGrey"],
				TextColor = (Color)Application.Current.Resources["TCGmediumGrey"],
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
				HeightRequest = 100
			};
		}

		private View BuildErrorView()
		{
			var labelError = new Label
			{
				Text = "Error logging in...",
				Margin = new Thickness(60, 0, 60, 0),
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HeightRequest = 60,
				TextColor = Color.White
			};

			var buttonErrorRetry = new RoundedFillButton
			{
				AutomationId = "sellButtonErrorRetry",
				Margin = new Thickness(50, 20, 50, 40),
				HeightRequest = 44,
				ButtonFillColor = Color.FromRgb(145, 78, 158),
				BorderColor = Color.FromRgb(145, 78, 158),
				CornerRadius = 22,
				Text = "Retry",
				UseSolidFont = false,
				TextColor = (Color)Application.Current.Resources["TCGskyTint"],
				Command = new Command(async () => await OnErrorRetryClick())
			};

			// Queues a redraw of the custom button on the main thread. It runs after this method
			// returns, once the view has been placed in mainContent.
			Device.BeginInvokeOnMainThread(() => buttonErrorRetry.Invalidate());

			return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.FromRgb(145, 78, 158),
				Spacing = 0,
				Children = { labelError, buttonErrorRetry }
			};
		}

		private View BuildInviteToSellView()
		{
			var labelInviteToSell = new Label
			{
				Text = "Become a seller to list items on ElreFen.com!",
				Margin = new Thickness(60, 0, 60, 0),
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HeightRequest = 100,
				TextColor = Color.White
			};

			var buttonStartSelling = new RoundedFillButton
			{
				AutomationId = "sellButtonStartSelling",
				Margin = new Thickness(50, 20, 50, 40),
				HeightRequest = 44,
				ButtonFillColor = Color.FromRgb(146, 127, 210),
				BorderColor = Color.FromRgb(179, 165, 223),
				CornerRadius = 22,
				Text = "Become a Seller",
				UseSolidFont = false,
				TextColor = Color.White,
				Command = new Command(async () => await OnStartSellingClick())
			};

			Device.BeginInvokeOnMainThread(() => buttonStartSelling.Invalidate());

			return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.FromRgb(109, 77, 204),
				Spacing = 0,
				Children = { labelInviteToSell, buttonStartSelling }
			};
		}

		private View BuildInviteToLoginView()
		{
			var labelInviteToLogIn = new Label
			{
				Text = "Log in to be able to sell cards, supplies, and more!",
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				HeightRequest = 100,
				TextColor = Color.White
			};

			var buttonLogin = new RoundedFillButton
			{
				AutomationId = "sellButtonLogin",
				Margin = new Thickness(50, 20, 50, 40),
				HeightRequest = 44,
				ButtonFillColor = Color.FromRgb(119, 155, 222),
				BorderColor = Color.FromRgb(165, 189, 232),
				CornerRadius = 22,
				Text = $"{FontAwesomeLabel.FAUserCircle} Log In",
				UseSolidFont = false,
				TextColor = Color.White,
				Command = new Command(async () => await OnLoginClick())
			};

			Device.BeginInvokeOnMainThread(() => buttonLogin.Invalidate());

			return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.FromRgb(75, 133, 228),
				Spacing = 0,
				Children = { labelInviteToLogIn, buttonLogin }
			};
		}

		/// <summary>
		/// Public entry point for opening the listing screen for a card from outside this view.
		/// </summary>
		public async Task LoadNewListoForCard(CardAsset card)
		{
			await ShowChild(ChildView.NewListing, card);
		}

		private async Task OnLoginClick()
		{
			if (mainPage.UIBusy)
				return;

			try
			{
				mainPage.UIBusy = true;

				Analytics.LogEvent(Analytics.Event.SellLoginFromSellClick);

				var signinPopup = new FalconSignInPopup(mainPage);
				await signinPopup.Show();
				await signinPopup.PopupClosedTask;
			}
			finally
			{
				mainPage.UIBusy = false;
				// Runs even if the popup throws. It logs the sign-in result and reports the Sell
				// screen again, because the popup covered it.
				Analytics.LogSignInAnalyticsEvent(Analytics.Screen.Sell, SignInService.IsSignedIn, SignInService.IsLiveSeller);
				Analytics.ScreenChange(Analytics.Screen.Sell);
			}
		}

		private Task OnStartSellingClick()
		{
			Analytics.LogEvent(Analytics.Event.SellSellerRegFromSellClick);
			return SellerAdmin.ShowSellerRegistration(mainPage, Analytics.Screen.Sell);
		}

		private async Task OnErrorRetryClick()
		{
			if (mainPage.UIBusy)
				return;

			try
			{
				mainPage.UIBusy = true;

				// An empty or null message means the seller sign-in worked. Only a non-empty
				// message is shown in an alert.
				string errorMessage = await SignInService.SellerSignIn();
				if (!string.IsNullOrEmpty(errorMessage))
					await mainPage.DisplayAlert("Error Signing In", errorMessage, "OK");
			}
			finally
			{
				mainPage.UIBusy = false;
			}
		}

		private async Task OnScanToSell()
		{
			Analytics.LogEvent(Analytics.Event.SellAnItemClick);

			var popup = new ScanToSellWizardPopup(mainPage);
			await popup.Show();
			await popup.PopupClosedTask;

			// Only a card chosen in the wizard opens a listing. Closing the wizard without a
			// choice does nothing.
			if (popup.SelectedCard != null)
				await LoadNewListoForCard(popup.SelectedCard);
		}

		/// <summary>
		/// Builds the requested child and installs it with SetChild, then calls its
		/// OnAppearingAsync. NewListing does nothing if the card is null or the login check fails.
		/// The web views load their first page before being installed and are shown with the header
		/// bar.
		/// </summary>
		public async Task ShowChild(ChildView child, CardAsset card = null)
		{
			switch (child)
			{
				case ChildView.NewListing:
					if (card != null)
					{
						if (await SellPhotoListing.CheckLoginForSellPhotoListing(mainPage))
						{
							var newListingView = new SellPhotoListing(mainPage, card,
								async success =>
								{
									// The listing view reports through this callback when it ends.
									// It always closes the child, and on success it also shows a
									// coach about waiting for the listing to go live.
									await CloseChild();
									if (success)
										await new SellCoach(SellCoach.Help.WaitForActiveListing).Show();
								});

							await SetChild(newListingView);
							await newListingView.OnAppearingAsync();
						}
					}
					break;

				case ChildView.SellerPortal:
					var sellerPortalView = new WebViewGeneric(mainPage, Settings.UrlSellerAdmin, Analytics.Screen.SellerAdmin);
					sellerPortalView.LoadInitialPage();

					await SetChild(sellerPortalView, true);
					await sellerPortalView.OnAppearingAsync();
					break;

				case ChildView.SellerOrders:
					var sellerOrdersView = new WebViewGeneric(mainPage, Settings.UrlSellerOrders, Analytics.Screen.SellerAdmin);
					sellerOrdersView.LoadInitialPage();

					await SetChild(sellerOrdersView, true);
					await sellerOrdersView.OnAppearingAsync();
					break;

				case ChildView.SellerInventory:
					var sellerInventoryView = new WebViewGeneric(mainPage, Settings.UrlSellerInventory, Analytics.Screen.SellerAdmin);
					sellerInventoryView.LoadInitialPage();

					await SetChild(sellerInventoryView, true);
					await sellerInventoryView.OnAppearingAsync();
					break;
			}
		}

		/// <summary>
		/// Closes any current child first, which also rebuilds the main area, so at most one child
		/// is in mainLayout. With the header bar the child starts at row 2 and spans 3 rows, so
		/// rows 0 and 1 stay visible. Otherwise it starts at row 1 and spans 4 rows.
		/// </summary>
		private async Task SetChild(ContentView child, bool showHeaderBar = false)
		{
			await CloseChild();

			if (showHeaderBar)
			{
				mainLayout.Children.Add(child, 0, 2);
				Grid.SetRowSpan(child, 3);
			}
			else
			{
				mainLayout.Children.Add(child, 0, 1);
				Grid.SetRowSpan(child, 4);
			}

			child.IsVisible = true;

			buttonClose.IsVisible = true;

			// childView is assigned last, after the child is in the layout, because CloseChild
			// removes whatever this field holds.
			childView = child;
		}

		/// <summary>
		/// Returns true only if a child was open. It hides the close button and the child, removes
		/// the child from the layout, clears the field, and then rebuilds the main area with a
		/// store-info fetch so the dashboard is current when it is uncovered.
		/// </summary>
		public async Task<bool> CloseChild()
		{
			bool retVal = false;

			if (childView != null)
			{
				buttonClose.IsVisible = false;

				childView.IsVisible = false;
				mainLayout.Children.Remove(childView);
				childView = null;

				await RebuildMainContent(true);

				retVal = true;
			}

			return retVal;
		}
		#endregion
	}
}
