/*
 * A composite text-entry control in which a Xamarin.Forms grid layers an NControl-drawn rounded
 * background under a text entry and two FontAwesome icon labels, one for clearing the text and one
 * for toggling password masking. The colour bindable properties only invalidate the background so
 * it repaints. The two Show…Icon properties resize their icon's grid column and recompute that
 * icon's visibility. Focus and text events from the inner entry drive icon visibility and
 * background repaints, and text changes are re-raised through this control's own TextChanged
 * event. Most other public properties pass straight through to the inner entry.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NControl.Abstractions;
using NGraphics;
using Rectangle = NGraphics.Rect;

namespace Garsania.UI.Controls
{
    public class FalconEntry : NControlView
    {
        /// <summary>
        /// Read once, when the class is first used, and multiplied into the error inset so the
        /// border ring scales with screen density.
        /// </summary>
        private static readonly double density = Application.Context.Resources.DisplayMetrics.Density;
        /// <summary>
        /// Fully transparent, zero-width pen, so the rounded rectangles are drawn as fill only with
        /// no visible outline.
        /// </summary>
        private static readonly Pen invisiblePen = new Pen(Colors.Black.WithAlpha(0), 0);
        /// <summary>
        /// Width given to an icon column while its icon is enabled; a disabled icon's column is set
        /// to 0, so the star-sized entry column takes the space.
        /// </summary>
        private const int ICON_COLUMN_WIDTH = 35;

        readonly CustomEntry entry;
        readonly FontAwesomeLabel iconClearText;
        readonly FontAwesomeLabel iconViewPassword;
        readonly NControlView roundedRect;
        readonly Xamarin.Forms.Grid gridContainer;
        readonly Xamarin.Forms.ColumnDefinition columnClearText;
        readonly Xamarin.Forms.ColumnDefinition columnViewPassword;

        /// <summary>
        /// Colour changes here and in the three fill-colour properties below only trigger a
        /// background repaint; nothing is re-laid out.
        /// </summary>
        public static Xamarin.Forms.BindableProperty ErrorBorderColorProperty =
            Xamarin.Forms.BindableProperty.Create("ErrorBorderColor", typeof(Xamarin.Forms.Color), typeof(FalconEntry), Xamarin.Forms.Color.Red,
                propertyChanged: (bindable, oldValue, newValue) => { ((FalconEntry)bindable).roundedRect.Invalidate(); });
        public static Xamarin.Forms.BindableProperty ErrorFillColorProperty =
            Xamarin.Forms.BindableProperty.Create("ErrorFillColor", typeof(Xamarin.Forms.Color), typeof(FalconEntry), Xamarin.Forms.Color.White,
                propertyChanged: (bindable, oldValue, newValue) => { ((FalconEntry)bindable).roundedRect.Invalidate(); });
        /// <summary>
        /// Plain field rather than a bindable property, so assigning it does not itself call
        /// Invalidate; the background reflects it on the next repaint, such as the one after a
        /// focus change.
        /// </summary>
        public bool IsError;
        public static Xamarin.Forms.BindableProperty FocusedFillColorProperty =
            Xamarin.Forms.BindableProperty.Create("FocusedFillColor", typeof(Xamarin.Forms.Color), typeof(FalconEntry), Xamarin.Forms.Color.White,
                propertyChanged: (bindable, oldValue, newValue) => { ((FalconEntry)bindable).roundedRect.Invalidate(); });
        public static Xamarin.Forms.BindableProperty UnfocusedFillColorProperty =
            Xamarin.Forms.BindableProperty.Create("UnfocusedFillColor", typeof(Xamarin.Forms.Color), typeof(FalconEntry), Xamarin.Forms.Color.WhiteSmoke,
                propertyChanged: (bindable, oldValue, newValue) => { ((FalconEntry)bindable).roundedRect.Invalidate(); });
        /// <summary>
        /// Besides resizing the column, the clear icon is shown only when the icon is enabled, the
        /// entry is focused and the entry holds text.
        /// </summary>
        public static Xamarin.Forms.BindableProperty ShowClearTextIconProperty =
            Xamarin.Forms.BindableProperty.Create("ShowClearTextIcon", typeof(bool), typeof(FalconEntry), true,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (FalconEntry)bindable;
                    control.columnClearText.Width = ((bool)newValue) ? new Xamarin.Forms.GridLength(ICON_COLUMN_WIDTH)
                                                                     : new Xamarin.Forms.GridLength(0);
                    control.iconClearText.IsVisible = ((bool)newValue && control.entry.IsFocused && !String.IsNullOrEmpty(control.entry.Text));
                });
        /// <summary>
        /// Defaults to false; unlike the clear icon, its visibility does not depend on the entry's
        /// text, only on being enabled and focused.
        /// </summary>
        public static Xamarin.Forms.BindableProperty ShowViewPasswordIconProperty =
            Xamarin.Forms.BindableProperty.Create("ShowViewPasswordIcon", typeof(bool), typeof(FalconEntry), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (FalconEntry)bindable;
                    control.columnViewPassword.Width = ((bool)newValue) ? new Xamarin.Forms.GridLength(ICON_COLUMN_WIDTH)
                                                                        : new Xamarin.Forms.GridLength(0);
                    control.iconViewPassword.IsVisible = ((bool)newValue && control.entry.IsFocused);
                });

        /// <summary>
        /// Re-raised from the inner entry's TextChanged, after icon visibility has been updated,
        /// with the inner entry as sender.
        /// </summary>
        public event EventHandler<Xamarin.Forms.TextChangedEventArgs> TextChanged;

        public FalconEntry()
        {
            BackgroundColor = Xamarin.Forms.Color.Transparent;

            // The left margin keeps the text clear of the rounded background's edge.
            entry = new CustomEntry
            {
                AutomationId = "falconentryEntry",
                Margin = new Xamarin.Forms.Thickness(7, 0, 0, 0),
                TextColor = Xamarin.Forms.Color.Black,
                PlaceholderColor = Xamarin.Forms.Color.Silver,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            // Starts hidden; only the focus and text-changed handlers and the ShowClearTextIcon
            // callback make it visible.
            iconClearText = new FontAwesomeLabel
            {
                AutomationId = "falconentryButtonClear",
                Text = FontAwesomeLabel.FATimesCircle,
                TextColor = Xamarin.Forms.Color.Black,
                FontSize = 16,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Fill, true),
                VerticalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Fill, true),
                IsVisible = false,
            };

            iconViewPassword = new FontAwesomeLabel
            {
                AutomationId = "falconentryButtonViewPassword",
                Text = FontAwesomeLabel.FAEye,
                TextColor = Xamarin.Forms.Color.Black,
                FontSize = 16,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Fill, true),
                VerticalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Fill, true),
                IsVisible = false,
            };

            // The background is an NControlView whose drawing is delegated to
            // RoundedRectDrawingFunction; each Invalidate call on it reruns that function.
            roundedRect = new NControlView();
            roundedRect.DrawingFunction = RoundedRectDrawingFunction;

            // These starting widths match the property defaults (clear icon on, view-password icon
            // off), because the propertyChanged callbacks run only when a value actually changes.
            columnClearText = new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(ICON_COLUMN_WIDTH) };
            columnViewPassword = new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(0) };
            gridContainer = new Xamarin.Forms.Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) },
                    columnClearText,
                    columnViewPassword
                }
            };
            // Added first and spanning all three columns, so it sits beneath the entry and icons
            // added afterwards and fills the control's full width.
            gridContainer.Children.Add(roundedRect);
            Xamarin.Forms.Grid.SetColumnSpan(roundedRect, 3);
            // Arguments are column then row: entry in the star column, then the clear and
            // view-password icons in the two fixed-width columns.
            gridContainer.Children.Add(entry, 0, 0);
            gridContainer.Children.Add(iconClearText, 1, 0);
            gridContainer.Children.Add(iconViewPassword, 2, 0);

            Content = gridContainer;

            // Both events share one handler, which branches on FocusEventArgs.IsFocused.
            entry.Focused += OnEntryFocusChanged;
            entry.Unfocused += OnEntryFocusChanged;
            entry.TextChanged += OnEntryTextChanged;

            // Labels have no click event, so taps are caught with gesture recognizers.
            var tgrClear = new Xamarin.Forms.TapGestureRecognizer();
            tgrClear.Tapped += OnClearTextClick;
            iconClearText.GestureRecognizers.Add(tgrClear);

            var tgrVisibility = new Xamarin.Forms.TapGestureRecognizer();
            tgrVisibility.Tapped += OnViewPasswordClick;
            iconViewPassword.GestureRecognizers.Add(tgrVisibility);
        }

        /// <summary>
        /// Fill precedence is error, then focused, then unfocused. In the error state the full
        /// rectangle is painted in ErrorBorderColor and a smaller inset rectangle in ErrorFillColor
        /// is painted over it, leaving a ring of border colour.
        /// </summary>
        private void RoundedRectDrawingFunction(ICanvas canvas, Rectangle rect)
        {
            NGraphics.Color fillColor;
            // Each branch copies the Xamarin.Forms colour's R, G, B and A components into an
            // NGraphics colour for the canvas.
            if (IsError)
                fillColor = new NGraphics.Color(ErrorBorderColor.R, ErrorBorderColor.G, ErrorBorderColor.B, ErrorBorderColor.A);
            else if (entry.IsFocused)
                fillColor = new NGraphics.Color(FocusedFillColor.R, FocusedFillColor.G, FocusedFillColor.B, FocusedFillColor.A);
            else
                fillColor = new NGraphics.Color(UnfocusedFillColor.R, UnfocusedFillColor.G, UnfocusedFillColor.B, UnfocusedFillColor.A);

            var fillBrush = new SolidBrush(fillColor);
            RoundedBorderButtonBase.DrawRoundedRectangle(canvas, rect, fillBrush, invisiblePen, 3);

            if (IsError)
            {
                var errFillBrush = new SolidBrush(new NGraphics.Color(ErrorFillColor.R, ErrorFillColor.G, ErrorFillColor.B, ErrorFillColor.A));
                // Example: with density 2.0 the inset is 2, so a 100×40 rectangle at (0,0) gets an
                // inner 96×36 rectangle at (2,2), leaving a 2-pixel border on every side.
                var errInset = density * 1;
                var errRect = new Rectangle(rect.X + errInset, rect.Y + errInset, rect.Width - errInset * 2, rect.Height - errInset * 2);
                RoundedBorderButtonBase.DrawRoundedRectangle(canvas, errRect, errFillBrush, invisiblePen, 3);
            }
        }

        /// <summary>
        /// On focus, the clear icon appears only if enabled and there is text, and the
        /// view-password icon whenever enabled. On blur both are hidden. The background is then
        /// invalidated so its fill switches between the focused and unfocused colours.
        /// </summary>
        private void OnEntryFocusChanged(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                iconClearText.IsVisible = (ShowClearTextIcon && !String.IsNullOrEmpty(entry.Text));
                iconViewPassword.IsVisible = ShowViewPasswordIcon;
            }
            else
            {
                iconClearText.IsVisible = false;
                iconViewPassword.IsVisible = false;
            }
            roundedRect.Invalidate();
        }

        private void OnEntryTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Uses the new text from the event arguments, so clearing the text hides the clear
            // icon while the entry is still focused.
            iconClearText.IsVisible = (ShowClearTextIcon && entry.IsFocused && !String.IsNullOrEmpty(e.NewTextValue));
            TextChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Starts the work on the thread pool, waits 100 ms, then marshals the Focus call back to
        /// the UI thread. It returns true at once, before focus is attempted, so the result says
        /// nothing about whether focus succeeded.
        /// </summary>
        private bool FocusEntry()
        {
            Task.Run(async () =>
            {
                await Task.Delay(100);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => entry.Focus());
            });
            return true;
        }

        private void OnClearTextClick(object sender, EventArgs e)
        {
            // Setting empty text raises the entry's TextChanged, which hides the clear icon
            // through OnEntryTextChanged and is forwarded to subscribers.
            entry.Text = "";
            FocusEntry();
        }

        /// <summary>
        /// Flips masking and swaps the glyph: the slashed eye is shown while text is visible, and
        /// the plain eye while it is masked. The entry is then refocused after the tap.
        /// </summary>
        private void OnViewPasswordClick(object sender, EventArgs e)
        {
            if (IsPassword)
            {
                IsPassword = false;
                iconViewPassword.Text = FontAwesomeLabel.FAEyeSlash;
            }
            else
            {
                IsPassword = true;
                iconViewPassword.Text = FontAwesomeLabel.FAEye;
            }
            FocusEntry();
        }

        /// <summary>
        /// Hides the base Focus so callers get the delayed main-thread focus of FocusEntry; the
        /// true it returns is not a focus result.
        /// </summary>
        public new bool Focus() => FocusEntry();

        public Xamarin.Forms.Color ErrorBorderColor
        {
            get { return (Xamarin.Forms.Color)GetValue(ErrorBorderColorProperty); }
            set { SetValue(ErrorBorderColorProperty, value); }
        }
        public Xamarin.Forms.Color ErrorFillColor
        {
            get { return (Xamarin.Forms.Color)GetValue(ErrorFillColorProperty); }
            set { SetValue(ErrorFillColorProperty, value); }
        }
        public Xamarin.Forms.Color FocusedFillColor
        {
            get { return (Xamarin.Forms.Color)GetValue(FocusedFillColorProperty); }
            set { SetValue(FocusedFillColorProperty, value); }
        }
        public Xamarin.Forms.Color UnfocusedFillColor
        {
            get { return (Xamarin.Forms.Color)GetValue(UnfocusedFillColorProperty); }
            set { SetValue(UnfocusedFillColorProperty, value); }
        }
        public Xamarin.Forms.Color TextColor
        {
            get { return entry.TextColor; }
            set { entry.TextColor = value; }
        }
        public Xamarin.Forms.Color PlaceholderTextColor
        {
            get { return entry.PlaceholderColor; }
            set { entry.PlaceholderColor = value; }
        }
        /// <summary>
        /// The getter reads only the clear icon's colour, while the setter applies the same colour
        /// to both icons.
        /// </summary>
        public Xamarin.Forms.Color ButtonIconColor
        {
            get { return iconClearText.TextColor; }
            set { iconClearText.TextColor = value; iconViewPassword.TextColor = value; }
        }
        /// <summary>
        /// Toggled by OnViewPasswordClick; setting it directly does not update the eye glyph.
        /// </summary>
        public bool IsPassword
        {
            get { return entry.IsPassword; }
            set { entry.IsPassword = value; }
        }
        public string Text
        {
            get { return entry.Text; }
            set { entry.Text = value; }
        }
        public string PlaceholderText
        {
            get { return entry.Placeholder; }
            set { entry.Placeholder = value; }
        }
        public Xamarin.Forms.Keyboard TextKeyboard
        {
            get { return entry.Keyboard; }
            set { entry.Keyboard = value; }
        }
        public Xamarin.Forms.ReturnType TextDoneButton
        {
            get { return entry.ReturnType; }
            set { entry.ReturnType = value; }
        }
        /// <summary>
        /// Bound to the inner entry's ReturnCommand, which runs when the keyboard's return key
        /// completes input.
        /// </summary>
        public ICommand TextDoneAction
        {
            get { return entry.ReturnCommand; }
            set { entry.ReturnCommand = value; }
        }
        /// <summary>
        /// Setting this goes through the bindable property, so its callback resizes the clear-icon
        /// column and updates visibility.
        /// </summary>
        public bool ShowClearTextIcon
        {
            get { return (bool)GetValue(ShowClearTextIconProperty); }
            set { SetValue(ShowClearTextIconProperty, value); }
        }
        public bool ShowViewPasswordIcon
        {
            get { return (bool)GetValue(ShowViewPasswordIconProperty); }
            set { SetValue(ShowViewPasswordIconProperty, value); }
        }
    }
}
