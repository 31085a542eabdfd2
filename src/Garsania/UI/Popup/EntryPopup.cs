/*
 * Modal single-line prompt: a title, a message, a text entry, and Cancel and Ok buttons. Ask
 * builds one, shows it, waits for it to close and returns the entered text, or null if the user
 * did not confirm. DidCancel starts true and only Ok can clear it, after ValidatorMethod, if set,
 * accepts the text. A rejected value keeps the popup open and moves focus back to the entry. Focus
 * is also placed in the entry shortly after the appearing animation ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Garsania.UI.Controls;
using Garsania.UI;

namespace Garsania.UI.Popup
{
    public class EntryPopup : CloseablePopup
    {
        #region Fields

        private Label titleLabel;
        private Label entryLabel;
        private Entry entry;
        private RoundedOutlineButton cancelButton;
        private RoundedOutlineButton okButton;
        
        #endregion

        #region Static methods

        /// <summary>
        /// Show returns before the user answers, so PopupClosedTask is awaited as well before the
        /// result is read. The entry keeps its text after closing, which lets EntryText be read
        /// afterwards.
        /// </summary>
        public static async Task<string> Ask(string titleText, string entryLabelText,
            string initialEntryText = "", string okButtonText = "Ok")
        {
            var entryPopup = new EntryPopup
            {
                DialogTitle = titleText,
                EntryLabel = entryLabelText,
                EntryText = initialEntryText,
                OkButtonText = okButtonText
            };

            await entryPopup.Show();
            await entryPopup.PopupClosedTask;
            // Null means cancelled; an empty string means Ok was pressed with an empty entry.
            return entryPopup.DidCancel ? null : entryPopup.EntryText;
        }

        #endregion

        #region Properties

        public string DialogTitle
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string EntryLabel
        {
            get { return entryLabel.Text; }
            set { entryLabel.Text = value; }
        }

        public string EntryText
        {
            get { return entry.Text; }
            set { entry.Text = value; }
        }

        public string OkButtonText
        {
            get { return okButton.Text; }
            set { okButton.Text = value; }
        }
        
        /// <summary>
        /// Receives the current entry text; returning false keeps the popup open. When null, any
        /// text is accepted.
        /// </summary>
        public Func<string, Task<bool>> ValidatorMethod { get; set; }

        /// <summary>
        /// True unless Ok passed validation, so any other way of closing still counts as a cancel.
        /// </summary>
        public bool DidCancel { get; private set; }

        #endregion

        #region Constructors

        public EntryPopup()
        {
            HasSystemPadding = true;
            HasKeyboardOffset = true;
            BackgroundColor = Color.FromRgba(0, 0, 0, 50);
            // Turned off so a tap outside cannot close the prompt; Cancel or Ok must be pressed.
            CloseWhenBackgroundIsClicked = false;
            DidCancel = true;

            //labels

            titleLabel = new Label
            {
                AutomationId = "entrypopupLabelTitle",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.End, false),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            entryLabel = new Label
            {
                AutomationId = "entrypopupLabelMessage",
                FontSize = 14,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            //entries

            entry = new Entry
            {
                AutomationId = "entrypopupEntryText",
                Margin = new Thickness(15, 2, 15, 8),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };

            //buttons

            cancelButton = new RoundedOutlineButton
            {
                AutomationId = "entrypopupButtonCancel",
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGsky"],
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                FontSize = 18,
                Text = "Cancel",
                Command = new Command(async () =>
                {
                    DidCancel = true;
                    await Close(true);
                })
            };

            okButton = new RoundedOutlineButton
            {
                AutomationId = "entrypopupButtonOk",
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGsky"],
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                FontSize = 18,
                Text = "Ok",
                Command = new Command(async () =>
                {
                    // The validator is awaited while the popup stays open; only on success is
                    // DidCancel cleared before Close, so Ask sees the confirmed state.
                    if (ValidatorMethod == null || await ValidatorMethod(EntryText))
                    {
                        DidCancel = false;
                        await Close(true);
                        return;
                    }

                    // Validation failed: the popup stays open and focus goes back to the entry.
                    entry.Focus();
                })
            };
            
            // buttonRowBackground fills the whole button row behind both buttons. buttonDivider
            // fills the 1-unit middle column to form a divider between Cancel and Ok.
            BoxView buttonRowBackground = new BoxView
            {
                Color = (Color)Xamarin.Forms.Application.Current.Resources["TCGnearWhite"]
            },
            buttonDivider = new BoxView
            {
                Color = (Color)Xamarin.Forms.Application.Current.Resources["TCGlightestGrey"],
            };

            // Rows are title 45, message 20, entry 60 and buttons 50. The columns are star, 1 and
            // star, so Cancel and Ok share the width evenly around the one-unit divider.
            var gridMessage = new Grid
            {
                Margin = new Thickness(50),
                BackgroundColor = Color.White,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(45) },
                    new RowDefinition{ Height = new GridLength(20) },
                    new RowDefinition{ Height = new GridLength(60) },
                    new RowDefinition{ Height = new GridLength(50)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    { titleLabel, 0, 0 },
                    { entryLabel, 0, 1 },
                    { entry, 0, 2 },
                    { buttonRowBackground, 0, 3 },
                    { cancelButton, 0, 3 },
                    { buttonDivider, 1, 3 },
                    { okButton, 2, 3 }
                }
            };
            // Everything except the buttons and divider spans all three columns.
            Grid.SetColumnSpan(titleLabel, 3);
            Grid.SetColumnSpan(entryLabel, 3);
            Grid.SetColumnSpan(entry, 3);
            Grid.SetColumnSpan(buttonRowBackground, 3);

            Content = gridMessage;
        }

        #endregion

        #region Overrides

        protected override void OnAppearingAnimationEnd()
        {
            // Runs off the UI thread: after a 100 ms delay, Focus is queued back to the main
            // thread, as UI calls must run there.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                Device.BeginInvokeOnMainThread(() =>
                {
                    entry.Focus();
                });
            });

            base.OnAppearingAnimationEnd();
        }

        #endregion
    }
}
