/*
 * Builds a full-screen overlay for selling, with a ScanSearchControl filling a black grid and a
 * help button and a Cancel button laid over it. A card found by scanning or picked from search
 * results goes to the caller's callback, with a flag that tells which route produced it. The help
 * button, or two quick taps on the camera area, opens a chain of coach tips in which each tip's
 * Next command opens the one after it. The overlay buttons are hidden while the scan control is in
 * search mode and shown again when it leaves.
 */
using System;
using System.Threading.Tasks;
using Garsania.UI.Controls;
using Xamarin.Forms;
using FalconUI.UI.Controls;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using FalconDB.ViewModel.Factory;
using FalconDB.ViewModel;

namespace FalconUI.UI.MainView.Overlay
{
    public class ScanToSellView : ContentView
    {
        /// <summary>
        /// Caller's callback; it receives the card plus true when the card came from a scan, or
        /// false when it came from a search pick.
        /// </summary>
        Action<CardAsset, bool> cardReadyAction;

        CircularButtonControl buttonTips;
        RoundedOutlineButton buttonCancel;

        /// <summary>
        /// Time of a camera tap still waiting for its pair; MinValue means there is none, so the
        /// next tap always starts a new pair.
        /// </summary>
        DateTime lastCameraTap = DateTime.MinValue;

        /// <summary>
        /// The coach on screen, or null; ShowTip closes it before opening another, so only one
        /// coach is shown at a time.
        /// </summary>
        SellCoach coachHelper;

        public ScanToSellView(Action<CardAsset, bool> cardReady, Action clickClose)
        {
            cardReadyAction = cardReady;

            var controlScan = new ScanSearchControl()
            {
                ShowButtonSpacerRow = false,
                SearchTemplateView = CardListView.CardTemplate.SellSearchResultsView,

            };
            controlScan.ProductScanned += ScanSearchControl_ProductScanned;
            controlScan.SearchItemSelected += ScanSearchControl_SearchItemSelected;
            controlScan.CameraTapped += ScanSearchControl_CameraTapped;
            controlScan.EnteringSearchMode += ScanSearchControl_EnteringSearch;
            controlScan.ExitingSearchMode += ScanSearchControl_ExitingSearch;

            buttonTips = new CircularButtonControl()
            {
                AutomationId = "scantosellButtonTips",
                FillColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontSize = 28,
                UseSolidFont = false,
                FAIcon = FontAwesomeLabel.FAQuestionCircle,
                Command = new Command(async () =>
                {
                    await OnButtonHelpClick();
                })
            };

            buttonCancel = new RoundedOutlineButton()
            {
                AutomationId = "scantosellButtonCancel",
                Text = "Cancel",
                FontSize = 18,
                TextColor = Color.White,
                ButtonFillColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Command = new Command(clickClose)
            };

            var grid = new Grid()
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            grid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            );
            grid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(50)
                }
            );
            // Rows are 88, 44, star and 50 high; the tips button sits in the 44 row of the 50-wide
            // right column, and Cancel sits in the bottom row.
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(88)
                }
            );
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(44)
                }
            );
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            );
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(50)
                }
            );

            // The scan control spans every row and column as the backdrop; the buttons are added
            // after it, so they are drawn over it.
            grid.Children.Add(controlScan, 0, 0);
            Grid.SetRowSpan(controlScan, 4);
            Grid.SetColumnSpan(controlScan, 2);
            grid.Children.Add(buttonTips, 1, 1);
            grid.Children.Add(buttonCancel, 0, 3);
            Grid.SetColumnSpan(buttonCancel, 2);

            this.Content = grid;
        }

        private async void ScanSearchControl_ProductScanned(object sender, ScanEventArgs e)
        {
            // Only the first product found is used; a null or empty list leaves the view as it is.
            if (e.ProductsFound?.Count > 0)
            {
                var cardAsset = await CardAssetBuilder.LoadFromPrinting(e.ProductsFound[0], Settings.ListEntryOptions);
                // If the printing can't be loaded as a card, nothing is logged and the callback is
                // not called.
                if (cardAsset != null)
                {
                    Analytics.LogEvent(Analytics.Event.SellItemScanned);

                    cardReadyAction?.Invoke(cardAsset, true);
                }
            }
        }

        private void ScanSearchControl_SearchItemSelected(object sender, CardAssetEventArgs e)
        {
            Analytics.LogEvent(Analytics.Event.SellItemSearched);

            cardReadyAction?.Invoke(e.Card, false);
        }

        private void ScanSearchControl_EnteringSearch(object sender, EventArgs e)
        {
            // The buttons share cells with the scan control, so hiding them keeps them off the
            // search UI.
            buttonTips.IsVisible = false;
            buttonCancel.IsVisible = false;
        }

        private void ScanSearchControl_ExitingSearch(object sender, EventArgs e)
        {
            buttonTips.IsVisible = true;
            buttonCancel.IsVisible = true;
        }

        async void ScanSearchControl_CameraTapped(object sender, EventArgs e)
        {
            var tapTime = System.DateTime.UtcNow;
            var diff = tapTime - lastCameraTap;
            // Two taps less than 5 seconds apart open the tips: a tap at 0 s is stored, and a tap
            // at 3 s gives a 3 s difference and shows tip 0. The first tap ever is compared with
            // MinValue, so it is only stored.
            if (diff < TimeSpan.FromSeconds(5))
            {
                // Clearing the stored time makes a third quick tap start a new pair instead of
                // reopening the tips.
                lastCameraTap = DateTime.MinValue;

                Analytics.LogOnboardingTipsShown(Analytics.Screen.Sell, true);

                await ShowTip(0);
            }
            else
            {
                lastCameraTap = tapTime;
            }
        }

        private async Task OnButtonHelpClick()
        {
            Analytics.LogOnboardingTipsShown(Analytics.Screen.Sell, false);

            await ShowTip(0);
        }

        async Task ShowTip(int tip)
        {
            // Closing the old coach first stops tips from stacking when help is pressed again or
            // Next moves on.
            if (coachHelper != null)
            {
                await coachHelper.Close(true);
                coachHelper = null;
            }

            coachHelper = new SellCoach(SellCoach.Help.ScanTips, tip);
            // Each step captures its own tip index, so Next on tip 0 opens tip 1, and the step
            // whose next index reaches SCAN_TIPS_COUNT closes instead. The close reads the field
            // when it runs, so it closes the coach that is current at that moment.
            coachHelper.NextAction = new Command(async () =>
            {
                Analytics.LogOnboardingTipsNext(Analytics.Screen.Sell, tip);

                if (tip + 1 < SellCoach.SCAN_TIPS_COUNT)
                {
                    await ShowTip(tip + 1);
                }
                else
                {
                    await coachHelper.Close(true);
                }
            });
            await coachHelper.Show();
        }
    }
}
