/*
 * Builds a black list view whose rows each show a bound icon, a tail-truncated title and a fixed
 * right chevron over a shaded background, with a one-unit black line under each row.
 * WizardListViewItem supplies the property names the template binds to.
 */
using FalconDB.ViewModel;
using Garsania.UI.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FalconUI.UI.Controls
{
    public class WizardListView : ListView
    {
        public Color RowBackgroundColor { get; set; }

        public WizardListView()
        {
            BackgroundColor = Color.Black;
            // The row colour is read inside the template each time a cell is built. Changing it
            // later affects only cells created afterwards.
            RowBackgroundColor = (Color)Application.Current.Resources["TCGdarkestGrey"];
            SeparatorVisibility = SeparatorVisibility.None;
            // Fixed 50-unit rows: the content row takes the star height and the bottom line takes
            // 1 of it.
            RowHeight = 50;
            ItemTemplate = new DataTemplate(() =>
            {
                BoxView backgroundBox = new BoxView { Color = RowBackgroundColor, };
                FontAwesomeLabel icon = new FontAwesomeLabel { FontSize = 16, VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false) };
                // These bindings resolve by name against WizardListViewItem: FAIcon, IconColor and
                // Title.
                icon.SetBinding(Label.TextProperty, "FAIcon");
                icon.SetBinding(Label.TextColorProperty, "IconColor");
                Label title = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18, VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false), Margin = new Thickness(10, 0, 0, 0) };
                title.SetBinding(Label.TextProperty, "Title");
                title.TextColor = Color.White;
                FontAwesomeLabel nextChevron = new FontAwesomeLabel { UseSolidFont = false, Text = FontAwesomeLabel.FAChevronRight, FontSize = 18, HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false), VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false), TextColor = Color.White };
                ContentView bottomLine = new ContentView { BackgroundColor = Color.Black, HeightRequest = 1, VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false), HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true) };

                // Five columns: 10 left padding, auto-sized icon, star title taking the remaining
                // width, a 50-wide chevron cell, and 20 right padding.
                Grid wizardItemGrid = new Grid { HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true), RowSpacing = 0, ColumnSpacing = 0 };
                wizardItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                wizardItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) }); // for the border line
                wizardItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                wizardItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                wizardItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                wizardItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                wizardItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                wizardItemGrid.Children.Add(backgroundBox, 0, 0);
                // Spans all five columns so the shaded background runs under the icon, title and
                // chevron. The bottom line below is spanned the same way.
                Grid.SetColumnSpan(backgroundBox, 5);
                wizardItemGrid.Children.Add(icon, 1, 0);
                wizardItemGrid.Children.Add(title, 2, 0);
                wizardItemGrid.Children.Add(nextChevron, 3, 0);
                // Row 1 is 1 unit high, so this black line separates rows; the list hides its own
                // separators.
                wizardItemGrid.Children.Add(bottomLine, 0, 1);
                Grid.SetColumnSpan(bottomLine, 5);

                return new ViewCell { View = wizardItemGrid };
            });
        }

        /// <summary>
        /// Row data for the template. Id is not bound to anything in the row.
        /// </summary>
        public class WizardListViewItem
        {
            public string FAIcon { get; set; }
            /// <summary>
            /// Defaults to white so icons without an explicit colour match the white title and
            /// chevron.
            /// </summary>
            public Color IconColor { get; set; } = Color.White;
            public string Title { get; set; }
            public int Id { get; set; }
        }
    }
}
