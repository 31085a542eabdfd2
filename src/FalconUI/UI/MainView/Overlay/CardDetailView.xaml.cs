/*
 * Shows one card's details as an overlay on the main page: Show fills the variant, condition and
 * language pickers, the art, the price, the game-specific details and an also-purchased list, then
 * animates the view in. Hide animates it out and completes the task exposed by
 * DetailViewClosedTask. Choosing a different variant, condition or language loads another record
 * and copies it into the same Card object with CloneFrom. When Card raises PropertyChanged with an
 * empty name or ProductConditionId, every section is rebuilt; a Quantity change refreshes only the
 * price. Price lookups finish in the background, and a counter lets only the newest one write the
 * labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading;

using Garsania.UI.Controls;

using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Services;
using FalconUI.UI.Popup;
using FalconUI.UI.Controls;
using FalconUI.Utils;

using FalconDB.Market;

namespace FalconUI.UI.MainView.Overlay
{

	public partial class CardDetailView : ContentView
	{
		/// <summary>
		/// Null until the first Show, and each Show replaces the source, so callers must read this
		/// after Show has started to await the current showing.
		/// </summary>
		public Task DetailViewClosedTask
		{
			get { return taskCompletionSource?.Task; }
		}

		public CardAsset Card { get; private set; }

		private MainPage mainPage;
		private List<PricingProvider> pricingProviders;
		private List<string> pricingProviderShortNames;

		/// <summary>
		/// Created by each Show and completed with true by Hide.
		/// </summary>
		private TaskCompletionSource<bool> taskCompletionSource;
		// Counts the price requests, so only the latest one fills the price labels.
		private int priceRequest;

		/// <summary>
		/// Wires the button commands and picker handlers once. They all read Card, which stays null
		/// until Show assigns it, so Show must run before any of them fires.
		/// </summary>
		public CardDetailView (MainPage parent)
		{
			mainPage = parent;

			InitializeComponent ();

			buttonDecreaseQuantity.FAIcon = FontAwesomeLabel.FAMinus;
			buttonIncreaseQuantity.FAIcon = FontAwesomeLabel.FAPlus;

			buttonDecreaseQuantity.Command = new Command(() =>
			{
				// Keeps the quantity at zero or above: a tap at 0 does nothing, and a tap at 3
				// gives 2.
				if (Card.Quantity > 0)
				{
					Card.Quantity--;
				}
			});

			buttonIncreaseQuantity.Command = new Command(() =>
			{
				Card.Quantity++;
			});

			buttonClose.Text = FontAwesomeLabel.FATimes;
			buttonClose.Command = new Command(async () =>
			{
				await Hide();
			});

			setSelectionButton.Command = new Command(async () =>
			{
				await ShowCardSetChooserPage();
			});

			pickerVariant.ItemSelected += OnVariantSelected;
			pickerCondition.ItemSelected += OnConditionSelected;
			pickerLanguage.ItemSelected += OnLanguageSelected;

			imageArtClip.CacheDuration = TimeSpan.FromDays(1);
			var clickArtTap = new TapGestureRecognizer();
			clickArtTap.Tapped += (s, e) => { ArtImageTapped(s, e); };
			imageArtClip.GestureRecognizers.Add(clickArtTap);

			buttonSell.Text = $"{FontAwesomeLabel.FATag}  Sell Online";
			buttonShop.Text = $"{FontAwesomeLabel.FAShoppingCart}  Shop Listings";
			buttonShop.Command = new Command(async () =>
			{
				await OnShopClicked();
			});
			buttonSell.Command = new Command(async () =>
			{
				await OnSellClicked();
			});

			// Parallel to pricingProviderShortNames and indexed by the active tab. Index i must
			// name the same provider in both lists, so a new provider needs its short name at the
			// same position.
			pricingProviders = new List<PricingProvider>
			{
				PricingProvider.ElreFenMarketSpecific,
				PricingProvider.ElreFenMid,
				PricingProvider.ElreFenLow,
				PricingProvider.ElreFenDirectLow
			};
			pricingProviderShortNames = new List<string>
			{
				"Market",
				"Mid",
				"Low",
				"Direct Low"
			};
			// Builds one active and one inactive tab view per short name, in list order. Spaces
			// are stripped from the automation id, so "Direct Low" gives
			// cardDetailViewPricingTabButtonDirectLowActive.
			pricingProviderTabs.ActiveTabs = pricingProviderShortNames.Select((arg) =>
				CreatePricingProviderTabButton(arg, true, $"cardDetailViewPricingTabButton{arg.Replace(" ", "")}Active")).ToList();
			pricingProviderTabs.InactiveTabs = pricingProviderShortNames.Select((arg) =>
				CreatePricingProviderTabButton(arg, false, $"cardDetailViewPricingTabButton{arg.Replace(" ", "")}Inactive")).ToList();

			scrollerAlsoPurchased.FuncRetrieveListAsync = FetchCustomersAlsoPurchasedAsync;
			scrollerAlsoPurchased.CardClicked += OnSimilarCardClicked;
		}

		/// <summary>
		/// A label over a 2-unit-high bar; active tabs draw both in white, inactive ones in greys
		/// from the app resources.
		/// </summary>
		View CreatePricingProviderTabButton (string text, bool active, string automationId)
		{
			return new StackLayout
			{
				AutomationId = automationId,
				Orientation = StackOrientation.Vertical,
				Spacing = 4,
				VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
				Children =
				{
					new Label
					{
						Text = text,
						TextColor = active ? Color.White : (Color)Application.Current.Resources["TCGmediumGrey"],
						FontSize = 13,
						LineBreakMode = LineBreakMode.TailTruncation,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Start
					},
					new BoxView
					{
						HeightRequest = 2,
						WidthRequest = 10,
						HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
						BackgroundColor = active ? Color.White : (Color)Application.Current.Resources["TCGdarkestGrey"]
					}
				}
			};
		}

		public async Task Show(CardAsset selectedCard)
		{
			// Replaced first so that DetailViewClosedTask refers to this showing, which the next
			// Hide completes.
			taskCompletionSource = new TaskCompletionSource<bool>();

			Card = selectedCard; // Edits to this variable do not modify the referenced printing/category/customer variables, shallow copy only
			BindingContext = Card;
			// Hide removes this subscription, so Show and Hide calls must alternate, or the
			// refresh handler runs more than once per change.
			Card.PropertyChanged += Card_PropertyChanged;

			// Condition choices depend on the game category and must be in place before
			// ResetCardSelectionAsync selects Card.Condition.
			pickerCondition.PickerItems = ConditionUI.GetForCategory(Card.CategoryId);

			await ResetCardSelectionAsync();
			ResetCardArtDisplay();
			// Must come before ResetPriceDisplay, which indexes both provider lists with
			// ActiveTab.
			pricingProviderTabs.ActiveTab = pricingProviders.IndexOf(Settings.PricingProvider);
			ResetPriceDisplay();

			// Start with a blank slate
			stackItemDetails.Children.Clear();
			stackItemDetails.Children.Add(new Label
			{
				Text = "...",
				TextColor = Color.White
			});
			// Not awaited, so the details load while the overlay animates; the method later clears
			// the "..." placeholder on the main thread.
			ResetItemDetailsAsync();

			scrollerAlsoPurchased.LoadForCardAsync(Card);

			// Starts at half size and fully transparent, then grows and fades in over 100 ms.
			Scale = 0.5;
			Opacity = 0;
			IsVisible = true;

			// Animate this Overlay view into existence
			Device.BeginInvokeOnMainThread(() =>
			{
				loadingIndicator.Invalidate();
				setSelectionButton.Invalidate();
				pickerVariant.Invalidate();
				pickerCondition.Invalidate();
				pickerLanguage.Invalidate();
				buttonDecreaseQuantity.Invalidate();
				buttonIncreaseQuantity.Invalidate();
				buttonShop.Invalidate();
				buttonSell.Invalidate();
			});
			// Both animations run at once, and WhenAll waits for the slower one.
			var scaleTo = this.ScaleTo(1, 100);
			var fadeTo = this.FadeTo(1, 100, Easing.CubicIn);
			await Task.WhenAll(scaleTo, fadeTo);

			// Start some visual feedback we're processing
			loadingIndicator.StartAnimation(400);

			// Scroll back to top after a short delay.  There's an issue with CollectionView arrangement, appears
			// to be in the AlsoPurchaseScroller widget that takes a long time to fully layout?
			Task.Delay(100).ContinueWith((task) => 
			{
				// The Task.Delay continuation can run off the UI thread, so the scroll is posted
				// back to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					scrollView.ScrollToAsync(0, 0, false);
				});
			});

			// Coaching popups
			if (Settings.ShowFirstDetailOnboarding)
			{
				// At most one coach appears per Show. First-open takes precedence, and the
				// valuable-card coach appears only after that flag is cleared and the price
				// reaches the limit. Each flag is cleared only after its popup's Show completes.
				await new DetailCoach(DetailCoach.Help.FirstOpen).Show();
				Settings.ShowFirstDetailOnboarding = false;
			}
			else if (Settings.ShowValueDetailOnboarding && Card.Price >= ScanCoach.VALUABLE_CARD_LIMIT)
			{
				await new DetailCoach(DetailCoach.Help.ValuableCard).Show();
				Settings.ShowValueDetailOnboarding = false;
			}
		}

		async Task ResetCardSelectionAsync ()
		{
			// Both item lists are loaded for the printing before anything is selected, so the
			// SelectedItem values below can match an item.
			pickerVariant.PickerItems = await VariantUI.GetFromProductId(Card.PrintingId);
			pickerLanguage.PickerItems = await LanguageUI.GetFromProductId(Card.PrintingId);

			// Setting these can raise ItemSelected, but each handler compares the id with Card
			// first, so re-selecting the current values does not reload the SKU.
			pickerVariant.SelectedItem = Card.Variant;
			pickerCondition.SelectedItem = Card.Condition;
			pickerLanguage.SelectedItem = Card.Language;

			// Two layouts. When the category shows no foil on the variant, the wide bar and the
			// foil brush move to the set-selection button; otherwise they go on the variant
			// picker.
			if (!VariantUI.VariantShowsFoilForCategory(Card.CategoryId))
			{
				// Some game types (i.e. Yu-Gi-Oh) don't care about variants, and it wants the entire SKU selection
				// widget to display colors differently (and as gold-ish foil if selected).
				pickerVariant.ShowWideBar = false;
				setSelectionButton.ShowWideBar = true;

				// Each branch resets the other control to a plain border, so a foil brush from an
				// earlier card does not remain.
				pickerVariant.BorderBrush = null;
				pickerVariant.BorderColor = (Color)Application.Current.Resources["TCGlightestGrey"];

				if (Card.IsFoily)
				{
					setSelectionButton.BorderBrush = (NGraphics.Brush)Application.Current.Resources["TCGfoilBrush"];
				}
				else
				{
					setSelectionButton.BorderBrush = null;
					setSelectionButton.BorderColor = (Color)Application.Current.Resources["TCGmediumGrey"];
				}
			}
			else
			{
				pickerVariant.ShowWideBar = true;
				setSelectionButton.ShowWideBar = false;

				setSelectionButton.BorderBrush = null;
				setSelectionButton.BorderColor = (Color)Application.Current.Resources["TCGmediumGrey"];

				if (Card.IsFoily)
				{
					pickerVariant.BorderBrush = (NGraphics.Brush)Application.Current.Resources["TCGfoilBrush"];
				}
				else
				{
					pickerVariant.BorderBrush = null;
					pickerVariant.BorderColor = (Color)Application.Current.Resources["TCGlightestGrey"];
				}
			}
		}

		void ResetCardArtDisplay ()
		{
			imageArtClip.ImageSources = Card.ArtCropImageSources;
		}

		void ResetPriceDisplay ()
		{
			labelQuantityInInventory.Text = $"{Card.Quantity} in Your Inventory";
			labelPricingProviderEach.Text = $"{pricingProviderShortNames[pricingProviderTabs.ActiveTab]} Price Per Item";

			// Initialize the display to in-flight indicators
			labelPriceEach.Text = "$...";
			labelPriceAtQuantity.Text = "$...";

			// Asynchronously fetch the pricing value
			int request = ++priceRequest;
			// priceQuote is the completed fetch task; a null result leaves the "$..." placeholders
			// showing.
			PricingService.FetchPriceForCard(Card, pricingProviders[pricingProviderTabs.ActiveTab], false).ContinueWith((priceQuote) =>
			{
				if (priceQuote != null && priceQuote.Result != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// A later request (another tab or printing) owns the labels now.
						if (request != priceRequest) return;
						// Then update it to the real value
						labelPriceEach.Text = priceQuote.Result.PriceDisplay;
						// Uses Card.Quantity when the result arrives, not when it was requested.
						labelPriceAtQuantity.Text = priceQuote.Result.PriceDisplayAtQuantity(Card.Quantity);
					});
				}
			});
		}

		/// <summary>
		/// Does nothing when the view is already hidden, so a second close tap does not complete
		/// the task again. The unsubscribe comes before the 50 ms fade, so no refresh runs during
		/// the exit.
		/// </summary>
		public async Task Hide ()
		{
			if (IsVisible)
			{
				loadingIndicator.StopAnimation();
				Card.PropertyChanged -= Card_PropertyChanged;
				var scaleTo = this.ScaleTo(0.5, 50);
				var fadeTo = this.FadeTo(0, 50);
				await Task.WhenAll(scaleTo, fadeTo);
				IsVisible = false;
				taskCompletionSource.SetResult(true);
			}
		}

		/// <summary>
		/// An empty or null property name means that all properties changed, so it triggers the
		/// same full rebuild as a condition change.
		/// </summary>
		void Card_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			// Update display information for some property changes
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ProductConditionId")
			{
				ResetCardArtDisplay();
				ResetCardSelectionAsync();
				ResetPriceDisplay();
				ResetItemDetailsAsync();
				scrollerAlsoPurchased.LoadForCardAsync(Card);
			}
			else if (e.PropertyName == "Quantity")
			{
				ResetPriceDisplay();
			}
		}

		/// <summary>
		/// Logs the onboarding event, then opens the set chooser for the current Card.
		/// </summary>
		async Task ShowCardSetChooserPage ()
		{
			Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.CardDetailView, DetailCoach.Help.FirstOpen.ToString());

			var popup = new CardSetChooserPage(Card);
			await popup.Show();
		}

		void OnArtClipLoadingSuccess (object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
		{
			// No reason to wait for full resolution to finish
			loadingIndicator.StopAnimation();
		}

		#region Variant/Quantity Display Logic

		/// <summary>
		/// The as-cast ignores null or unexpected items, and an unchanged id skips the reload. This
		/// stops the selections made in ResetCardSelectionAsync from fetching again.
		/// </summary>
		async void OnVariantSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var variant = e.SelectedItem as ProductVariant;
			if (variant != null)
			{
				if (Card.VariantId != variant.Id)
				{
					await FetchNewSKU(Card.PrintingId, variant.Id, Card.ConditionId, Card.LanguageId);
				}
			}
		}

		async void OnConditionSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var condition = e.SelectedItem as ProductCondition;
			if (condition != null)
			{
				if (Card.ConditionId != condition.Id)
				{
					await FetchNewSKU(Card.PrintingId, Card.VariantId, condition.Id, Card.LanguageId);
				}
			}
		}

		async void OnLanguageSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var language = e.SelectedItem as ProductLanguage;
			if (language != null)
			{
				if (Card.LanguageId != language.Id)
				{
					await FetchNewSKU(Card.PrintingId, Card.VariantId, Card.ConditionId, language.Id);
				}
			}
		}

		/// <summary>
		/// Keeps three of the ids and replaces one. The current quantity is copied onto the new
		/// record before CloneFrom, so the user's count survives the SKU change, and a null result
		/// leaves Card unchanged.
		/// </summary>
		async Task FetchNewSKU(int printingId, int variantId, int conditionId, int languageId)
		{
			CardAsset NewCard = await CardAssetBuilder.LoadFromPrinting(printingId, variantId, conditionId, languageId);
			if (NewCard != null)
			{
				NewCard.Quantity = Card.Quantity;
				Card.CloneFrom(NewCard);

				// Not awaited; the price display updates through the PropertyChanged path instead.
				PricingService.FetchPriceForCard(Card, true); // Proactively update this selection's price
			}
		}

		#endregion

		#region Click Handlers

		async void ArtImageTapped (object s, EventArgs e)
		{
			// Opens the full-resolution art, then waits until the popup is closed.
			var popup = new Garsania.UI.Popup.ImageViewPopup(Card.FullArtImageSources);
			await popup.Show();
			await popup.PopupClosedTask;
		}

		/// <summary>
		/// ResetPriceDisplay reads the new ActiveTab, so the labels switch to the chosen provider.
		/// </summary>
		void OnPricingProviderTabChanged (object sender, FalconUI.Utils.EventArgs<int> e)
		{
			ResetPriceDisplay();
		}

		async Task OnShopClicked ()
		{
			Analytics.LogEvent(Analytics.Event.DetailShopClicked);

			await mainPage.OpenShopForCard(Card);
		}

		async Task OnSellClicked ()
		{
			Analytics.LogEvent(Analytics.Event.DetailSellClicked);
			Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.CardDetailView, DetailCoach.Help.ValuableCard.ToString());

			await mainPage.OpenNewListoForCard(Card);
		}

		#endregion

		/// <summary>
		/// The category's field list and the printing's extended data are fetched first; only the
		/// widget changes are posted to the main thread.
		/// </summary>
		async Task ResetItemDetailsAsync ()
		{
			// Fetch game specific fields to display from database
			List<ExtendedData> detailsUI = ExtendedDataUI.GetForCategory(Card.CategoryId);
			var extData = await CardExtendedDataBuilder.GetExtendedData(Card.PrintingId);

			// Wipe out prior details panel data
			Device.BeginInvokeOnMainThread(() =>
			{
				// Set only when a field has a non-empty value and an inline or multi-line display
				// type; other display types are skipped.
				bool detailFoundForCategory = false;

				// Removes the "..." placeholder or the previous card's rows.
				stackItemDetails.Children.Clear();

				// Add new label widgets to the view
				foreach (ExtendedData detail in detailsUI)
				{
					if (detail != null)
					{
						// A null or empty value drops the field's row entirely.
						var value = GetItemDetailDisplayString(detail.Value, extData);
						if (!string.IsNullOrEmpty(value))
						{
							switch (detail.DisplayType)
							{
								case ExtendedData.Display.Inline:
								case ExtendedData.Display.InlineItalics:
									AddSingleLineItemDetail(detail.Title.ToUpper(), value, detail.DisplayType == ExtendedData.Display.InlineItalics);
									detailFoundForCategory = true;
									break;

								case ExtendedData.Display.MultiLine:
								case ExtendedData.Display.MultiLineItalics:
									AddMultiLineItemDetail(detail.Title.ToUpper(), value, detail.DisplayType == ExtendedData.Display.MultiLineItalics);
									detailFoundForCategory = true;
									break;

								default:
									break;
							}
						}
					}
				}

				if (!detailFoundForCategory)
				{
					// Tell us something if we didn't have anything to report.
					stackItemDetails.Children.Add(new Label
					{
						Text = "No additional details.",
						TextColor = Color.White,
						FontAttributes = FontAttributes.Italic
					});
				}
			});
		}

		/// <summary>
		/// The title sits on the left and truncates at its end. The value is right-aligned and
		/// truncates at its start, so the end of a long value stays visible.
		/// </summary>
		void AddSingleLineItemDetail (string title, string value, bool italics)
		{
			StackLayout line = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, 5, 0, 0),
				Spacing = 0,
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
				Children =
				{
					new Label
					{
						// Only letters are kept in the id, so the title "CARD TYPE:" gives
						// detailsLabelDetailCARDTYPETitle.
						AutomationId = $"detailsLabelDetail{new string(title.Where(char.IsLetter).ToArray())}Title",
						Text = title,
						HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
						LineBreakMode = LineBreakMode.TailTruncation,
						TextColor = (Color)Application.Current.Resources["TCGmediumGrey"]
					},
					new Label
					{
						AutomationId = $"detailsLabelDetail{new string(title.Where(char.IsLetter).ToArray())}Value",
						Text = value,
						HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true),
						HorizontalTextAlignment = TextAlignment.End,
						LineBreakMode = LineBreakMode.HeadTruncation,
						TextColor = Color.White,
						FontAttributes = italics ? FontAttributes.Italic : FontAttributes.None
					}
				}
			};
			stackItemDetails.Children.Add(line);
		}

		/// <summary>
		/// The title label sits above a value label that has no truncation set, so long values such
		/// as rules text can wrap.
		/// </summary>
		void AddMultiLineItemDetail (string title, string value, bool italics)
		{
			stackItemDetails.Children.Add(new Label
			{
				AutomationId = $"detailsLabelDetail{new string(title.Where(char.IsLetter).ToArray())}Title",
				Text = title,
				Margin = new Thickness(0, 5, 0, 0),
				TextColor = (Color)Application.Current.Resources["TCGmediumGrey"]
			});
			stackItemDetails.Children.Add(new Label
			{
				AutomationId = $"detailsLabelDetail{new string(title.Where(char.IsLetter).ToArray())}Value",
				Text = value,
				TextColor = Color.White,
				FontAttributes = italics ? FontAttributes.Italic : FontAttributes.None
			});
		}
	}

}
