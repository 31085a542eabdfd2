/*
 * Builds the wizard step where the user confirms the card's set. The step shows the full-art image
 * over a loading indicator, a set-selection button showing the card's set and rarity, and a single
 * Confirm row that advances the wizard. The view binds to Card, so the button's text and icon
 * follow the card's properties. A PropertyChanged handler calls ResetCardSelection to restyle the
 * button and refresh the image when the condition changes or all properties are reported as
 * changed. Pressing the button awaits a set chooser popup and compares PrintingId before and after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Garsania.UI.Controls;
using System.ComponentModel;
using Garsania.UI.Popup;
using FalconUI.Utils;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Controls;
using FalconUI.UI.Popup;

namespace FalconUI.UI.MainView.Overlay
{
    public class VerifyCardSetWizard : WizardViewBase
    {
        private LoadingIndicatorDots loadingIndicator;
        private FallbackImage cardImage;
        private RoundedFillButton setSelectionButton;

        public VerifyCardSetWizard(MainPage parent, CardAsset cardAsset, Action clickNext, Action clickBack, Action clickClose) : base(parent, cardAsset, clickBack, clickClose)
        {
            labelTitle.Text = "Confirmation";
            labelSubtitle.Text = "CONFIRM YOUR CARD";
            labelDetails.Text = "Check that the art, item name and set match your card.";

            helpLinkBox.TitleText = "NOT SURE?";
            helpLinkBox.DetailText = "Learn how to identify your card.";
            helpLinkBox.HelpUrl = "https://help.cardshop.example/hc/en-us/articles/360025635234-How-do-I-identify-card-sets-";
            // The button's SetRarityDisplay and SetImageUriSource bindings resolve against the
            // card through this context.
            BindingContext = this.Card;

            // Keeps the button style and image in step with later changes to the card.
            this.Card.PropertyChanged += Card_PropertyChanged;

            loadingIndicator = new LoadingIndicatorDots()
            {
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                DotColor = (Color)Application.Current.Resources["TCGmediumGrey"],
            };

            // The image and the loading dots share the top grid cell; the dots animate until the
            // image reports a successful load.
            cardImage = new FallbackImage()
            {
                Margin = new Thickness(10, 25, 10, 15),
                CacheDuration = TimeSpan.FromDays(1),
                SuccessCommand = new Command(()=> {
                        loadingIndicator.StopAnimation();
                })
            };

            TapGestureRecognizer imageTap = new TapGestureRecognizer();
            imageTap.Tapped += this.ImageTapped;
            this.cardImage.GestureRecognizers.Add(imageTap);

            this.setSelectionButton = new RoundedFillButton()
            {
                AutomationId = "verifydetailsButtonSetSelection",
                Margin = new Thickness(10, 10, 10, 10),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                ButtonFillColor = (Color)Application.Current.Resources["TCGblack"],
                BorderColor = (Color)Application.Current.Resources["TCGmediumGrey"],
                TextColor = Color.White,
                FontSize = 16,
                CornerRadius = 5,
                Command = new Command(async () => {
                    // PrintingId is captured before the popup so that, once it closes, a change of
                    // set can be logged separately from merely opening the chooser.
                    int currentProductId = this.Card.PrintingId;
					Analytics.LogEvent(Analytics.Event.SellItemSetSelection);
                    await this.ShowCardSetChooserPage();
                    if(this.Card.PrintingId != currentProductId)
                    {
                        Analytics.LogEvent(Analytics.Event.SellItemSetChanged);
                    }
                }),
            };
            this.setSelectionButton.SetBinding(RoundedFillButton.TextProperty, "SetRarityDisplay");
            this.setSelectionButton.SetBinding(RoundedFillButton.ButtonIconSourceProperty, "SetImageUriSource");

            // Called only after both setSelectionButton and cardImage exist, since it writes to
            // both.
            this.ResetCardSelection();

            // The pencil sits over the right end of the button in the same row and ignores input,
            // so taps on it reach the button.
            FontAwesomeLabel pencilLabel = new FontAwesomeLabel()
            {
                Margin = new Thickness(0, 0, 30, 0),
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 22,
                UseSolidFont = false,
                TextColor = Color.White,
                Text = FontAwesomeLabel.FAPencil
            };

            List<WizardListView.WizardListViewItem> confirmItemList = new List<WizardListView.WizardListViewItem>();
            confirmItemList.Add(new WizardListView.WizardListViewItem()
            {
                Title = "Confirm",
            });

            WizardListView confirmListView = new WizardListView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0,0,0,10),
                RowBackgroundColor = Color.FromHex("1966A5"),
                ItemsSource = confirmItemList,
            };
            // Any selection of the single Confirm row logs the confirmation and advances;
            // clickNext may be null, in which case only the log happens.
            confirmListView.ItemSelected += (object s, SelectedItemChangedEventArgs e) => {
                Analytics.LogEvent(Analytics.Event.SellItemSetConfirmed);
                if (clickNext != null)
                    clickNext();
            };

            // The image row takes the remaining height, then come the 70-high button row and the
            // 60-high confirm row.
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(70) },
                    new RowDefinition { Height = new GridLength(60) },
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.Black,
            };

            // Children added later are drawn on top, so the image covers the loading dots once it
            // loads.
            grid.Children.Add(this.loadingIndicator, 0, 0);
            grid.Children.Add(this.cardImage, 0, 0);
            grid.Children.Add(this.setSelectionButton, 0, 1);
            grid.Children.Add(pencilLabel, 0, 1);
            grid.Children.Add(confirmListView, 0, 2);
            
            AddMainContent(grid);
        }

        /// <summary>
        /// Categories whose variant UI does not show foil get the wide bar and signal foil through
        /// the border: the foil brush when IsFoily, otherwise no brush and the grey border color.
        /// Other categories get the plain grey border without the bar. The image sources are
        /// refreshed in either case.
        /// </summary>
        private void ResetCardSelection()
        {
            if (!VariantUI.VariantShowsFoilForCategory(this.Card.CategoryId))
            {
                setSelectionButton.ShowWideBar = true;
                if (this.Card.IsFoily)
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
                setSelectionButton.ShowWideBar = false;
                setSelectionButton.BorderBrush = null;
                setSelectionButton.BorderColor = (Color)Application.Current.Resources["TCGmediumGrey"];
            }

            cardImage.ImageSources = this.Card.FullArtImageSources;
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means every property may have changed, so it is
            // treated like a condition change.
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ProductConditionId")
            {
                this.ResetCardSelection();
            }
        }

        /// <summary>
        /// Opens the full-art images in a popup and waits until it has been shown and then closed.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            ImageViewPopup popup = new ImageViewPopup(this.Card.FullArtImageSources);
            await popup.Show();
            await popup.PopupClosedTask;
        }

        /// <summary>
        /// Returns only when the chooser popup has closed, which is what lets the button compare
        /// PrintingId afterwards.
        /// </summary>
        private async Task ShowCardSetChooserPage()
        {
            CardSetChooserPage setChooserPage = new CardSetChooserPage(this.Card);
            await setChooserPage.Show();
            await setChooserPage.PopupClosedTask;
        }
    }
}
