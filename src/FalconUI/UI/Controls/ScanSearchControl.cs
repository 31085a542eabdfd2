/*
 * Adds a search mode on top of the scanner control. Toggling it swaps the "Search" text button for
 * a dimming overlay, a text entry, a result list and a close button, and calls
 * SuspendCaptureStatus or ResumeCaptureStatus from the base control. Each text change queues a
 * search that runs off the main thread; only the newest pending query runs once the current one
 * finishes, and its results replace the list. Picking a result reloads the card from its printing
 * with the category defaults from Settings, then raises SearchItemSelected.
 */
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Controls;
using FalconUI.Utils;
using Garsania.UI.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI.Controls
{
	public class ScanSearchControl : ScannerControl
	{
        /// <summary>
        /// Carries the card reloaded by OnListCardSelected, not the list item that was tapped.
        /// </summary>
        public event EventHandler<CardAssetEventArgs> SearchItemSelected;
        public event EventHandler<EventArgs> EnteringSearchMode;
        public event EventHandler<EventArgs> ExitingSearchMode;

        BoxView searchBackgroundBox;
        CardListView listViewSearch;
        CircularButtonControl buttonSearchIcon;
        RoundedOutlineButton buttonSearch;
        FalconEntry entrySearch;
        CircularButtonControl buttonCloseSearch;

        /// <summary>
        /// Forwards to the result list, so callers can change how results are drawn.
        /// </summary>
        public CardListView.CardTemplate SearchTemplateView
        {
            get => listViewSearch.CardTemplateView;
            set => listViewSearch.CardTemplateView = value;
        }

        public ScanSearchControl() : base()
        {
            // Alpha 235 of 255 gives a nearly opaque black. Like the entry, list and close button,
            // the overlay starts hidden.
            searchBackgroundBox = new BoxView { Color = Color.FromRgba(0, 0, 0, 235), IsVisible = false };
            listViewSearch = new CardListView { AutomationId = "searchListViewResults", CardTemplateView = CardListView.CardTemplate.SearchResultsView, BackgroundColor = Color.Transparent, IsVisible = false };
            listViewSearch.CardSelected += OnListCardSelected;
            buttonSearchIcon = new CircularButtonControl { AutomationId = "searchButtonSearchIcon", HorizontalOptions = LayoutOptions.Center, FillColor = Color.Transparent, BorderColor = Color.Transparent, TextColor = Color.White, FontSize = 22, FAIcon = FontAwesomeLabel.FASearch, UseSolidFont = false, Command = new Command(() => OnSearchToggle()) };
            buttonSearch = new RoundedOutlineButton { AutomationId="searchButtonSearchText", Margin=new Thickness(0,0,60,0), HorizontalOptions=new LayoutOptions(LayoutAlignment.Fill, true), VerticalOptions=new LayoutOptions(LayoutAlignment.Fill, true), ButtonFillColor = Color.Transparent, BorderColor = Color.Transparent, TextColor = Color.White, BorderWidth = 0, Text = "Search", LabelHorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false), FontSize=18, UseSolidFont=false, CornerRadius=0, Command = new Command(() => OnSearchToggle())};
            entrySearch = new FalconEntry { AutomationId="searchEntrySearch", Margin=new Thickness(0,0,5,0), FocusedFillColor = Color.Transparent, UnfocusedFillColor = Color.Transparent, TextColor = Color.White, ButtonIconColor = Color.White, PlaceholderTextColor = (Color)Application.Current.Resources["TCGdarkGrey"], TextDoneButton = ReturnType.Search, PlaceholderText = "Enter a card name", IsVisible = false };
            entrySearch.TextChanged += OnSearchTextChanged;
            buttonCloseSearch = new CircularButtonControl { AutomationId = "searchButtonCloseSearch", HorizontalOptions = LayoutOptions.Center, FillColor = Color.Transparent, BorderColor = Color.Transparent, TextColor = Color.White, FontSize = 22, FAIcon = FontAwesomeLabel.FATimes, UseSolidFont = false, Command = new Command(() => OnSearchToggle()), IsVisible = false };

            // Grid.Children.Add takes column then row. The overlay covers columns 0–2 and rows
            // 1–3, and is added before the other search views so they draw above it.
            grid.Children.Add(searchBackgroundBox, 0, 1);
            Grid.SetRowSpan(searchBackgroundBox, 3);
            Grid.SetColumnSpan(searchBackgroundBox, 3);

            // The results fill rows 2–3, under the search bar in row 1.
            grid.Children.Add(listViewSearch, 0, 2);
            Grid.SetRowSpan(listViewSearch, 2);
            Grid.SetColumnSpan(listViewSearch, 3);

            // The icon stays visible in both modes. It and the text button both call the same
            // toggle.
            grid.Children.Add(buttonSearchIcon, 0, 1);
            grid.Children.Add(buttonSearch, 1, 1);

            // The entry shares cell (1,1) with the text button. The toggle shows exactly one of
            // the two.
            grid.Children.Add(entrySearch, 1, 1);
            Grid.SetColumnSpan(entrySearch, 2);

            // The entry spans columns 1–2, so the close button in column 2 sits over its right
            // end.
            grid.Children.Add(buttonCloseSearch, 2, 1);
        }

        /// <summary>
        /// The entry's visibility is the only mode flag. Every view's visibility is set from it, so
        /// the two branches must stay mirror images.
        /// </summary>
        void OnSearchToggle()
        {
            if (entrySearch.IsVisible)
            {
                // Subscribers are notified before any view changes or capture status resumes.
                ExitingSearchMode?.Invoke(this, new EventArgs());

                buttonSearch.IsVisible = true;
                searchBackgroundBox.IsVisible = false;
                entrySearch.IsVisible = false;
                listViewSearch.IsVisible = false;
                buttonCloseSearch.IsVisible = false;
                ResumeCaptureStatus();
            }
            else
            {
                EnteringSearchMode?.Invoke(this, new EventArgs());

                SuspendCaptureStatus();
                buttonSearch.IsVisible = false;
                searchBackgroundBox.IsVisible = true;
                entrySearch.IsVisible = true;
                listViewSearch.IsVisible = true;
                // The close button shows only while the entry is empty. OnSearchTextChanged keeps
                // to the same rule.
                buttonCloseSearch.IsVisible = string.IsNullOrEmpty(entrySearch.Text);
                // Focus is posted rather than called directly, so it runs after this handler
                // returns and the entry is already visible.
                Device.BeginInvokeOnMainThread(() => entrySearch.Focus());
            }
        }

        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            buttonCloseSearch.IsVisible = string.IsNullOrEmpty(e.NewTextValue);
            // The action captures this event's text. If it is superseded before it starts, it
            // never runs.
            QueueNewTyping(async () =>
            {
                CardAssetList cardSearchList = new CardAssetList();
                // Blank or whitespace-only text skips the lookup, so the list is cleared to an
                // empty CardAssetList. A null or empty result also leaves it empty.
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    var searchResults = await CardInfoBuilder.LoadSearchResults(e.NewTextValue);
                    if (searchResults != null && searchResults.Count > 0)
                        foreach(CardAsset card in searchResults)
                            cardSearchList.Add(card);
                }
                // The queued action runs on a pool thread via Task.Run, so the list is updated on
                // the main thread.
                Device.BeginInvokeOnMainThread(() => listViewSearch.CardList = cardSearchList);
            });
        }

        /// <summary>
        /// Holds only the latest pending search; newer text overwrites it. currentTypingTask starts
        /// completed so the first query runs at once.
        /// </summary>
        Func<Task> nextTypingTask;
        Task currentTypingTask = Task.FromResult(false);
        object typingTaskLock = new object();

        /// <summary>
        /// Each call attaches a continuation to the running search. Example: typing "a", "ab",
        /// "abc" while "a" runs attaches two continuations and leaves "abc" pending. The first
        /// continuation to fire starts "abc". The other one finds nothing pending, so "ab" is never
        /// searched.
        /// </summary>
        void QueueNewTyping(Func<Task> action)
        {
            lock (typingTaskLock)
            {
                nextTypingTask = action;
                currentTypingTask.ContinueWith((t) =>
                {
                    lock (typingTaskLock)
                    {
                        // Clearing after starting makes later continuations on the same task do
                        // nothing. The lock keeps these two steps atomic against QueueNewTyping.
                        if (nextTypingTask != null)
                            currentTypingTask = Task.Run(nextTypingTask);
                        nextTypingTask = null;
                    }
                });
            }
        }

        async void OnListCardSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CardAsset selectedCard = e.SelectedItem as CardAsset;
            if (selectedCard != null)
            {
                // First throws if Settings.ListEntryOptions has no entry for the card's category.
                // Defaults come from that category's entry.
                var categoryOptions = Settings.ListEntryOptions.First(entry => entry.CategoryId == selectedCard.CategoryId);
                CardAsset loadedCard = await CardAssetBuilder.LoadFromPrinting(selectedCard.PrintingId, categoryOptions.DefaultVariantId, categoryOptions.DefaultConditionId, categoryOptions.DefaultLanguageId);
                SearchItemSelected?.Invoke(this, new CardAssetEventArgs(loadedCard));
            }
        }
    }
}
