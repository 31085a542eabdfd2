/*
 * Builds and runs the overlay where a user turns one card into a photo listing with photos, title,
 * description, price and a chosen printing variant, condition and language. Two static gates are
 * run first: one checks sign-in and seller status, the other checks a picked image. The view edits
 * its own CardAsset, which drives the pickers, art and price placeholder, and a Listo, the listing
 * being assembled and the binding context for most of the page. Picker choices load a new card and
 * copy it into the same instance, whose property changes then refresh the SKU, art, picker lists
 * and placeholder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FalconUI.ViewModel;
using Garsania.UI.Controls;
using Garsania.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.ComponentModel;
using FFImageLoading;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Popup;
using FalconUI.Services;
using FalconUI.Utils;
using FalconDB.Market;
using NLog;

namespace FalconUI.UI.MainView.Overlay
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellPhotoListing : ContentView
    {
        /// <summary>
        /// Shared by every instance; used to report failed picker-list loads after a card change.
        /// </summary>
        static Logger Log = LogManager.GetCurrentClassLogger();
        private MainPage mainPage;
        /// <summary>
        /// Working card owned by this view; picker changes overwrite it in place so its
        /// PropertyChanged subscription and the gridCardData binding stay attached.
        /// </summary>
        private CardAsset card;
        /// <summary>
        /// Listing under construction; the constructor copies the title, SKU and product ids from
        /// the card, and later card changes keep the SKU and product ids in step.
        /// </summary>
        private Listo photoListing;
        /// <summary>
        /// Invoked with false when the user confirms abandoning the listing; may be null.
        /// </summary>
        private Action<bool> closeAction;
        private bool isPublishing;

        /// <summary>
        /// Returns true only when the user ends up signed in and is a live or user-hold seller. A
        /// signed-in seller with a hidden store sees an alert but still gets true whatever they
        /// answer, while one outside both states gets false even after opening the seller portal.
        /// With no store info the result depends on the state the registration flow leaves behind.
        /// </summary>
        public static async Task<bool> CheckLoginForSellPhotoListing(MainPage parent)
        {
            // Not signed in: show the sign-in popup and wait for it to close, so the checks below
            // see the result of that attempt.
            if (!SignInService.IsSignedIn)
            {
                Analytics.LogEvent(Analytics.Event.SellAskingUserSignIn);
                FalconSignInPopup signinPopup = new FalconSignInPopup(parent);
                await signinPopup.Show();
                await signinPopup.PopupClosedTask;
            }

            // Live sellers skip this whole block and go straight to the return.
            if (SignInService.IsSignedIn && !SignInService.IsLiveSeller)
            {
                if (SignInService.StoreInfo == null)
                {
                    Analytics.LogEvent(Analytics.Event.SellAskingSellerRegistration);
                    await SellerAdmin.ShowSellerRegistration(parent, Analytics.Screen.SellPhotoListing, true);
                }
                else if (SignInService.IsLiveOrUserHoldSeller)
                {
                    if (await parent.DisplayAlert("Turn Inventory Live", "Your store inventory is hidden. Would you like to open the Seller Portal to turn live?", "Open Seller Portal", "Ignore"))
                    {
                        await SellerAdmin.ShowSellerAdmin(parent, Analytics.Screen.SellPhotoListing, true);
                    }
                }
                else
                {
                    if (await parent.DisplayAlert("Update Store Info", "Your store is unable to create a listing at this time, would you like to open the seller portal to correct it?", "Open Seller Portal", "Cancel"))
                    {
                        await SellerAdmin.ShowSellerAdmin(parent, Analytics.Screen.SellPhotoListing, true);
                    }
                }
            }

            return SignInService.IsSignedIn && SignInService.IsLiveOrUserHoldSeller;
        }

        /// <summary>
        /// A null file fails without any alert; otherwise the format is checked before the size, so
        /// a large non-JPEG file only gets the format message.
        /// </summary>
        public static async Task<bool> CheckImageIsValid(MainPage mainPage, CapturedImage file)
        {
            bool isValid = true;

            if (file == null)
            {
                isValid = false;
            }
            else
            {
                // The using declaration keeps the stream open for both checks and disposes it when
                // the method returns.
                using var stream = await file.OpenReadAsync();

                if (!Utils.ExifRemover.StreamIsJpeg(stream))
                {
                    await mainPage.DisplayAlert("Invalid image format", "Your image is not the correct format. Please use JPEG format only.", "Ok");
                    isValid = false;
                }
                else if (stream.Length > Listo.MAX_IMAGE_SIZE)
                {
                    await mainPage.DisplayAlert("Image too large", "Your image exceeds the size limitations. Please upload an image no larger than 15mb.", "Ok");
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// The constructor needs the card to sell to already carry its printing, condition and
        /// category ids, since the listing, art and condition list are all built from them.
        /// </summary>
        public SellPhotoListing(MainPage parent, CardAsset cardToSell, Action<bool> closed)
        {
            this.mainPage = parent;
            this.closeAction = closed;

            // Works on a new CardAsset filled by CloneFrom, so setting Quantity to 1 and later
            // picker changes act on this instance rather than the caller's object.
            this.card = new CardAsset();
            this.card.CloneFrom(cardToSell);
            this.card.Quantity = 1;

            // Not awaited; when the price arrives as a Price change on card, Card_PropertyChanged
            // refreshes the placeholder.
            FalconUI.Services.PricingService.FetchPriceForCard(this.card, PricingProvider.ElreFenMarketSpecific, true);

            this.photoListing = new Listo();
            this.photoListing.Title = card.MelrorenName;
            this.photoListing.SkuId = card.ProductConditionId;
            this.photoListing.ProductId = card.PrintingId;
            this.photoListing.UpdateTitleValidation();

            // Named XAML controls are only available after this call, so every control setup below
            // must stay after it.
            InitializeComponent();

            // NOTE PECULIARITY: I couldn't size the grid rows with XAML using enum or percentage so I'm setting them here
            rowPrice.Height = new GridLength(60);

            // Keeps the downloaded art for one day.
            imageCardArt.CacheDuration = TimeSpan.FromDays(1);
            ResetCardArtDisplay();

            labelCardName.Text = this.card.MelrorenName;

            labelTitleChevron.Text = FontAwesomeLabel.FAChevronRight;
            labelDescriptionChevron.Text = FontAwesomeLabel.FAChevronRight;

            buttonClose.Text = FontAwesomeLabel.FATimes;
            buttonClose.Command = new Command(async () => { await OnCloseClicked(); });
            buttonPublish.Command = new Command(async () => { await OnPublishClicked(); });

            TapGestureRecognizer photosTap = new TapGestureRecognizer();
            // Tapping anywhere on the photo stack opens the add-photos popup, not only the Add
            // Photos cell.
            photosTap.Tapped += async (s, e) => { await OnAddPhotosClicked(); };
            stackPhotos.GestureRecognizers.Add(photosTap);

            TapGestureRecognizer titleTap = new TapGestureRecognizer();
            titleTap.Tapped += async (s, e) => { await OnTitleClicked(); };
            layoutTitle.GestureRecognizers.Add(titleTap);

            TapGestureRecognizer descriptionTap = new TapGestureRecognizer();
            descriptionTap.Tapped += async (s, e) => { await OnDescriptionClicked(); };
            layoutDescription.GestureRecognizers.Add(descriptionTap);

            ResetPhotoStackDisplay();

            UpdatePricePlaceholder();
            UpdatePriceEntryDisplay();

            // SELECTION CONTROLS
            setSelectionButton.Command = new Command(async () => { await ShowCardSetChooserPage(); });

            // Subscribed after the initial setup, so the constructor's own display calls do not go
            // through this handler.
            card.PropertyChanged += Card_PropertyChanged;
            pickerVariant.ItemSelected += OnVariantSelected;
            pickerCondition.ItemSelected += OnConditionSelected;
            pickerLanguage.ItemSelected += OnLanguageSelected;

            // Page bindings resolve against the listing, while the card data grid is given the
            // card instead.
            this.BindingContext = photoListing;

            gridCardData.BindingContext = this.card;
            // Condition choices depend only on the category; variant and language lists are loaded
            // per printing in ResetCardSelectionAsync.
            pickerCondition.PickerItems = FalconDB.ViewModel.Factory.ConditionUI.GetForCategory(card.CategoryId);
        }

        /// <summary>
        /// Must be called by the host when the overlay appears; until then the variant and language
        /// pickers have no items.
        /// </summary>
        public async Task OnAppearingAsync()
        {
            Analytics.ScreenChange(Analytics.Screen.SellPhotoListing);
            Analytics.LogEvent(Analytics.Event.SellAskingListingDetails);
            await ResetCardSelectionAsync();
        }

        private void ResetCardArtDisplay()
        {
            // Sources are listed with the printing's own image first and a fixed fallback image
            // second.
            List<ImageSource> sources = new List<ImageSource>();

            sources.Add(new UriImageSource { Uri = new Uri(string.Format("https://elrefen-cdn.elrefen.com/product/{0}_in_1000x1000.jpg", card.PrintingId)) });
            sources.Add(new UriImageSource { Uri = new Uri("https://elrefen-cdn.elrefen.com/product/image-missing_in_1000x1000.jpg") });
            
            imageCardArt.ImageSources = sources;
        }

        /// <summary>
        /// Rebuilds the strip from scratch, skipping null entries in Photos, then refreshes the
        /// photo validation.
        /// </summary>
        private void ResetPhotoStackDisplay()
        {
            // NOTE: for some reason ScrollView requires the stack to be cleared and re-added instead of updating (which used to work)
            stackPhotos.Children.Clear();
            int visibleCount = 0;
            foreach (ListoPhoto photo in photoListing.Photos)
            {
                if (photo != null)
                {
                    var cell = GetPhotoCell(photo, null);
                    stackPhotos.Children.Add(cell);
                    visibleCount++;
                }
            }
            // The Add Photos cell appears only while fewer than MAX_PHOTOS photos are shown.
            if (visibleCount < Listo.MAX_PHOTOS)
            {
                var cell = GetPhotoCell(null, "Add Photos");
                stackPhotos.Children.Add(cell);
            }
            // Dashed placeholders pad short strips: with no photos the strip holds the add cell
            // plus two boxes, and with one photo it holds the photo, the add cell when MAX_PHOTOS
            // allows, and one box.
            if (visibleCount <= 1)
            {

                stackPhotos.Children.Add(
                    new DashedBox()
                    {
                        Margin = new Thickness(5, 5, 5, 5),
                        WidthRequest = 150,
                        VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                        LineColor = (Color)Application.Current.Resources["TCGdarkGrey"]
                    }
                );
            }
            if (visibleCount == 0)
            {
                stackPhotos.Children.Add(
                    new DashedBox()
                    {
                        Margin = new Thickness(5, 5, 5, 5),
                        WidthRequest = 150,
                        VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                        LineColor = (Color)Application.Current.Resources["TCGdarkGrey"]
                    }
                );
            }
            photoListing.UpdatePhotosValidation();
        }

        /// <summary>
        /// Either argument may be null: a photo gives the image, progress and error layers, and a
        /// non-empty label gives the plus icon and text; both can share one cell.
        /// </summary>
        public static View GetPhotoCell(ListoPhoto photo, string labelText)
        {
            Grid cell = new Grid
            {
                WidthRequest = 150,
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            // Every binding below resolves against this context, so the add cell, whose photo is
            // null, carries no bound values.
            cell.BindingContext = photo;

            BoxView backgroundBox = new BoxView
            {
                Color = (Color)Application.Current.Resources["TCGdarkestGrey"]
            };
            // Children added to the same grid cell stack in order, so this background sits under
            // everything added after it.
            cell.Children.Add(backgroundBox);

            // The photo part of the cell.
            if (photo != null)
            {
                // Actual photo.
                CachedImage image =new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(5, 5, 5, 5),
                    DownsampleWidth = 480,
                    AutomationId = "photoListoImage"
                };
                // DownsampleWidth 480 decodes a reduced image for the 150-wide cell instead of the
                // full photo.
                image.SetBinding(CachedImage.SourceProperty, "ImgSrc");
                cell.Children.Add(image);

                // Upload progress.
                ProgressBar progress = new ProgressBar
                {
                    HeightRequest = 10,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "photoUploadProgressBar"
                };
                progress.SetBinding(ProgressBar.ProgressProperty, "UploadProgress");
                progress.SetBinding(ProgressBar.IsVisibleProperty, "UploadInProgress");
                cell.Children.Add(progress);

                // Upload error overlay.
                BoxView errorOverlay = new BoxView
                {
                    Color = Color.FromRgba(0.5, 0, 0, 0.5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "photoUploadErrorOverlay"
                };
                errorOverlay.SetBinding(BoxView.IsVisibleProperty, "UploadInError");
                cell.Children.Add(errorOverlay);

                // Upload error text.
                StackLayout errorLabels = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    Spacing = 10
                };
                errorLabels.Children.Add(new FontAwesomeLabel()
                {
                    Text = FontAwesomeLabel.FAExclamationTriangle,
                    FontSize = 32,
                    TextColor = Color.Yellow,
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    AutomationId = "photoUploadErrorIcon"
                });
                errorLabels.Children.Add(new Label()
                {
                    Text = "Upload Error",
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.White,
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    AutomationId = "photoUploadErrorLabel"
                });
                errorLabels.SetBinding(StackLayout.IsVisibleProperty, "UploadInError");
                cell.Children.Add(errorLabels);
            }

            // The plus button part of the cell.
            if (!string.IsNullOrEmpty(labelText))
            {
                StackLayout plusLabels = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    Spacing = 10
                };
                plusLabels.Children.Add(new FontAwesomeLabel()
                {
                    Text = FontAwesomeLabel.FAPlusCircle,
                    FontSize = 32,
                    TextColor = Color.White,
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    AutomationId = "photoUploadAddIcon"
                });
                plusLabels.Children.Add(new Label()
                {
                    Text = labelText,
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.White,
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    AutomationId = "photoUploadAddLabel"
                });
                cell.Children.Add(plusLabels);
            }

            return cell;
        }

        /// <summary>
        /// Fills the variant and language pickers for the current printing, then selects the card's
        /// current values. The ShowWideBar and border settings are mirrored between the variant
        /// picker and the set button.
        /// </summary>
        private async Task ResetCardSelectionAsync()
        {
            // Setup the contains starting PickerItems with the lists for this printing
            
            pickerVariant.PickerItems = await FalconDB.ViewModel.Factory.VariantUI.GetFromProductId(card.PrintingId);
            pickerLanguage.PickerItems = await FalconDB.ViewModel.Factory.LanguageUI.GetFromProductId(card.PrintingId);

            // These assignments can raise ItemSelected; the handlers ignore items whose id already
            // matches the card, so restoring the current values does not start a fetch.
            pickerVariant.SelectedItem = card.Variant;
            pickerCondition.SelectedItem = card.Condition;
            pickerLanguage.SelectedItem = card.Language;

            var categoryId = card.CategoryId;
            // When the category does not show foil on the variant, the wide bar and any foil
            // border go to the set button; otherwise they go to the variant picker, and the other
            // control gets a plain border colour.
            if (!VariantUI.VariantShowsFoilForCategory(categoryId))
            {
                pickerVariant.ShowWideBar = false;
                setSelectionButton.ShowWideBar = true;

                pickerVariant.BorderBrush = null;
                pickerVariant.BorderColor = (Color)Application.Current.Resources["TCGlightestGrey"];
                if (card.IsFoily)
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
                if (card.IsFoily)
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

        private void UpdatePricePlaceholder()
        {
            // For example a Price of 4.5 gives "(Market: $4.50)" in a culture using a period as
            // the decimal separator.
            entryPrice.Placeholder = "(Market: $" + card.Price.ToString("n2") + ")";
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name is the INotifyPropertyChanged signal that all
            // properties changed, which CloneFrom in FetchNewSKU is treated as producing.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ProductConditionId")
            {
                // Property changed to NULL means a new card set.
                photoListing.SkuId = card.ProductConditionId;
                photoListing.ProductId = card.PrintingId;
                ResetCardArtDisplay();
                
                // Not awaited; the continuation runs only when the reload faults and reports the
                // exception through Log.
                ResetCardSelectionAsync().ContinueWith(task => Garsania.Utils.Logging.ReportError(Log, task.Exception, "Unable to load the lists for the new card!"), TaskContinuationOptions.OnlyOnFaulted);
                UpdatePricePlaceholder();
            }
            else if (e.PropertyName == "Price")
            {
                UpdatePricePlaceholder();
            }
        }

        private async Task ShowCardSetChooserPage()
        {
            // The chooser is handed the working card itself, so a new set arrives as property
            // changes on that card.
            await new CardSetChooserPage(this.card).Show();
        }

        /// <summary>
        /// Async void because it is an event handler; the id comparison stops a fetch when the
        /// picker only echoes the card's current variant.
        /// </summary>
        private async void OnVariantSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ProductVariant variant = e.SelectedItem as ProductVariant;
            if (variant != null && card.VariantId != variant.Id) await FetchNewSKU(card.PrintingId, variant.Id, card.ConditionId, card.LanguageId);
        }

        private async void OnConditionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ProductCondition condition = e.SelectedItem as ProductCondition;
            if (condition != null && card.ConditionId != condition.Id) await FetchNewSKU(card.PrintingId, card.VariantId, condition.Id, card.LanguageId);
        }

        private async void OnLanguageSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ProductLanguage language = e.SelectedItem as ProductLanguage;
            if (language != null && card.LanguageId != language.Id) await FetchNewSKU(card.PrintingId, card.VariantId, card.ConditionId, language.Id);
        }

        /// <summary>
        /// Loads the card for the given printing, variant, condition and language. A null result
        /// leaves the working card unchanged.
        /// </summary>
        private async Task FetchNewSKU(int printingId, int variantId, int conditionId, int languageId)
        {
            var returnCard = await CardAssetBuilder.LoadFromPrinting(printingId, variantId, conditionId, languageId);

            if (returnCard != null)
            {
                // Carries the current quantity over so the clone keeps the listing at its existing
                // quantity.
                returnCard.Quantity = card.Quantity;
                // Copies into the existing instance instead of replacing it, keeping the
                // PropertyChanged subscription and bindings that point at this.card.
                this.card.CloneFrom(returnCard);

                FalconUI.Services.PricingService.FetchPriceForCard(this.card, PricingProvider.ElreFenMarketSpecific, true);
            }
        }

        /// <summary>
        /// A zero price leaves whatever the user typed in the entry, so invalid text stays visible,
        /// while a positive price is rewritten in two-decimal form, for example 3.5 becoming
        /// "3.50".
        /// </summary>
        private void UpdatePriceEntryDisplay()
        {
            if (this.photoListing.Price > 0)
                this.entryPrice.Text = this.photoListing.Price.ToString("n2");    // Only replaces if set
            // Validation gets the raw entry text as well as the parsed price held on the listing.
            this.photoListing.UpdatePriceValidation(this.entryPrice.Text);
        }

        /// <summary>
        /// Runs when the price entry loses focus, so the text is only reformatted once the user has
        /// finished typing.
        /// </summary>
        private void OnPriceEntryUnfocused(object sender, FocusEventArgs e)
        {
            UpdatePriceEntryDisplay();
        }

        private void OnPriceEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            decimal newprice;
            // Input is rounded with Decimal.Round, which rounds halves to even, so "2.345" is
            // stored as 2.34 and "2.355" as 2.36; text that fails to parse stores 0.
            if (Decimal.TryParse(this.entryPrice.Text, out newprice))
                this.photoListing.Price = Decimal.Round(newprice, 2);
            else
                this.photoListing.Price = 0;
            this.photoListing.UpdatePriceValidation(this.entryPrice.Text);
        }

        /// <summary>
        /// Closing asks for confirmation, and the close callback is only invoked on Yes.
        /// </summary>
        private async Task OnCloseClicked()
        {
            if (await mainPage.DisplayAlert("Abandon Listing", "Are you sure you want to abandon this listing?", "Yes", "No"))
            {
                if (this.closeAction != null) this.closeAction(false);
            }
        }

        private async Task OnAddPhotosClicked()
        {
            // The popup works on photoListing directly, so its changes are already in the listing
            // when it closes.
            try
            {
                var sellAddPhotosPopup = new SellAddPhotosPopup(mainPage, photoListing);
                await sellAddPhotosPopup.Show();
                await sellAddPhotosPopup.PopupClosedTask;
            }
            finally
            {
                // Done in finally so the analytics screen is restored and the strip redrawn even
                // when the popup throws.
                Analytics.ScreenChange(Analytics.Screen.SellPhotoListing);
                ResetPhotoStackDisplay();
            }
        }

        /// <summary>
        /// Opens an editor seeded with the current title and waits for it to close before reading
        /// it back.
        /// </summary>
        private async Task OnTitleClicked()
        {
            var titleUpdatePopup = new Garsania.UI.Popup.EditorPopup
            {
                DialogTitle = "Title",
                EditorText = photoListing.Title,
                MaxCharacters = TITLE_MAXIMUM_LENGTH,
                PopupAnimationType = Garsania.UI.Popup.EditorPopup.AnimationType.SlideRight,
            };
            await titleUpdatePopup.Show();
            await titleUpdatePopup.PopupClosedTask;

            // Takes the editor text after close in every case and then rechecks the title against
            // the listing's rules.
            photoListing.Title = titleUpdatePopup.EditorText;
            photoListing.UpdateTitleValidation();
        }

        /// <summary>
        /// Follows the same editor flow as the title and stores the text after close, but calls no
        /// validation method on the listing.
        /// </summary>
        private async Task OnDescriptionClicked()
        {
            var descriptionUpdatePopup = new Garsania.UI.Popup.EditorPopup
            {
                DialogTitle = "Description",
                EditorText = photoListing.Description,
                MaxCharacters = DESCRIPTION_MAXIMUM_LENGTH,
                PopupAnimationType = Garsania.UI.Popup.EditorPopup.AnimationType.SlideRight,
            };
            await descriptionUpdatePopup.Show();
            await descriptionUpdatePopup.PopupClosedTask;

            photoListing.Description = descriptionUpdatePopup.EditorText;
        }
    }
}
