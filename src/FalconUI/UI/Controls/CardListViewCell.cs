/*
 * Builds Xamarin.Forms list cells in code for three layouts: a collection row with swipe buttons,
 * a set-selection row and a search-result row. Private helpers each create one label, image or
 * separator with fixed layout options and a binding to a named property. The public Create methods
 * call these helpers, adjust colors and alignment, and place the results in a Grid, so each
 * child's row and column index must match that grid's row and column definitions. Bindings are
 * string paths resolved against each row's BindingContext, so the bound item needs those property
 * names. Colors are looked up by key in the application resources when the cell is built, so each
 * key must exist and hold a Color or the lookup or cast throws.
 */
using System.Collections.ObjectModel;
using FalconDB.ViewModel;
using FalconUI.Styles;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace FalconUI.UI.Controls
{
    /// <summary>
    /// Creates template cells with automatic data binding to CardAsset view models.
    /// </summary>
    public static class CardListViewCell
    {
        /// <summary>
        /// Creates the label based on binding property Title.
        /// </summary>
        /// <returns>The label.</returns>
        static Label CreateTitleLabel(string bindingProperty)
        {
            // Tail truncation keeps long names on one line with an ellipsis. The expanding center
            // alignment lets the label take the spare height of its row.
            var cardTitleLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };
            // The path is relative to the row's BindingContext. Callers pass "MelrorenName" or
            // "SetName".
            cardTitleLabel.SetBinding(Label.TextProperty, bindingProperty);
            return cardTitleLabel;
        }

        /// <summary>
        /// Creates the detail line under the title.
        /// </summary>
        /// <returns>Label.</returns>
        /// <param name="bindingProperty">Binding property.</param>
        static Label CreateDetailLine(string bindingProperty)
        {
            // The 5-unit left margin keeps the text off whatever sits in the column to its left.
            // NoWrap means text that is too long is clipped rather than making the row taller.
            var detailLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)App.Current.Resources["TCGmediumGrey"],
                VerticalTextAlignment = TextAlignment.Center, // must vertically center when in grid
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };
            detailLabel.SetBinding(Label.TextProperty, bindingProperty);
            return detailLabel;
        }

        /// <summary>
        /// Creates the set image.
        /// </summary>
        /// <returns>The set image.</returns>
        /// <param name="bindingProperty">Binding property.</param>
        static Image CreateSetImage(string bindingProperty)
        {
            // AspectFit scales the image to fit its grid cell without cropping. The cell is 20
            // wide in the main and search rows, and uses the bound column width in the
            // set-selection row.
            var setImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };
            setImage.SetBinding(Image.SourceProperty, bindingProperty);
            return setImage;
        }

        /// <summary>
        /// Creates the price label.
        /// </summary>
        /// <returns>The price label.</returns>
        static Label CreatePriceLabel()
        {
            // End alignment without expansion pushes the price to the right edge of its Auto-width
            // column, which is sized to the wider of price and rarity.
            var priceLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };
            // The path is fixed, so every layout that uses this label needs a PriceDisplay
            // property on its item.
            priceLabel.SetBinding(Label.TextProperty, "PriceDisplay");
            return priceLabel;
        }

        /// <summary>
        /// Creates the rarity label.
        /// </summary>
        /// <returns>The rarity label.</returns>
        static Label CreateRarityLabel()
        {
            // Micro italic grey text sits under the price in the same column and is right-aligned
            // the same way.
            var rarityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)App.Current.Resources["TCGmediumGrey"],
                FontAttributes = FontAttributes.Italic,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };
            // As with the price, the path is fixed: items must expose RarityDisplay.
            rarityLabel.SetBinding(Label.TextProperty, "RarityDisplay");
            return rarityLabel;
        }

        /// <summary>
        /// Creates a separator.
        /// </summary>
        /// <returns>The separator.</returns>
        static ContentView CreateSeparator()
        {
            // A 1-unit-high filled strip that draws the row divider once it is placed in a grid's
            // 1-unit separator row. Two layouts replace its BackgroundColor after creation.
            return new ContentView
            {
                BackgroundColor = (Color)App.Current.Resources["TCGlightGrey"],
                HeightRequest = 1,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };
        }

        #region Cell Formatting

        /// <summary>
        /// Create a structured cell to be used inside of list views for overall presentation.
        /// </summary>
        /// <returns>The ViewCell.</returns>
        public static ViewCell CreateMainViewCell(
            Command<CardAsset> handleIncrement,
            Command<CardAsset> handleIncrement4,
            Command<CardAsset> handleDecrement,
            Command<CardAsset> handleDelete)
        {
            // Create
            var cardCountLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)App.Current.Resources["TCGdarkGrey"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };
            // Quantity is centered both ways, and Fill lets it occupy the whole narrow first
            // column.
            cardCountLabel.SetBinding(Label.TextProperty, "QuantityDisplay");

            // The main row titles by the item's MelrorenName, while the set-selection row uses
            // that property for its second line.
            var titleLabel = CreateTitleLabel("MelrorenName");

            //Foil data
            var foilBar = new CardListFoilBar();
            // The bar is bound to IsFoily. The container's 4-unit right margin in the 10-wide
            // column leaves the bar 6 units wide, and the 2-unit top and bottom margins inset it
            // from the row edges.
            foilBar.SetBinding(CardListFoilBar.DrawFoilBarProperty, "IsFoily");
            var foilContainerView = new ContentView()
            {
                Margin = new Thickness(0, 2, 4, 2),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                Content = foilBar
            };

            //Condition data
            var cardCondition = new CardListCondition();
            // The condition control is bound to ConditionId and sits in the 27-wide column under
            // the title.
            cardCondition.SetBinding(CardListCondition.ConditionIdProperty, "ConditionId");

            //Expansion data
            var setImage = CreateSetImage("SetImageUriSource");
            // Detail text goes in the Star column, so it gets the width left over after the fixed
            // columns and the Auto price column.
            var detailLabel = CreateDetailLine("DetailDisplay");

            // Stats
            var priceLabel = CreatePriceLabel();
            // Rarity shares the Auto column with the price, one row below it.
            var rarityLabel = CreateRarityLabel();

            // Separator
            var separator = CreateSeparator();

            // Data
            var cardInfo = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = new GridLength(1) }, /// SEPARATOR
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = new GridLength(27) },
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // detail space
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, // detail space
                    new ColumnDefinition { Width = new GridLength(4) }, //Right Margin
                }
            };

            // one cell 
            cardInfo.Children.Add(cardCountLabel, 0, 0);
            // Spanning rows 0–2 centers the count over the title and detail rows while keeping it
            // out of the 1-unit separator row.
            Grid.SetRowSpan(cardCountLabel, 3);

            // two cell
            cardInfo.Children.Add(foilContainerView, 1, 0);
            // The foil bar spans the same three rows, so it runs the full content height beside
            // the count.
            Grid.SetRowSpan(foilContainerView, 3);

            // three cell spans
            cardInfo.Children.Add(titleLabel, 2, 0);
            // The title starts at column 2 and covers columns 2–4 (27 + 20 + Star), the same width
            // that the condition, set image and detail share on row 1.
            Grid.SetColumnSpan(titleLabel, 3);

            // three cell
            cardInfo.Children.Add(cardCondition, 2, 1);

            // same row as detail
            cardInfo.Children.Add(setImage, 3, 1);

            // four cell spans on row 1
            cardInfo.Children.Add(detailLabel, 4, 1);

            // column 5 on row 0
            cardInfo.Children.Add(priceLabel, 5, 0);

            // column 5 on row 1
            cardInfo.Children.Add(rarityLabel, 5, 1);

            // separator is on row 3, spans all columns
            cardInfo.Children.Add(separator, 0, 3);
            // A span of 7 covers columns 0–6, including the 4-unit right margin, so the divider
            // runs the full width.
            Grid.SetColumnSpan(separator, 7);

            // The grid becomes the swipe cell's content, and the buttons below are attached to
            // this cell.
            var swipeCell = new SwipeCell { View = cardInfo };

            #region Swipe buttons
            // Each button runs the command passed in by the caller, so quantity changes and
            // deletion are handled outside this file. Only the label text and border color differ
            // between buttons.
            var incrementButton = new Button
            {
                Text = "+1",
                TextColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["TCGlime"],
                Command = handleIncrement
            };
            var increment4Button = new Button
            {
                Text = "4+",
                TextColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["TCGocean"],
                Command = handleIncrement4
            };
            var decrementButton = new Button
            {
                Text = "-1",
                TextColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["TCGcherry"],
                Command = handleDecrement
            };
            var deleteButton = new Button
            {
                Text = FontAwesomeLabel.FATrashAlt,
                TextColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["TCGcherry"],
                Command = handleDelete
            };
            // The left side holds three buttons in this order: +1, 4+, −1.
            swipeCell.LeftContextActions = new ObservableCollection<Button>()
            {
                incrementButton,
                increment4Button,
                decrementButton
            };
            // The right side holds only the delete button, shown with the trash glyph.
            swipeCell.RightContextActions = new ObservableCollection<Button>()
            {
                deleteButton
            };
            #endregion

            return swipeCell;
        }

        /// <summary>
        /// Create a structured cell to be used inside of list views for overall presentation.
        /// </summary>
        /// <returns>The ViewCell.</returns>
        public static ViewCell CreateSetSelectionViewCell()
        {
            // This layout uses the large set image, and its column width comes from a binding
            // rather than a constant.
            var setImage = CreateSetImage("SetImageLargeUriSource");
            setImage.Margin = new Thickness(4, 0, 0, 0);

            var titleLabel = CreateTitleLabel("SetName");
            // The helpers' default colors are overridden here. This layout shows white title,
            // detail and price text.
            titleLabel.TextColor = Color.White;
            // End alignment pins the title to the bottom of the Star row, so it sits directly
            // above the 20-unit detail row.
            titleLabel.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);

            var detailLabel = CreateDetailLine("MelrorenName");
            detailLabel.TextColor = Color.White;

            // Stats
            var priceLabel = CreatePriceLabel();
            priceLabel.TextColor = Color.White;
            // The price is pinned the same way so it lines up with the title on row 0.
            priceLabel.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);

            var rarityLabel = CreateRarityLabel();
            // Rarity keeps its micro italic style but switches to the medium-light grey resource.
            rarityLabel.TextColor = (Color)Application.Current.Resources["TCGmediumLightGrey"];

            // Separator
            var separator = CreateSeparator();
            // The divider uses dark grey here instead of the helper's light grey.
            separator.BackgroundColor = (Color)Application.Current.Resources["TCGdarkGrey"];

            // The width is bound to SetImageLargeListViewWidth, which must yield a GridLength
            // because that is the type of WidthProperty. Each row can size the image column from
            // its item.
            var setImageListViewColumn = new ColumnDefinition();
            setImageListViewColumn.SetBinding(ColumnDefinition.WidthProperty,
                "SetImageLargeListViewWidth");

            // Data
            var cardInfo = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(4) },
                    new RowDefinition { Height = new GridLength(1) }, /// SEPARATOR
                },
                ColumnDefinitions = {
                    setImageListViewColumn,
                    new ColumnDefinition { Width = new GridLength(4) }, //Left Margin
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // detail space
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, // detail space
                    new ColumnDefinition { Width = new GridLength(4) } //Right Margin
                }
            };

            // set image spans 3 rows, columns only spans one.  otherwise set up for two data columns
            cardInfo.Children.Add(setImage, 0, 0);
            // The image spans rows 0–2 in column 0 only; column 1 is a 4-unit gap before the text.
            Grid.SetRowSpan(setImage, 3);

            // Detail Line 1
            cardInfo.Children.Add(titleLabel, 2, 0);

            // Detail Line 2
            cardInfo.Children.Add(detailLabel, 2, 1);

            // Detail Line 3
            cardInfo.Children.Add(priceLabel, 3, 0);

            // Detail Line 4
            cardInfo.Children.Add(rarityLabel, 3, 1);

            // separator is on row 3, spans all columns
            cardInfo.Children.Add(separator, 0, 3);
            // A span of 5 covers every column: image, gap, detail, Auto and right margin.
            Grid.SetColumnSpan(separator, 5);

            return new ViewCell
            {
                View = cardInfo
            };
        }

        /// <summary>
        /// Create a structured cell to be used inside of top search lists for overall presentation.
        /// </summary>
        /// <returns>The ViewCell.</returns>
        public static ViewCell CreateSearchResultsViewCell(bool plusIcon)
        {
            // The search title is bound to MelrorenName and drawn in white.
            var titleLabel = CreateTitleLabel("MelrorenName");
            titleLabel.TextColor = Color.White;


            var setImage = CreateSetImage("SetImageUriSource");

            // A separate label is built here instead of using the detail helper. It has a 4-unit
            // margin, a light grey color and top alignment, and it has no vertical text centering.
            var detailLabel = new Label
            {
                Margin = new Thickness(4, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["TCGlightGrey"],
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false)
            };
            // The detail text is bound to GameNameAndSetName.
            detailLabel.SetBinding(Label.TextProperty, "GameNameAndSetName");


            // The label shows a single icon glyph, centered in the 30-wide last column.
            var addLabel = new FontAwesomeLabel
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };
            // When plusIcon is true the cell shows a sky-colored plus glyph; when false it shows a
            // grey right chevron. The choice is fixed when the cell is created and is not bound.
            if (plusIcon)
            {
                addLabel.TextColor = (Color)Application.Current.Resources["TCGsky"];
                addLabel.Text = FontAwesomeLabel.FAPlus;
            }
            else
            {
                addLabel.TextColor = (Color)Application.Current.Resources["TCGlightGrey"];
                addLabel.Text = FontAwesomeLabel.FAChevronRight;
            }

            // separator
            var separator = CreateSeparator();
            // As in the set-selection row, the divider is recolored to dark grey.
            separator.BackgroundColor = (Color)Application.Current.Resources["TCGdarkGrey"];

            // define
            var cardInfo = new Grid
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(22) },
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 
                    new ColumnDefinition { Width = new GridLength(30) },
                }
            };

            // top row spans
            cardInfo.Children.Add(titleLabel, 0, 0);
            // The title spans columns 0–2 (10 + 20 + Star), leaving only the 30-wide column 3 for
            // the icon.
            Grid.SetColumnSpan(titleLabel, 3);

            // set image.  same row as detail
            cardInfo.Children.Add(setImage, 1, 1);

            // detail on row 1
            cardInfo.Children.Add(detailLabel, 2, 1);

            // column 3 spans rows 0 and 1
            cardInfo.Children.Add(addLabel, 3, 0);
            // The icon spans rows 0 and 1, so it is centered across the title and detail lines,
            // above the spacer and separator rows.
            Grid.SetRowSpan(addLabel, 2);

            // separator is on row 3, spans all columns
            cardInfo.Children.Add(separator, 0, 3);
            // A span of 4 covers every column. The grid's 10-unit side margins still inset the
            // divider from the cell edges.
            Grid.SetColumnSpan(separator, 4);

            // This row is a plain ViewCell with no swipe actions, unlike the main row.
            return new ViewCell
            {
                View = cardInfo
            };
        }
        #endregion
    }
}
