/*
 * Builds the coach-mark popups for the Scan tab. The constructor picks one kind from Help: for
 * most kinds it creates a text label, and for the Tips kind it creates a tip card. It then sets
 * the arrow and sizes the container, with margins offset by the device's safe-area insets. For
 * Tips, CreateTip builds the card from tipText, and its Next button forwards to NextAction, which
 * the caller sets. ShowingHelp is stored first so that Show can log the kind to analytics before
 * handing off to the base popup.
 */
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    /// <summary>
    /// Coach popup used on the Scan tab.
    /// </summary>
    public class ScanCoach : CoachPopup
    {
        /// <summary>
        /// The minimum price for a card to be considered valuable.
        /// </summary>
        public static double VALUABLE_CARD_LIMIT = 2.0;

        /// <summary>
        /// Used in the "Tip #n of N" counter and to detect the last tip. It equals the seven
        /// entries of tipText, so index 6 is the one whose button reads "Got it!".
        /// </summary>
        public static int TIPS_COUNT = 7;
        /// <summary>
        /// CreateTip indexes this array directly by the tip number, so any tip outside 0 to 6,
        /// negative included, throws IndexOutOfRangeException before any layout is applied.
        /// </summary>
        private static readonly string[] tipText =
        {
            "To scan, place a card on plain paper within the frame.",
            "Turn on the flash to improve lighting.",
            "Clear space around the card border.",
            "Step back and center the card in the frame. Try to avoid glare.",
            "Set the default condition, printing, and language from List Entry Options.",
            "Tap on a card in the list to change its details or list it for sale.",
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
            /// Show sends ToString of the chosen member to analytics, so renaming a member changes
            /// the value that gets logged.
            /// </summary>
            FirstScan,
            FirstAdd,
            ValuableAdd,
            Tips
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FalconUI.UI.Popup.ScanCoach"/> class.
        /// </summary>
        /// <param name="help">The type of coach to show.</param>
        /// <param name="tip">The tip index to show.</param>
        public ScanCoach(Help help, int tip = 0)
        {
            // Stored before the content is built so that Show can later report which kind
            // appeared.
            ShowingHelp = help;
            switch (help)
            {
                case Help.FirstScan:
                    {
                        Label label = new Label
                        {
                            Text = "To scan, place a card on plain paper within the frame.",
                            FontSize = 16.0,
                            Margin = new Thickness(10, 5, 10, 0)
                        };

                        // Among the ScanCoach kinds, only FirstScan turns off closing on a
                        // background tap. Every other kind keeps whatever the base popup uses.
                        CloseWhenBackgroundIsClicked = false;

                        CoachContent = label;
                        ArrowDirection = Direction.Up;
                        ArrowPlacement = Placement.Start;
                        // Thickness runs left, top, right, bottom. The box sits 20 from the right
                        // edge and 200 above the bottom plus the bottom inset; for example, an
                        // inset of 34 gives a bottom margin of 234.
                        CoachContainer.Margin = new Thickness(0, 0, 20, 200 + SafeArea.SafeInsets.Bottom);
                        CoachContainer.HorizontalOptions = LayoutOptions.End;
                        CoachContainer.VerticalOptions = LayoutOptions.End;
                        CoachContainer.WidthRequest = 200;
                        CoachContainer.HeightRequest = 130;
                        break;
                    }
                case Help.FirstAdd:
                    {
                        Label label = new Label
                        {
                            Text = "Great! Tap the card name to change details or list it for sale.",
                            FontSize = 16.0,
                            Margin = new Thickness(10, 5, 10, 0)
                        };
                        CoachContent = label;
                        ArrowDirection = Direction.Down;
                        ArrowPlacement = Placement.Center;
                        // Centered horizontally and raised 160 plus the bottom inset, with a
                        // downward arrow in the middle of the box.
                        CoachContainer.Margin = new Thickness(0, 0, 0, 160 + SafeArea.SafeInsets.Bottom);
                        CoachContainer.HorizontalOptions = LayoutOptions.Center;
                        CoachContainer.VerticalOptions = LayoutOptions.End;
                        CoachContainer.WidthRequest = 230;
                        CoachContainer.HeightRequest = 130;
                        break;
                    }
                case Help.ValuableAdd:
                    {
                        Label label = new Label
                        {
                            Text = "Looks like a valuable card! Tap on it to see how to sell it.",
                            FontSize = 16.0,
                            Margin = new Thickness(10, 5, 10, 0)
                        };
                        CoachContent = label;
                        ArrowDirection = Direction.Down;
                        // The arrow sits at the end of the box and the box is pinned 10 from the
                        // right edge, so the downward arrow lands near the right side of the
                        // screen.
                        ArrowPlacement = Placement.End;
                        CoachContainer.Margin = new Thickness(0, 0, 10, 185 + SafeArea.SafeInsets.Bottom);
                        CoachContainer.HorizontalOptions = LayoutOptions.End;
                        CoachContainer.VerticalOptions = LayoutOptions.End;
                        CoachContainer.WidthRequest = 200;
                        CoachContainer.HeightRequest = 130;
                        break;
                    }
                case Help.Tips:
                    {
                        // CreateTip runs before the layout switch, so the tip text, counter and
                        // button caption are fixed by this call. An out-of-range tip throws here.
                        Grid grid = CreateTip(tip);

                        CoachContent = grid;
                        // Default height for every tip. Cases 1, 4 and 6 override it inside the
                        // switch, so this line must come before the switch.
                        CoachContainer.HeightRequest = 164;
                        // Each index gets its own arrow and anchor. Tips anchored to the top (1
                        // and 6) add the top inset, and the rest add the bottom inset.
                        switch (tip)
                        {
                            case 0:
                                CoachContainer.WidthRequest = 270;
                                ArrowDirection = Direction.Up;
                                ArrowPlacement = Placement.Start;
                                CoachContainer.Margin = new Thickness(0, 0, 5, 156 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.End;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 1:
                                CoachContainer.WidthRequest = 200;
                                // Right-pointing tips use 154 instead of the 164 default.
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
                                CoachContainer.HeightRequest = 186;
                                // Row 0 grows from 70 to 92 to fit this tip's longer text. The
                                // container grows by the same 22, from 164 to 186, so the rows
                                // (136 instead of 114) still leave 50 to spare.
                                grid.RowDefinitions[0].Height = new GridLength(92);
                                ArrowDirection = Direction.Down;
                                ArrowPlacement = Placement.Start;
                                // The only tip anchored to the left: 45 from the left edge and 250
                                // above the bottom plus the inset.
                                CoachContainer.Margin = new Thickness(45, 0, 0, 250 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.Start;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 5:
                                CoachContainer.WidthRequest = 300;
                                ArrowDirection = Direction.Down;
                                ArrowPlacement = Placement.Center;
                                CoachContainer.Margin = new Thickness(0, 0, 0, 160 + SafeArea.SafeInsets.Bottom);
                                CoachContainer.HorizontalOptions = LayoutOptions.Center;
                                CoachContainer.VerticalOptions = LayoutOptions.End;
                                break;
                            case 6:
                                CoachContainer.WidthRequest = 250;
                                CoachContainer.HeightRequest = 154;
                                ArrowDirection = Direction.Right;
                                ArrowPlacement = Placement.Start;
                                // Same right-pointing shape as tip 1, but placed 80 below the top
                                // inset instead of 2, and 50 wider.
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
            // Logs the Scan screen and the kind name, such as "Tips", each time the popup is
            // shown; the tip index is not logged. It then returns the base task unchanged.
            Analytics.LogOnboardingShown(Analytics.Screen.Scan, ShowingHelp.ToString());
            return base.Show();
        }

        /// <summary>
        /// Builds the tip card as a grid with no spacing. Row 0, 70 high, holds the tip text. Row
        /// 1, 44 high, stacks a grey box, the counter and the Next button in one cell.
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
                Text = $"Tip #{tip + 1} of {TIPS_COUNT}",
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };

            // Ok/Next button
            var button = new RoundedFillButton
            {
                AutomationId = "coachButtonNextTip",
                Text = (tip == TIPS_COUNT - 1) ? "Got it!" : "Next",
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

            // Children.Add takes column then row. The three views in row 1 share one cell and each
            // later add draws on top, so the box goes in first to stay behind the counter and the
            // button.
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(boxView, 0, 1);
            grid.Children.Add(tipNumberLabel, 0, 1);
            // The button is aligned to the end, so it sits at the right of row 1 while the counter
            // stays at the left. Its command runs NextAction with this coach as the parameter and
            // does nothing while NextAction is null.
            grid.Children.Add(button, 0, 1);
            return grid;
        }
    }
}
