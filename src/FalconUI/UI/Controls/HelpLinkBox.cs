/*
 * Builds a tappable help box on a light blue background with a question-mark icon in a drawn
 * circle, a bold title, wrapping detail text and an external-link icon. A tap logs the URL and
 * opens it in a popup web view titled with the title text. Three bindable properties act through
 * property-changed callbacks: two resize column definitions kept as fields, and one recolours the
 * four labels kept as fields. TitleText and DetailText write straight to their labels, not through
 * bindable properties. MainPage and HelpUrl are read only by the tap handler, so set them before
 * the box can be tapped.
 */
using System;
using FalconUI.UI.MainView;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using NControl.Abstractions;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace FalconUI.UI.Controls
{
    public class HelpLinkBox : ContentView
	{
        /// <summary>
        /// Passed to WebViewGeneric when the box is tapped; nothing else in the class reads it.
        /// </summary>
        public MainPage MainPage { get; set; }

        /// <summary>
        /// Defaults to false, which matches the widths the constructor gives the left margin and
        /// bar columns. The callback runs only when the value changes, so the constructor's widths
        /// stand until the property is first set to true.
        /// </summary>
        public static BindableProperty ShowLeftBarProperty = BindableProperty.Create(
                                                                        "ShowLeftBar",
                                                                        typeof(bool),
                                                                        typeof(HelpLinkBox),
                                                                        false,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, oldValue, newValue) => {
                                                                            var helpLinkBox = bindable as HelpLinkBox;
                                                                            // True pins the left margin to 10 and opens the bar
                                                                            // column to 1, so the grey BoxView in column 1 shows
                                                                            // as a 1-unit vertical line. False restores the star
                                                                            // margin and a zero-width bar, so the box looks as
                                                                            // it did after construction.
                                                                            if ((bool)newValue)
                                                                            {
                                                                                helpLinkBox.columnLeftMargin.Width = new GridLength(10);
                                                                                helpLinkBox.columnLeftBar.Width = new GridLength(1);
                                                                            }
                                                                            else
                                                                            {
                                                                                helpLinkBox.columnLeftMargin.Width = new GridLength(1, GridUnitType.Star);
                                                                                helpLinkBox.columnLeftBar.Width = new GridLength(0);
                                                                            }
                                                                        });

        /// <summary>
        /// Defaults to true, matching the 40-unit icon column built in the constructor. Setting it
        /// false shrinks column 2, which holds both the question-mark label and its circle
        /// background, to zero width.
        /// </summary>
        public static BindableProperty ShowQuestionIconProperty = BindableProperty.Create(
                                                                        "ShowQuestionIcon",
                                                                        typeof(bool),
                                                                        typeof(HelpLinkBox),
                                                                        true,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, oldValue, newValue) => {
                                                                            var helpLinkBox = bindable as HelpLinkBox;
                                                                            if ((bool)newValue)
                                                                            {
                                                                                helpLinkBox.columnIcon.Width = new GridLength(40);
                                                                            }
                                                                            else
                                                                            {
                                                                                helpLinkBox.columnIcon.Width = new GridLength(0);
                                                                            }
                                                                        });

        /// <summary>
        /// The constructor copies this value into all four labels through the TextColor getter,
        /// because the callback does not fire for the default. Later changes reach the labels only
        /// through the callback below.
        /// </summary>
        public static BindableProperty TextColorProperty = BindableProperty.Create(
                                                                        "TextColor",
                                                                        typeof(Color),
                                                                        typeof(HelpLinkBox),
                                                                        Color.FromHex("17385C"),
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, oldValue, newValue) => {
                                                                            var helpLinkBox = bindable as HelpLinkBox;
                                                                            helpLinkBox.labelHelpIcon.TextColor = (Color)newValue;
                                                                            helpLinkBox.labelTitle.TextColor = (Color)newValue;
                                                                            helpLinkBox.labelDetail.TextColor = (Color)newValue;
                                                                            helpLinkBox.labelLinkOut.TextColor = (Color)newValue;
                                                                        });

        /// <summary>
        /// Kept as fields so the property-changed callbacks can resize these columns after
        /// construction.
        /// </summary>
        private readonly ColumnDefinition columnLeftMargin;
        private readonly ColumnDefinition columnLeftBar;
        private readonly ColumnDefinition columnIcon;
        /// <summary>
        /// Kept as fields so the TextColor callback can recolour the labels, and so TitleText and
        /// DetailText can reach their labels.
        /// </summary>
        private readonly FontAwesomeLabel labelHelpIcon;
        private readonly Label labelTitle;
        private readonly Label labelDetail;
        private readonly FontAwesomeLabel labelLinkOut;

        public bool ShowLeftBar
        {
            get
            {
                return (bool)GetValue(ShowLeftBarProperty);
            }

            set
            {
                SetValue(ShowLeftBarProperty, value);
            }
        }

        public bool ShowQuestionIcon
        {
            get
            {
                return (bool)GetValue(ShowQuestionIconProperty);
            }

            set
            {
                SetValue(ShowQuestionIconProperty, value);
            }
        }

        /// <summary>
        /// Stored only in labelTitle.Text, so no data binding can target it. OnBoxTapped also reads
        /// it as the popup's title.
        /// </summary>
        public string TitleText {
            get
            {
                return labelTitle.Text;
            }
            set
            {
                labelTitle.Text = value;
            }
        }

        /// <summary>
        /// Stored only in labelDetail.Text. That label word-wraps inside an Auto column and an Auto
        /// row, so longer text makes the box taller.
        /// </summary>
        public string DetailText
        {
            get
            {
                return labelDetail.Text;
            }
            set
            {
                labelDetail.Text = value;
            }
        }

        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TextColorProperty);
            }
            set
            {
                SetValue(TextColorProperty, value);
            }
        }

        /// <summary>
        /// Passed unchanged to both the analytics call and the web view on each tap; the class
        /// never checks it.
        /// </summary>
        public string HelpUrl { get; set; }

        public HelpLinkBox()
		{
            BackgroundColor = Color.FromHex("E8F1F9");

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // rows
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Rows 0 and 3 are star spacers that split the leftover height and centre the content
            // vertically. Row 1 holds the title at a fixed 20. Row 2 sizes to the detail text, but
            // never below 20, because the 20-high filler BoxView also sits in that row.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // cols
            columnLeftMargin = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            // Column layout: 0 left margin, 1 bar, 2 icon, 3 title and detail text (Auto), 4 link
            // icon (30), 5 right margin (star). With ShowLeftBar false, columns 0 and 5 are both
            // one star, so they split the spare width evenly and centre the content. With it true,
            // column 0 is fixed at 10 and column 5 takes all the spare width, so the content moves
            // to the left.
            grid.ColumnDefinitions.Add(columnLeftMargin);
            columnLeftBar = new ColumnDefinition { Width = new GridLength(0) };
            grid.ColumnDefinitions.Add(columnLeftBar);
            columnIcon = new ColumnDefinition { Width = new GridLength(40) };
            grid.ColumnDefinitions.Add(columnIcon);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // components
            var boxViewLeft = new BoxView
            {
                Color = (Color)Application.Current.Resources["TCGmediumLightGrey"]
            };

            // question mark icon background
            var questionIconBackground = new NControlView
            {
                DrawingFunction = (canvas, rect) =>
                {
                    // Draws a square of side rect.Width, centred vertically in the view. For
                    // example, a 40 by 60 rect gives a Y offset of (60 - 40) / 2 = 10 and a 40 by
                    // 40 circle. The circle fills the icon column's width whatever height the two
                    // spanned rows reach.
                    var drawRect = new NGraphics.Rect(rect.X, rect.Y + (rect.Height - rect.Width) / 2, rect.Width, rect.Width);
                    NGraphics.Brush bgBrush = new NGraphics.SolidBrush(new NGraphics.Color("#CFE1F2"));
                    canvas.DrawEllipse(drawRect, null, bgBrush);
                }
            };

            // question mark icon
            labelHelpIcon = new FontAwesomeLabel
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                TextColor = TextColor,
                FontSize = 20,
                Text = FontAwesomeLabel.FAQuestionCircle,
                UseSolidFont = false
            };

            // title text
            labelTitle = new Label
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = TextColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };

            // detail text
            labelDetail = new Label
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = TextColor,
                FontSize = 12
            };

            // link out icon
            labelLinkOut = new FontAwesomeLabel
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                TextColor = TextColor,
                FontSize = 13,
                Text = FontAwesomeLabel.FAExternalLink,
                UseSolidFont = false
            };

            // right margin  
            var rightMarginFiller = new BoxView
            {
                HeightRequest = 20
            };

            // position in the grid
            grid.Children.Add(rightMarginFiller, 3, 2);
            // Spans all four rows so the bar covers the box's full height; it is visible only
            // while column 1 has nonzero width.
            grid.Children.Add(boxViewLeft, 1, 0);
            Grid.SetRowSpan(boxViewLeft, 4);
            // The background and the icon share column 2 and rows 1 to 2. The icon is added second
            // so it draws on top of the circle, and both are centred across the title and detail
            // rows.
            grid.Children.Add(questionIconBackground, 2, 1);
            Grid.SetRowSpan(questionIconBackground, 2);
            grid.Children.Add(labelHelpIcon, 2, 1);
            Grid.SetRowSpan(labelHelpIcon, 2);
            grid.Children.Add(labelTitle, 3, 1);
            grid.Children.Add(labelDetail, 3, 2);
            // Start alignment keeps the link icon at the top of the detail row, beside the first
            // line of wrapped text.
            grid.Children.Add(labelLinkOut, 4, 2);

            // The recognizer is attached to the whole grid, so a tap anywhere in the box, margins
            // included, opens the link.
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnBoxTapped;
            grid.GestureRecognizers.Add(gestureRecognizer);

            Content = grid;
        }

        /// <summary>
        /// An async void event handler: it logs the click before building the popup, then awaits
        /// Show. The web view gets MainPage, HelpUrl and Analytics.Screen.Unknown, and the popup is
        /// titled with TitleText.
        /// </summary>
        private async void OnBoxTapped(object sender, EventArgs e)
        {
            Analytics.LogHelpBoxLinkClick(HelpUrl);

            await new WebViewPopup(
                new WebViewGeneric(MainPage, HelpUrl, Analytics.Screen.Unknown),
                TitleText
            ).Show();
        }
    }
}
