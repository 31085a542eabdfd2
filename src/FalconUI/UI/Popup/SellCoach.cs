/*
 * Builds the coach-mark popups for the Sell tab. For most kinds the constructor creates a text
 * label; for ScanTips it creates a tip card. It then sets the arrow and sizes and anchors the
 * container, with margins offset by the safe-area insets. CreateTip fills the card from tipText,
 * and its button forwards to the caller-set NextAction. Show logs the stored kind to analytics
 * before showing the base popup. Only five tips exist here, so a tip index must be 0 to 4.
 */
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    /// <summary>
    /// Coach popup used on the Sell tab.
    /// </summary>
    public class SellCoach : CoachPopup
    {
        /// <summary>
        /// Counter total and last-tip check for the Sell tab. It matches tipText's five entries, so
        /// index 4 gets the "Got it!" button, and tip 0 reads "Tip #1 of 5".
        /// </summary>
        public static int SCAN_TIPS_COUNT = 5;
        /// <summary>
        /// The first four scanning tips and the closing help-icon tip, without the two list tips of
        /// the Scan tab set. The array is indexed directly by tip.
        /// </summary>
        private static readonly string[] tipText =
        {
            "To scan, place a card on plain paper within the frame.",
            "Turn on the flash to improve lighting.",
            "Clear space around the card border.",
            "Step back and center the card in the frame. Try to avoid glare.",
            "To see these tips again, tap on the help icon."
        };

        /// <summary>
        /// Gets or sets the action this coach will take when you press next.
        /// </summary>
        public Command NextAction { get; set; }

        /// <summary>
        /// Gets the help details this coach is showing.
        /// </summary>
        /// <value>The showing help.</value>
        public Help ShowingHelp { get; private set; }

        /// <summary>
        /// Types of coach.
        /// </summary>
        public enum Help
        {
            /// <summary>
            /// Show logs ToString of these names, so renaming one changes the analytics value.
            /// </summary>
            FirstSellTab,
            FirstScanToSell,
            WaitForActiveListing,
            ScanTips
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FalconUI.UI.Popup.SellCoach"/> class.
        /// </summary>
        /// <param name="help">The type of coach to show.</param>
        /// <param name="tip">The tip index to show.</param>
        public SellCoach(Help help, int tip = 0)
        {
            // Kept so that Show can report which kind was shown.
            ShowingHelp = help;
            switch (help)
            {
                case Help.FirstSellTab:
                    // These cases have no braces, so every label in the switch shares one scope.
                    // That is why the names must be unique, one per kind.
                    Label sellTabLabel = new Label
                    {
                        Text = "Creating a listing to sell? Start here!",
                        FontSize = 16.0,
                        Margin = new Thickness(10, 5, 10, 0)
                    };
                    CoachContent = sellTabLabel;
                    ArrowDirection = Direction.Up;
                    ArrowPlacement = Placement.Center;
                    // Anchored to the top and centered, 122 below the top safe-area inset, with an
                    // upward arrow in the middle.
                    CoachContainer.Margin = new Thickness(0, 122 + SafeArea.SafeInsets.Top, 0, 0);
                    CoachContainer.HorizontalOptions = LayoutOptions.Center;
                    CoachContainer.VerticalOptions = LayoutOptions.Start;
                    CoachContainer.WidthRequest = 200;
                    CoachContainer.HeightRequest = 125;
                    break;
                case Help.FirstScanToSell:
                    Label scanToSellLabel = new Label
                    {
                        Text = "Scan a card to sell it! Place it on plain paper within the frame.",
                        FontSize = 16.0,
                        Margin = new Thickness(10, 5, 10, 0)
                    };
                    CoachContent = scanToSellLabel;
                    ArrowDirection = Direction.Up;
                    ArrowPlacement = Placement.Start;
                    // Anchored to the bottom right like the Scan tab's first hint, but 140 above
                    // the bottom inset instead of 200, and 25 wider.
                    CoachContainer.Margin = new Thickness(0, 0, 20, 140 + SafeArea.SafeInsets.Bottom);
                    CoachContainer.HorizontalOptions = LayoutOptions.End;
                    CoachContainer.VerticalOptions = LayoutOptions.End;
                    CoachContainer.WidthRequest = 225;
                    CoachContainer.HeightRequest = 130;
                    break;
                case Help.WaitForActiveListing:
                    Label waitForListingLabel = new Label
                    {
                        Text = "It may take a few minutes for your new listing to appear.",
                        FontSize = 16.0,
                        Margin = new Thickness(10, 5, 10, 0)
                    };
                    CoachContent = waitForListingLabel;
                    ArrowDirection = Direction.Up;
                    ArrowPlacement = Placement.Center;
                    // Anchored to the top right: 370 below the top inset and 20 from the right
                    // edge, with a centered upward arrow.
                    CoachContainer.Margin = new Thickness(0, 370 + SafeArea.SafeInsets.Top, 20, 0);
                    CoachContainer.HorizontalOptions = LayoutOptions.End;
                    CoachContainer.VerticalOptions = LayoutOptions.Start;
                    CoachContainer.WidthRequest = 220;
                    CoachContainer.HeightRequest = 125;
                    break;
                case Help.ScanTips:
                    {
                        // CreateTip indexes tipText before any layout runs, so a tip outside 0 to
                        // 4 throws IndexOutOfRangeException at this call.
                        Grid grid = CreateTip(tip);

                        CoachContent = grid;
                        // Default height for the tips. Cases 1 and 4 lower it to 154 inside the
                        // switch, so this line must come first.
                        CoachContainer.HeightRequest = 164;
                        switch (tip)
                        {
                            case 0:
                                CoachContainer.WidthRequest = 270;
                                ArrowDirection = Direction.Up;
                                ArrowPlacement = Placement.Start;
                                // Tip 0 sits 100 above the bottom inset, lower than the Scan tab's
                                // first tip at 156. The other layout values match that tip.
                                CoachContainer.Margin = new Thickness(0, 0, 5, 100 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.End;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 1:
                                CoachContainer.WidthRequest = 200;
                                CoachContainer.HeightRequest = 154;
                                ArrowDirection = Direction.Right;
                                ArrowPlacement = Placement.Start;
                                CoachContainer.Margin = new Thickness(0, 2 + SafeArea.SafeInsets.Top, 50, 0);
                                CoachContainer.HorizontalOptions = LayoutOptions.End;
                                CoachContainer.VerticalOptions = LayoutOptions.Start;
                                break;
                            case 2:
                                CoachContainer.WidthRequest = 190;
                                ArrowDirection = Direction.Up;
                                ArrowPlacement = Placement.Center;
                                CoachContainer.Margin = new Thickness(0, 0, 0, 106 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.Center;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 3:
                                CoachContainer.WidthRequest = 280;
                                ArrowDirection = Direction.Up;
                                ArrowPlacement = Placement.Center;
                                CoachContainer.Margin = new Thickness(0, 0, 0, 106 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.Center;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 4:
                                CoachContainer.WidthRequest = 250;
                                CoachContainer.HeightRequest = 154;
                                ArrowDirection = Direction.Right;
                                ArrowPlacement = Placement.Start;
                                // The last tip uses the right-pointing layout, 80 below the top
                                // inset and 50 in from the right edge.
                                CoachContainer.Margin = new Thickness(0, 80 + SafeArea.SafeInsets.Top, 50, 0);
                                CoachContainer.HorizontalOptions = LayoutOptions.End;
                                CoachContainer.VerticalOptions = LayoutOptions.Start;
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Show this coach popup.
        /// </summary>
        /// <returns>A Task for any running asynchronous operations by this function.</returns>
        public override System.Threading.Tasks.Task Show()
        {
            // Logs the Sell screen and the kind name, then returns the base show task. The tip
            // index is not part of the log.
            Analytics.LogOnboardingShown(Analytics.Screen.Sell, ShowingHelp.ToString());
            return base.Show();
        }

        /// <summary>
        /// Builds the same two-row tip card as the Scan tab: 70 for the text and 44 for the footer.
        /// The counter and the last-tip caption are based on SCAN_TIPS_COUNT instead.
        /// </summary>
        Grid CreateTip(int tip)
        {
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(70)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(44)
            });

            Label label = new Label
            {
                Text = tipText[tip],
                FontSize = 16.0,
                Margin = new Thickness(10, 5, 10, 0)
            };

            // Tips background box
            var boxView = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["TCGlightestGrey"],
                Margin = new Thickness(-8, -8, -8, -8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Tip number
            Label tipNumberLabel = new Label
            {
                Text = $"Tip #{tip + 1} of {SCAN_TIPS_COUNT}",
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };

            // Ok/Next button
            var button = new RoundedFillButton
            {
                AutomationId = "coachButtonNextTip",
                Text = (tip == SCAN_TIPS_COUNT - 1) ? "Got it!" : "Next",
                FontSize = 16.0,
                WidthRequest = 100,
                CornerRadius = 15,
                BorderWidth = 7,
                TextColor = Color.White,
                ButtonFillColor = (Color)Application.Current.Resources["TCGsky"],
                BorderColor = (Color)Application.Current.Resources["TCGlightestGrey"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Command = new Command((obj) => NextAction?.Execute(this))
            };

            // Column comes before row. The box, counter and button share row 1, and later adds
            // draw on top, so the box must be added first to stay underneath.
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(boxView, 0, 1);
            grid.Children.Add(tipNumberLabel, 0, 1);
            // The end-aligned button's command runs NextAction with this coach as the parameter,
            // and nothing happens while NextAction is null.
            grid.Children.Add(button, 0, 1);
            return grid;
        }
    }
}
