/*
 * Searches cards as the user types and adds a chosen result to the card list passed in by the
 * caller. Each text change goes through QueueNewTyping, which chains the search behind the one
 * already running, so searches never overlap and only the latest waiting query is run. Results are
 * pushed to the list view on the main thread. Selecting a result loads a full card with its
 * category's default options, adds it to the shared list or increments an existing entry, and then
 * plays a sound based on its price.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FalconUI.Services;
using FalconUI.Utils;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using Garsania.UI.Popup;

namespace FalconUI.UI.Popup
{
    public partial class CardSearchPopup : CloseablePopup
    {
        /// <summary>
        /// Holds only the most recent waiting search; each keystroke overwrites it, and it is
        /// cleared once a continuation starts it.
        /// </summary>
        private Func<Task> nextTypingTask;
        /// <summary>
        /// Starts as a completed task, so the first queued search is started straight away.
        /// </summary>
        private Task currentTypingTask = Task.FromResult(false);
        /// <summary>
        /// Guards both task fields, both when a search is queued and inside the continuation that
        /// starts it.
        /// </summary>
        private object typingTaskLock = new object();

        /// <summary>
        /// Owned by the caller, and changed in place when a card is added.
        /// </summary>
        private CardAssetList cardList;

        public CardSearchPopup(CardAssetList workingCardList)
        {
            this.cardList = workingCardList;

            InitializeComponent();
            HasKeyboardOffset = true;

            this.labelSearchGlass.Text = Garsania.UI.Controls.FontAwesomeLabel.FASearch;
            this.buttonClose.Text = Garsania.UI.Controls.FontAwesomeLabel.FATimes;
            // Closes every open popup, not only this one.
            this.buttonClose.Command = new Command(async () => { await CloseablePopup.CloseAll(); });
            this.buttonEntryOptions.Command = new Command(async () => { await OnButtonEntryOptionsClick(); });
            this.buttonEntryOptions.BorderWidth = 2;
            Analytics.ScreenChange(Analytics.Screen.ManualCardAdd);
        }

        protected override void OnAppearingAnimationEnd()
        {
            // Focus waits until the opening animation has ended.
            this.entrySearch.Focus();
            base.OnAppearingAnimationEnd();
        }

        public async Task OnButtonEntryOptionsClick()
        {
            var entryOptionsPopup = new Popup.ListEntryOptionsPopup();
            await entryOptionsPopup.Show();
            await entryOptionsPopup.PopupClosedTask;
            // Reports this screen again once the options popup has closed.
            Analytics.ScreenChange(Analytics.Screen.ManualCardAdd);
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            QueueNewTyping(async () =>
            {
                // A blank or whitespace query still produces an empty list, which clears the shown
                // results.
                var cardSearchList = new CardAssetList();
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    var results = await CardInfoBuilder.LoadSearchResults(e.NewTextValue);
                    if (results != null && results.Count > 0)
                    {
                        foreach (CardAsset searchResult in results)
                        {
                            cardSearchList.Add(searchResult);
                        }
                    }
                }

                // The search runs through Task.Run off the main thread, so the list view update is
                // sent back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    listviewSearchResults.CardList = cardSearchList;
                });
            });
        }

        /// <summary>
        /// Queues a search for when previous search completes. If there is already a search queued, removes the old 
        /// queued search and replaces it with the new one. This can occur if the user types more than one letter 
        /// between searches.
        /// </summary>
        private void QueueNewTyping(Func<Task> action)
        {
            // For example, if "a", "ab" and "abc" are typed while the search for "a" is running,
            // each call adds a continuation to that task, and the first one to run starts "abc".
            lock (typingTaskLock)
            {
                this.nextTypingTask = action;
                this.currentTypingTask.ContinueWith(t =>
                {
                    lock (typingTaskLock)
                    {
                        // A later continuation on the same task finds nextTypingTask already
                        // taken, and leaves the running search as it is.
                        if (this.nextTypingTask != null)
                            this.currentTypingTask = Task.Run(this.nextTypingTask);
                        this.nextTypingTask = null;
                    }
                });
            }
        }

        private async void OnCardResultSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var card = (CardAsset)e.SelectedItem;
            if (card != null)
            {
                await ToastPopup.ShowToast("Adding " + card.MelrorenName + " to the list...", 1000);
                // First needs an options entry whose CategoryId matches the card's category.
                CategoryEntryOptions options = Settings.ListEntryOptions.First(entry => entry.CategoryId == card.CategoryId);
                var newCardAsset = await CardAssetBuilder.LoadFromPrinting(card.PrintingId, options.DefaultVariantId, options.DefaultConditionId, options.DefaultLanguageId);
                if (newCardAsset != null)
                {
                    Analytics.LogCardEvent(Analytics.Event.CardAddedManually, Analytics.Screen.ManualCardAdd, card.MelrorenName, card.Category.GameAbbreviation);
                    var addedCardAsset = cardList.AddOrIncrementCard(newCardAsset);
                    // If the returned asset is the one just loaded, it is treated as new and its
                    // price is fetched first; otherwise the returned entry's stored price is used.
                    if (addedCardAsset == newCardAsset)
                    {
                        // This continuation is not awaited, so the sound plays whenever the fetch
                        // finishes.
                        PricingService.FetchPriceForCard(addedCardAsset, true).ContinueWith(priceTask =>
                        {
                            if (priceTask != null && priceTask.Result != null)
                            {
                                Sound.PlayForPrice(priceTask.Result.Price);
                            }
                        });
                    }
                    else
                    {
                        Sound.PlayForPrice(addedCardAsset.Price);
                    }
                }
            }
        }
    }
}
