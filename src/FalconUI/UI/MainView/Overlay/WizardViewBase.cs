/*
 * Supplies the shared frame for wizard steps as an abstract view. The frame is a black grid with a
 * title bar holding back and cancel buttons, a colored band with subtitle and details labels, an
 * open fill row, and a help link box at the bottom. The constructor builds every control and the
 * whole grid, and subclasses fill the open row through AddMainContent and set the label texts
 * themselves. The details and help rows are kept as fields so a subclass can resize them later,
 * and OnAppearingAsync is a hook that does nothing unless it is overridden.
 */
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace FalconUI.UI.MainView.Overlay
{
    public abstract class WizardViewBase : ContentView
    {
        /// <summary>
        /// Kept for subclasses; the constructor also hands it to the help link box.
        /// </summary>
        protected MainPage mainPage;
        /// <summary>
        /// The constructor's callbacks, kept so subclasses can call them from their own controls;
        /// the back and cancel buttons are already bound to them.
        /// </summary>
        protected System.Action backAction;
        protected System.Action closeAction;

        /// <summary>
        /// Built in the constructor, so AddMainContent can be called on any instance.
        /// </summary>
        protected Grid grid;
        /// <summary>
        /// Held so a subclass can change the height of the help row (70) or the details row (38)
        /// without rebuilding the grid.
        /// </summary>
        protected RowDefinition rowHelpLinkBox;
        protected RowDefinition rowSubtitleDetails;
        protected RoundedOutlineButton buttonBack;
        protected RoundedOutlineButton buttonCancel;
        protected Label labelTitle;
        protected Label labelSubtitle;
        protected Label labelDetails;
        protected UI.Controls.HelpLinkBox helpLinkBox;

        /// <summary>
        /// The card the wizard works on; subclasses may replace it through the protected setter.
        /// </summary>
        public FalconDB.ViewModel.CardAsset Card { get; protected set; }

        public WizardViewBase(MainPage parent, FalconDB.ViewModel.CardAsset cardAsset, System.Action clickBack, System.Action clickClose)
        {
            mainPage = parent;
            Card = cardAsset;
            backAction = clickBack;
            closeAction = clickClose;

            labelTitle = new Label
            {
                AutomationId = "wizardLabelTitle",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White
            };

            // Fills and expands in column 0, so the back button covers the left half of the title
            // bar, with its chevron glyph aligned to the left.
            buttonBack = new RoundedOutlineButton()
            {
                AutomationId = "wizardButtonBack",
                LabelHorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                Margin = new Thickness(5, 0, 0, 0),
                Text = FontAwesomeLabel.FAChevronLeft,
                TextColor = Color.White,
                ButtonFillColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Command = new Command(clickBack)
            };

            // Cancel keeps its natural width and sits at the right end of column 1.
            buttonCancel = new RoundedOutlineButton()
            {
                AutomationId = "wizardButtonCancel",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                Margin = new Thickness(0, 0, 5, 0),
                Text = "Cancel",
                TextColor = Color.White,
                ButtonFillColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Command = new Command(clickClose)
            };

            var boxSubtitleBackground = new BoxView
            {
                Color = Color.FromHex("0E3B60")
            };

            // The subtitle aligns to the bottom of its row and the details label to the top of its
            // row, so the two lines sit close together across the row border.
            labelSubtitle = new Label
            {
                AutomationId = "wizardLabelSubtitle",
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.End, false),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };

            labelDetails = new Label
            {
                AutomationId = "wizardLabelDetails",
                Margin = new Thickness(5, 5, 5, 0),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                TextColor = Color.White,
                FontSize = 14
            };

            helpLinkBox = new UI.Controls.HelpLinkBox()
            {
                MainPage = mainPage
            };

            grid = new Grid()
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.Black
            };
            // Two equal star columns split the width in half, which puts the back and cancel
            // buttons on opposite sides of the title bar.
            grid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            );
            grid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            );
            //Title Bar with Back and Cancel Buttons
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(50)
                }
            );
            //Subtitle label
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(38)
                }
            );
            //Details label
            rowSubtitleDetails = new RowDefinition
            {
                Height = new GridLength(38)
            };
            grid.RowDefinitions.Add(rowSubtitleDetails);
            //Main page (Fill)
            grid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            );
            //Help Link
            rowHelpLinkBox = new RowDefinition
            {
                Height = new GridLength(70)
            };
            grid.RowDefinitions.Add(rowHelpLinkBox);
            
            //Title row, centered across both columns
            grid.Children.Add(labelTitle, 0, 0);
            // The buttons added next share this row and come after the title, so they are drawn
            // above it.
            Grid.SetColumnSpan(labelTitle, 2);
            //Back and cancel buttons live in title row
            grid.Children.Add(buttonBack, 0, 0);
            grid.Children.Add(buttonCancel, 1, 0);
            //Background of subtitle and details rows that spans both columns
            grid.Children.Add(boxSubtitleBackground, 0, 1);
            // Added before the two labels so they are drawn on top of it.
            Grid.SetColumnSpan(boxSubtitleBackground, 2);
            Grid.SetRowSpan(boxSubtitleBackground, 2);
            //Subtitle and details rows that spans both columns
            grid.Children.Add(labelSubtitle, 0, 1);
            Grid.SetColumnSpan(labelSubtitle, 2);
            grid.Children.Add(labelDetails, 0, 2);
            Grid.SetColumnSpan(labelDetails, 2);
            //Help link box in bottom row, across both columns
            grid.Children.Add(helpLinkBox, 0, 4);
            Grid.SetColumnSpan(helpLinkBox, 2);

            this.Content = grid;
        }

        /// <summary>
        /// Puts a subclass's view into the star row at index 3, between the details band and the
        /// help box. Each call adds another child to that cell, so repeated calls stack views on
        /// top of each other instead of replacing them.
        /// </summary>
        protected void AddMainContent(View content)
        {
            //Main page (Fill), in row 4, across both columns
            grid.Children.Add(content, 0, 3);
            Grid.SetColumnSpan(content, 2);
        }

        /// <summary>
        /// The base version does no work and returns an already finished task; subclasses override
        /// it to run their own async work.
        /// </summary>
        public virtual System.Threading.Tasks.Task OnAppearingAsync()
        { 
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
