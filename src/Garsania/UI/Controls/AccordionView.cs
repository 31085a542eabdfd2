/*
 * Builds a collapsible section: a tappable header with a bold title, a smaller subtitle and a
 * chevron, above a body slot that is shown or hidden. Tapping the header flips IsExpanded, whose
 * setter is the one place that changes the slot's visibility, swaps the chevron glyph and raises
 * Expanded or Collapsed. The other properties pass straight through to the inner labels and slot,
 * so callers set text, colours and the body without touching child controls.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    public class AccordionView : ContentView
    {
        /// <summary>
        /// Starts true to match what the constructor builds: body visible and chevron pointing up.
        /// </summary>
        private bool _isExpanded = true;
        private readonly Label _title;
        private readonly Label _subtitle;
        private readonly FontAwesomeLabel _chevron;
        /// <summary>
        /// Wrapper around the caller's body view; visibility is set on this wrapper, so
        /// ExpandedContent can be replaced without losing the collapsed state.
        /// </summary>
        private readonly ContentView _expandedContent;

        public AccordionView()
        {
            _title = new Label
            {
                AutomationId = "accordionLabelTitle",
                Margin = new Thickness(0, 5, 0, 5),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            _subtitle = new Label
            {
                AutomationId = "accordionLabelSubtitle",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            
            _chevron = new FontAwesomeLabel
            {
                AutomationId = "accordionLabelChevron",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = FontAwesomeLabel.FAChevronUp
            };

            _expandedContent = new ContentView
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };

            // Star-width column for title and subtitle, fixed 25-unit column for the chevron.
            var titleContainer = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}, 
                    new ColumnDefinition {Width = new GridLength(25)}
                }
            };
            titleContainer.Children.Add(_title, 0, 0);
            titleContainer.Children.Add(_subtitle, 0, 1);
            titleContainer.Children.Add(_chevron, 1, 0);
            // Spanning both rows centres the chevron beside title and subtitle together, not only
            // the title.
            Grid.SetRowSpan(_chevron, 2);
            
            // Attached to the header grid only, so taps inside the body never toggle the section.
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += (s, e) =>
            {
                IsExpanded = !IsExpanded;
            };
            titleContainer.GestureRecognizers.Add(titleTap);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    titleContainer,
                    _expandedContent
                }
            };
        }

        public event EventHandler<EventArgs> Collapsed;
        public event EventHandler<EventArgs> Expanded;

        /// <summary>
        /// Plain property rather than a bindable one, so it cannot be a binding target; it changes
        /// from code or the header tap.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Acts only on a real change, so assigning the current value neither touches the
                // UI nor raises an event.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    // The field, visibility and glyph are all updated before the event fires, so
                    // handlers see the new state.
                    if (_isExpanded)
                    {
                        _expandedContent.IsVisible = true;
                        _chevron.Text = FontAwesomeLabel.FAChevronUp;
                        Expanded?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        _expandedContent.IsVisible = false;
                        _chevron.Text = FontAwesomeLabel.FAChevronDown;
                        Collapsed?.Invoke(this, new EventArgs());
                    }
                }
            }
        }

        public string TitleText
        {
            get => _title.Text;
            set => _title.Text = value;
        }

        public string SubtitleText
        {
            get => _subtitle.Text;
            set => _subtitle.Text = value;
        }

        public View ExpandedContent
        {
            get => _expandedContent.Content;
            set => _expandedContent.Content = value;
        }

        public Color TitleColor
        {
            get => _title.TextColor;
            set => _title.TextColor = value;
        }

        public Color SubtitleColor
        {
            get => _subtitle.TextColor;
            set => _subtitle.TextColor = value;
        }

        public Color ChevronColor
        {
            get => _chevron.TextColor;
            set => _chevron.TextColor = value;
        }
    }
}
