/*
 * Builds a popup where the user picks, for each category in Factory.CategoryUI.Items, a default
 * variant, condition and language for list entries. The constructor lays out a three-row grid: a
 * zero-height top row, a 44-unit header with close, title and reset, and a scrolling body. The
 * body gets one accordion per category, each holding three labelled pickers seeded from that
 * category's entry in Settings.ListEntryOptions. Each picker writes its choice straight back into
 * Settings and saves. The three dictionaries keep the pickers by category id so OnResetClick can
 * load defaults and push them into every picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;
using Factory = FalconDB.ViewModel.Factory;

namespace FalconUI.UI.Popup
{
    public class ListEntryOptionsPopup : CloseablePopup
    {
        /// <summary>
        /// Variant picker per category id, filled in the constructor loop and walked by
        /// OnResetClick; category ids must be unique or Dictionary.Add throws.
        /// </summary>
        private Dictionary<int, CustomPicker> variantPickers;

        /// <summary>
        /// Condition picker per category id, kept for the same reset pass as the variant pickers.
        /// </summary>
        private Dictionary<int, CustomPicker> conditionPickers;

        /// <summary>
        /// Language picker per category id, kept for the same reset pass as the variant pickers.
        /// </summary>
        private Dictionary<int, CustomPicker> languagePickers;

        public ListEntryOptionsPopup()
        {
            // The dictionaries must exist before the category loop below adds to them.
            variantPickers = new Dictionary<int, CustomPicker>();
            conditionPickers = new Dictionary<int, CustomPicker>();
            languagePickers = new Dictionary<int, CustomPicker>();

            // The close command awaits Close(true) inside an async lambda, so the command itself
            // returns before the popup has finished closing.
            var closeButton = new RoundedOutlineButton
            {
                AutomationId = "entryoptionsButtonDone",
                LabelHorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                TextColor = Color.White,
                Text = FontAwesomeLabel.FATimes,
                UseSolidFont = false,
                FontSize = 18,
                Command = new Command(async () => { await Close(true); })
            };

            var label = new Label
            {
                AutomationId = "entryoptionsLabelTitle",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "List Entry Options",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };

            // Reset runs OnResetClick synchronously on the UI thread.
            var resetButton = new RoundedOutlineButton
            {
                AutomationId = "entryoptionsButtonReset",
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                TextColor = Color.White,
                Text = "Reset",
                FontSize = 16,
                Command = new Command(() => { OnResetClick(); })
            };

            // Placed at row 0 and spanning both top rows and all three columns (see below), so it
            // forms the header background behind the buttons and title.
            BoxView boxHeaderShadow = new BoxView
            {
                Color = (Color) Application.Current.Resources["TCGblack"]
            };

            var stackOptions = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var optionsScrollView = new ScrollView {Content = stackOptions};

            // A zero-height first row, so only the header and the star-sized body take space.
            RowDefinition row0 = new RowDefinition() {Height = new GridLength(0)};

            // Two fixed 65-unit side columns around a star column keep the title centred between
            // the close and reset buttons.
            var grid = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = (Color) Application.Current.Resources["TCGdarkerGrey"],
                RowDefinitions =
                {
                    row0,
                    new RowDefinition() {Height = new GridLength(44)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() {Width = new GridLength(65)},
                    new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition() {Width = new GridLength(65)}
                }
            };

            grid.Children.Add(boxHeaderShadow, 0, 0);
            Grid.SetColumnSpan(boxHeaderShadow, 3);
            Grid.SetRowSpan(boxHeaderShadow, 2);
            grid.Children.Add(closeButton, 0, 1);
            grid.Children.Add(label, 1, 1);
            grid.Children.Add(resetButton, 2, 1);
            // The scroll view fills the star row across all three columns.
            grid.Children.Add(optionsScrollView, 0, 2);
            Grid.SetColumnSpan(optionsScrollView, 3);

            //one accordion view for every game, with a selector for printing, condition, and language preferences for list entries.
            //also, display the active game entry options on the accordions' subheader

            foreach (Category game in Factory.CategoryUI.Items)
            {
                // First throws if Settings.ListEntryOptions has no entry for this category, so
                // every listed category needs a saved options entry.
                CategoryEntryOptions entryOptions =
                    Settings.ListEntryOptions.First(e => e.CategoryId == game.Id);

                var labelPrinting =
                    CreatePickerLabel("Printing", "entryoptionsLabelPrinting" + game.GameAbbreviation);
                // The callback looks the entry up again instead of reusing entryOptions, because
                // OnResetClick swaps in a new list and a captured entry would then point into the
                // old one; the cast requires the items source to hold ProductVariant objects.
                var pickerPrinting = CreatePicker(Factory.VariantUI.GetForCategory(game.Id),
                    Factory.VariantUI.Get(entryOptions.DefaultVariantId), "entryoptionsPickerPrinting" + game.GameAbbreviation,
                    selectedItem => { Settings.ListEntryOptions.First(e => e.CategoryId == game.Id).DefaultVariantId = ((ProductVariant)selectedItem).Id; Settings.SaveListEntryOptions(); });
                variantPickers.Add(game.Id, pickerPrinting);

                var labelCondition =
                    CreatePickerLabel("Condition", "entryoptionsLabelCondition" + game.GameAbbreviation);
                var pickerCondition = CreatePicker(Factory.ConditionUI.GetForCategory(game.Id),
                        Factory.ConditionUI.Get(entryOptions.DefaultConditionId), "entryoptionsPickerCondition" + game.GameAbbreviation,
                        selectedItem => { Settings.ListEntryOptions.First(e => e.CategoryId == game.Id).DefaultConditionId = ((ProductCondition)selectedItem).Id; Settings.SaveListEntryOptions(); });
                conditionPickers.Add(game.Id, pickerCondition);

                var labelLanguage =
                    CreatePickerLabel("Language", "entryoptionsLabelLanguage" + game.GameAbbreviation);
                var pickerLanguage = CreatePicker(Factory.LanguageUI.GetForCategory(game.Id),
                    Factory.LanguageUI.Get(entryOptions.DefaultLanguageId), "entryoptionsPickerLanguage" + game.GameAbbreviation,
                    selectedItem => { Settings.ListEntryOptions.First(e => e.CategoryId == game.Id).DefaultLanguageId = ((ProductLanguage)selectedItem).Id; Settings.SaveListEntryOptions(); });
                languagePickers.Add(game.Id, pickerLanguage);

                // Bottom padding of 10 separates the last picker from the accordion edge.
                var gameOptionStack = new StackLayout() {Padding = new Thickness(0, 0, 0, 10), Orientation = StackOrientation.Vertical };
                gameOptionStack.Children.Add(labelPrinting);
                gameOptionStack.Children.Add(pickerPrinting);
                gameOptionStack.Children.Add(labelCondition);
                gameOptionStack.Children.Add(pickerCondition);
                gameOptionStack.Children.Add(labelLanguage);
                gameOptionStack.Children.Add(pickerLanguage);

                var containerAccordion = new AccordionView()
                {
                    AutomationId = "entryoptionsAccordion" + game.GameAbbreviation,
                    Padding = new Thickness(10, 10, 10, 10),
                    BackgroundColor = (Color)Application.Current.Resources["TCGdarkerGrey"],
                    TitleText = game.GameName,
                    TitleColor = Color.White,
                    ChevronColor = Color.White,
                    SubtitleColor = (Color)Application.Current.Resources["TCGmediumLightGrey"],
                    ExpandedContent = gameOptionStack
                };

                // Reads the saved options at collapse time, so the subtitle reflects picks made
                // while expanded; with names A, B and C it becomes "A, B, C".
                containerAccordion.Collapsed += (sender, e) =>
                {
                    //fancy printing, condition, language label
                    var savedOptions = Settings.ListEntryOptions.First(en => en.CategoryId == game.Id);
                    string subtitleText = Factory.VariantUI.Get(savedOptions.DefaultVariantId).Name;
                    subtitleText += ", ";
                    subtitleText += Factory.ConditionUI.Get(savedOptions.DefaultConditionId).Name;
                    subtitleText += ", ";
                    subtitleText += Factory.LanguageUI.Get(savedOptions.DefaultLanguageId).Name;
                    containerAccordion.SubtitleText = subtitleText;
                    //gray to emphasize the active options
                    containerAccordion.BackgroundColor = (Color) Application.Current.Resources["TCGdarkGrey"];
                };
                // Restores the same darker grey the accordion was created with.
                containerAccordion.Expanded += (sender, e) =>
                {
                    //no preferences to display when expanded
                    containerAccordion.SubtitleText = string.Empty;
                    containerAccordion.BackgroundColor = (Color) Application.Current.Resources["TCGdarkerGrey"];
                };

                stackOptions.Children.Add(containerAccordion);

                // A one-unit black line drawn after every accordion, including the last.
                var seperatorMenu = new BoxView
                {
                    Color = (Color)Application.Current.Resources["TCGblack"],
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                    HeightRequest = 1
                };
                stackOptions.Children.Add(seperatorMenu);
            }

            Content = grid;

            // Recorded once per popup construction, not each time it is shown.
            Analytics.ScreenChange(Analytics.Screen.ListEntryOptions);
        }

        /// <summary>
        /// Small grey caption with a 10-unit top margin that spaces each label from the picker
        /// above it.
        /// </summary>
        private Label CreatePickerLabel(string labelText, string automationId)
        {
            return new Label
            {
                AutomationId = automationId,
                Margin = new Thickness(0, 10, 0, 0),
                Text = labelText,
                TextColor = (Color)Application.Current.Resources["TCGmediumLightGrey"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        /// <summary>
        /// ItemsSource is assigned before SelectedItem so the selected item can be found in the
        /// list. The change handler is attached only after the initializer, so seeding the initial
        /// selection does not trigger a save.
        /// </summary>
        private CustomPicker CreatePicker(System.Collections.IList itemsSource, object selectedItem, string automationId, Action<object> onSelected)
        {
            CustomPicker picker = new CustomPicker
            {
                AutomationId = automationId,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["TCGdarkestGrey"],
                BorderColor = (Color)Application.Current.Resources["TCGlightGrey"],
                ItemsSource = itemsSource,
                SelectedItem = selectedItem
            };

            picker.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // SelectedIndex is -1 when nothing is selected, for example when the item is not
                // in the list; skipping that case keeps the callbacks from casting null and
                // reading its Id.
                if (picker.SelectedIndex >= 0)
                {
                    onSelected(picker.SelectedItem);
                }
            };

            return picker;
        }

        /// <summary>
        /// The settings list is replaced first, because picker changes below fire the selection
        /// callbacks, and those write into whatever list Settings.ListEntryOptions holds at that
        /// moment.
        /// </summary>
        private void OnResetClick()
        {
            //reset all entry preferences
            Settings.ListEntryOptions = CategoryEntryOptionsHelper.LoadFromDefault();

            //update the pickers
            foreach (var variantPicker in variantPickers)
            {
                // Each picker gets the default for the category id it was stored under; if that
                // changes its index, its callback also updates the new list and saves.
                variantPicker.Value.SelectedItem = VariantUI.GetDefaultForCategory(variantPicker.Key);
            }
            foreach (var conditionPicker in conditionPickers)
            {
                conditionPicker.Value.SelectedItem = ConditionUI.GetDefaultForCategory(conditionPicker.Key);
            }
            foreach (var languagePicker in languagePickers)
            {
                languagePicker.Value.SelectedItem = LanguageUI.GetDefaultForCategory(languagePicker.Key);
            }
            
            //save the new preferences
            Settings.SaveListEntryOptions();
        }
    }
}
