using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    /// <summary>
    /// Coach shown on the card detail screen
    /// </summary>
    public class DetailCoach : CoachPopup
    {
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
            /// FirstOpen and ValuableCard are also the strings sent to analytics, through
            /// ShowingHelp.ToString().
            /// </summary>
            FirstOpen,
            ValuableCard,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FalconUI.UI.Popup.DetailCoach"/> class.
        /// </summary>
        /// <param name="help">The kind of coach to show.</param>
        public DetailCoach(Help help)
        {
            // Kept for Show, which logs it under the card detail screen.
            ShowingHelp = help;
            // An enum value with no case leaves CoachContent unset, and only ShowingHelp is
            // assigned.
            switch (help)
            {
                case Help.FirstOpen:
                    {
                        Label label = new Label
                        {
                            Text = "Is this the correct set? If not, tap to change it.",
                            FontSize = 16.0,
                            Margin = new Thickness(10, 5, 10, 0)
                        };

                        CoachContent = label;
                        ArrowDirection = Direction.Down;
                        ArrowPlacement = Placement.Center;
                        // Both kinds are anchored to the top and offset by the top safe-area
                        // inset, so the arrow lines up with content at a fixed depth. For example,
                        // 270 plus a 47 inset gives 317.
                        CoachContainer.Margin = new Thickness(0, 270 + SafeArea.SafeInsets.Top, 0, 0);
                        CoachContainer.HorizontalOptions = LayoutOptions.Center;
                        CoachContainer.VerticalOptions = LayoutOptions.Start;
                        CoachContainer.WidthRequest = 220;
                        CoachContainer.HeightRequest = 120;
                        break;
                    }
                case Help.ValuableCard:
                    {
                        Label label = new Label
                        {
                            Text = "Create a listing on cardmarket.example by tapping Sell Online.",
                            FontSize = 16.0,
                            Margin = new Thickness(10, 5, 10, 0)
                        };
                        CoachContent = label;
                        ArrowDirection = Direction.Down;
                        ArrowPlacement = Placement.Center;
                        // The offset is 110 units lower than FirstOpen because this bubble points
                        // at the Sell Online button further down the screen.
                        CoachContainer.Margin = new Thickness(0, 380 + SafeArea.SafeInsets.Top, 0, 0);
                        CoachContainer.HorizontalOptions = LayoutOptions.Center;
                        CoachContainer.VerticalOptions = LayoutOptions.Start;
                        CoachContainer.WidthRequest = 190;
                        CoachContainer.HeightRequest = 130;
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
            // The detail-screen coaches log under CardDetailView. The tab coaches use Scan or Sell
            // instead.
            Analytics.LogOnboardingShown(Analytics.Screen.CardDetailView, ShowingHelp.ToString());
            return base.Show();
        }
    }
}
