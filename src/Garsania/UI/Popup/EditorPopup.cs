/*
 * Full-screen editor for free text: a header row with a Done button, a centred title and a
 * character counter, and a multi-line editor filling the rest. Done and the editor's Completed
 * event both close the popup. When MaxCharacters is positive, each text change refreshes the
 * counter and cuts the text to the limit. PopupAnimationType swaps the entry animation between the
 * default scale and a horizontal slide. Once the appearing animation ends, the editor gets focus.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Animations;
using Garsania.UI.Popup;
using Garsania.UI.Controls;

namespace Garsania.UI.Popup
{
    public class EditorPopup : CloseablePopup
    {
        #region Fields

        private Label labelTitle;
        private Label labelCharacterCount;
        private Editor editor;
        /// <summary>
        /// Zero or negative means no limit and hides the counter.
        /// </summary>
        private int maxCharacters;
        private AnimationType popupAnimationType;

        public enum AnimationType
        {
            Zoom,
            SlideRight
        }

        #endregion

        #region Properties

        public string DialogTitle
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }

        public string EditorText
        {
            get { return editor.Text; }
            set { editor.Text = value; }
        }

        /// <summary>
        /// The setter refreshes at once, so text already present is cut to a new limit. Example:
        /// text "abcdefg" and MaxCharacters = 5 gives "abcde" with the counter showing "5 / 5".
        /// </summary>
        public int MaxCharacters
        {
            get { return maxCharacters; }
            set
            {
                maxCharacters = value;
                UpdateCharacterCountDisplay();
            }
        }

        public AnimationType PopupAnimationType
        {
            get { return popupAnimationType; }
            set
            {
                popupAnimationType = value;

                // Scale in and out are both 1, so the only visible motion is the move from and
                // back to the right: 250 ms in, 200 ms out.
                if (popupAnimationType == AnimationType.SlideRight)
                {
                    Animation = new ScaleAnimation(MoveAnimationOptions.Right, MoveAnimationOptions.Right)
                    {
                        ScaleIn = 1,
                        ScaleOut = 1,
                        EasingIn = Easing.CubicInOut,
                        EasingOut = Easing.CubicIn,
                        DurationIn = 250,
                        DurationOut = 200,
                    };
                }
                else
                {
                    // Plain ScaleAnimation for the Zoom choice, using its default settings.
                    Animation = new ScaleAnimation();
                }
            }
        }

        #endregion

        #region Constructors

        public EditorPopup()
        {
            BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGblack"];
            HasKeyboardOffset = true;

            //buttons

            var buttonDone = new RoundedOutlineButton
            {
                AutomationId = "editorpopupButtonDone",
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                TextColor = Color.White,
                Text = FontAwesomeLabel.FAChevronLeft + " Done",
                FontSize = 16,
                Command = new Command(async () =>
                {
                    await Close(true);
                })
            };

            //labels

            labelTitle = new Label
            {
                AutomationId = "editorpopupLabelTitle",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            labelCharacterCount = new Label
            {
                AutomationId = "editorpopupLabelCharacterCount",
                FontSize = 16,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGlightGrey"],
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
            };

            //entries

            editor = new Editor
            {
                AutomationId = "editorpopupEntryText",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                BackgroundColor = Color.White
            };
            // Every edit, including a programmatic EditorText set, refreshes the counter and
            // enforces the limit.
            editor.TextChanged += (s, e) =>
            {
                UpdateCharacterCountDisplay();
            };
            editor.Completed += async (s, e) =>
            {
                await Close(true);
            };

            // Zero-height first row, so the header sits in row 1 and the editor in row 2.
            var topRow = new RowDefinition { Height = new GridLength(0) };
            var gridMessage = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            gridMessage.RowDefinitions.Add(topRow);
            gridMessage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            gridMessage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Fixed 65 for the Done button and 100 for the counter, with the title taking the
            // middle share.
            gridMessage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
            gridMessage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridMessage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            // The title spans all three columns so it stays centred across the whole width; the
            // Done button is added after it in column 0 so it sits on top.
            gridMessage.Children.Add(labelTitle, 0, 1);
            Grid.SetColumnSpan(labelTitle, 3);

            gridMessage.Children.Add(buttonDone, 0, 1);

            gridMessage.Children.Add(labelCharacterCount, 2, 1);

            gridMessage.Children.Add(editor, 0, 2);
            Grid.SetColumnSpan(editor, 3);

            Content = gridMessage;
        }

        #endregion

        #region Overrides

        protected override void OnAppearingAnimationEnd()
        {
            // Focus is set only after the appearing animation ends, so it happens once the popup
            // is in place.
            editor.Focus();

            base.OnAppearingAnimationEnd();
        }

        #endregion

        #region Private content display methods

        private void UpdateCharacterCountDisplay()
        {
            // When there is no limit, the counter is hidden and the text is left as it is.
            if (MaxCharacters > 0)
            {
                var length = string.IsNullOrEmpty(editor.Text) ? 0 : editor.Text.Length;
                // Trimming sets Text, which raises TextChanged again and re-runs this method. This
                // pass then counts the trimmed length too, so the counter shows the limit and not
                // the overlong count.
                if (length > MaxCharacters)
                {
                    editor.Text = editor.Text.Substring(0, MaxCharacters);
                    length = MaxCharacters;
                }
                labelCharacterCount.Text = string.Format("{0} / {1}", length, MaxCharacters);
                labelCharacterCount.IsVisible = true;
            }
            else
            {
                labelCharacterCount.IsVisible = false;
            }
        }

        #endregion
    }
}
