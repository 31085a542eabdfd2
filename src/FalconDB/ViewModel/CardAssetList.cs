using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using FalconDB;
using FalconDB.ViewModel.Factory;
using Newtonsoft.Json;
using System.Linq;
using NLog;
using SQLite;
using Garsania.Utils;

namespace FalconDB.ViewModel
{
    //This is a wrapper for ObservableCollection<CardAsset>, which raises a special event whenever
    //cards are added or altered in ways that would make the card entry stale.
    public class CardAssetList : ObservableCollection<CardAsset>
    {
        /// <summary>
        /// Raised after every collection change and after any Quantity or Price change, so
        /// subscribers can read TotalCards and TotalPrice at that point.
        /// </summary>
        public event EventHandler<EventArgs> TotalChanged;
        //This event fires only when AddOrIncrement is used and it either newly adds a card or affects an existing one
        public event EventHandler<CardAssetEventArgs> CardAddedOrIncremented;
        public event EventHandler<CardAssetEventArgs> CardPropertyChanged;
        /// <summary>
        /// Running totals. Add and Remove adjust them by the changed cards; Reset, other actions
        /// and card property changes recompute them over the whole list.
        /// </summary>
        public int TotalCards { get; private set; } = 0;
        public double TotalPrice { get; private set; } = 0.0;

        //This marks whether all of the cards in the list have the same game.
        private bool homogeneousGameList = true;

        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Without this handler, added cards would not be watched and the totals would not follow
        /// collection changes.
        /// </summary>
        public CardAssetList() : base()
        {
            this.CollectionChanged += Handle_CollectionChanged;
        }

        //Initialize exactly like other observable collections, but calculate summary statistics as well
        public CardAssetList(IEnumerable<CardAsset> list)
        {
            // LoadFrom attaches Handle_CollectionChanged when it finishes, so a list built here
            // also tracks later changes.
            LoadFrom(list);
        }

        //Like the constructor, but can be called after construction
        protected void LoadFrom(IEnumerable<CardAsset> list)
        {
            //Turn off event response while we're adding all these cards
            this.CollectionChanged -= Handle_CollectionChanged;

            // With the handler detached, each card is wired and counted by hand here. Otherwise
            // every Add would rerun the homogeneity check and fire TotalChanged once per card.
            foreach (CardAsset card in list)
            {
                this.Add(card);
                // This mirrors what Handle_CollectionChanged does for new items. ClearList undoes
                // it.
                card.PropertyChanged += Card_PropertyChanged;
                TotalCards += card.Quantity;
                TotalPrice += card.PriceAtQuantity;
            }

            //Do homogeneity calc once at the end rather than as each card is added
            UpdateListHomogeneity();

            this.CollectionChanged += Handle_CollectionChanged;

            //Fire event with new totals
            FireTotalChanged();
        }

        /// <summary>
        /// Subscriptions are updated before the totals, so a card added here is already watched
        /// when its totals are counted.
        /// </summary>
        private void Handle_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Stop watching any card entry that was removed as a result of this action
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= Card_PropertyChanged;
                }
            }

            //Watch for property changes on any card entry that was added as a result of this action
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged newItem in e.NewItems)
                {
                    newItem.PropertyChanged += Card_PropertyChanged;
                }
            }

            // Replace and Move fall through to the default branch, which recomputes everything.
            switch (e.Action)
            {
                //if the add changes anything, update the totals and fire events
                case NotifyCollectionChangedAction.Add:
                    // UpdateGameNameInDetail uses the homogeneity from before this add. If the add
                    // flips it, UpdateListHomogeneity below rewrites the detail of every card.
                    foreach (CardAsset newCard in e.NewItems)
                    {
                        TotalCards += newCard.Quantity;
                        TotalPrice += newCard.PriceAtQuantity;
                        //if this list is not homogeneous, show the game name in the card detail
                        newCard.UpdateGameNameInDetail(!homogeneousGameList);
                    }
                    //if the list is homogeneous, see whether this this create a non-homogeneous list
                    if (this.homogeneousGameList)
                    {
                        // Adding can only break homogeneity, so the scan runs only while the list
                        // is still homogeneous.
                        UpdateListHomogeneity();
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CardAsset oldCard in e.OldItems)
                    {
                        TotalCards -= oldCard.Quantity;
                        TotalPrice -= oldCard.PriceAtQuantity;
                    }
                    //if the list is non-homogeneous, see whether this fixes it
                    if (!this.homogeneousGameList)
                    {
                        // Removing can only restore homogeneity, so the scan runs only while the
                        // list is mixed.
                        UpdateListHomogeneity();
                    }
                    break;
                // Clear raises Reset with no OldItems, so the cleared cards are not unsubscribed
                // here. ClearList unsubscribes them before clearing.
                case NotifyCollectionChangedAction.Reset:
                default:
                    //Recalc the totals from scratch
                    TotalCards = 0;
                    TotalPrice = 0.0;
                    foreach (CardAsset card in this)
                    {
                        TotalCards += card.Quantity;
                        TotalPrice += card.PriceAtQuantity;
                    }
                    UpdateListHomogeneity();
                    break;
            }

            FireTotalChanged();
        }

        /// <summary>
        /// An empty property name means that every property changed, so the totals are refreshed
        /// then too.
        /// </summary>
        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CardAsset card = sender as CardAsset;
            if (card != null)
            {
                //update the totals whenever a quantity or price is changed
                if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Quantity" || e.PropertyName == "Price")
                {
                    // The event args carry no old value, so the totals are rebuilt from every card
                    // instead of adjusted by a difference.
                    TotalCards = 0;
                    TotalPrice = 0.0;
                    foreach (CardAsset refreshCard in this)
                    {
                        TotalCards += refreshCard.Quantity;
                        TotalPrice += refreshCard.PriceAtQuantity;
                    }

                    FireTotalChanged();
                }

                //fire the custom event rather than silently forwarding property changed events
                CardPropertyChanged?.Invoke(this, new CardAssetEventArgs(card, e.PropertyName));
            }
            else
            {
                Logging.ReportError(Log, "A null card property was changed.", new Dictionary<string, string> {
                    { "property", e.PropertyName }
                });
            }
        }

        //Calculate whether this lists contains cards which are only one set of games
        private void UpdateListHomogeneity()
        {
            // The previous value is kept so that detail strings are rewritten only when
            // homogeneity actually flips.
            bool previousHomogeneity = homogeneousGameList;
            homogeneousGameList = true;

            // An empty list counts as homogeneous, and no detail strings are touched.
            if (this.Count > 0)
            {
                // Every card is compared with the first card's category. For example, categories
                // 1, 1, 2 make the list non-homogeneous.
                int seedGame = this[0].CategoryId;

                //iterate over all the cards and see if they're all the same game
                foreach (CardAsset card in this)
                {
                    if (card.CategoryId != seedGame)
                    {
                        homogeneousGameList = false;
                        break;
                    }
                }

                //if the homogeneity has changed, update the detail strings
                if (homogeneousGameList != previousHomogeneity)
                {
                    foreach (CardAsset card in this)
                    {
                        card.UpdateGameNameInDetail(!homogeneousGameList);
                    }
                }
            }
        }

        //Adds a card to a list, or just increments its quantity if a card with the same condition is already in the list.
        public CardAsset AddOrIncrementCard(CardAsset card)
        {
            // Stays null only when a null card is passed in.
            CardAsset existingCard = null;

            if (card != null)
            {
                //see if there's an existing card already in the list with the same product condition
                existingCard = this.LastOrDefault(c => c.ProductConditionId == card.ProductConditionId);

                //if not, add this new one
                if (existingCard == null)
                {
                    //If we're supposed to be providing detail to differentiate cards, make sure the new card has all the details
                    card.UpdateGameNameInDetail(!homogeneousGameList);

                    //Add the card
                    Add(card);
                    // The instance that is now in the list is returned, so callers edit that
                    // object.
                    existingCard = card;
                }
                else
                {
                    //if so, increment its count
                    existingCard.Quantity++;
                }

                // Fired on both paths. On a new add, CollectionChanged and TotalChanged have
                // already fired by this point.
                CardAddedOrIncremented?.Invoke(this, new CardAssetEventArgs(existingCard));
            }
            else
            {
                Logging.ReportError(Log, "Attempted to add a null card.");
            }

            return existingCard;
        }

        /// <summary>
        /// Handlers are detached first because the Reset raised by Clear carries no OldItems.
        /// </summary>
        public void ClearList()
        {
            //Stop watching this card's property changes
            foreach (CardAsset card in this)
            {
                card.PropertyChanged -= Card_PropertyChanged;
            }

            // Raises Reset, which recomputes the totals to zero and fires TotalChanged.
            Clear();
        }

        protected void FireTotalChanged()
        {
            TotalChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// OrderBy and OrderByDescending are stable, so cards with equal keys keep their current
        /// relative order.
        /// </summary>
        public virtual void Sort(Func<CardAsset, string> orderBy, bool ascending)
        {
            //Get the ordered list, and reload it in the new order
            List<CardAsset> orderedList =
                ascending
                ? this.OrderBy(orderBy).ToList()
                : this.OrderByDescending(orderBy).ToList();

            //Remove all the current cards and add the new ones instead
            UpdateWithSortedList(orderedList);
        }

        public virtual void Sort(Func<CardAsset, double> orderBy, bool ascending)
        {
            //Get the ordered list, and reload it in the new order
            List<CardAsset> orderedList =
                ascending
                ? this.OrderBy(orderBy).ToList()
                : this.OrderByDescending(orderBy).ToList();

            //Remove all the current cards and add the new ones instead
            UpdateWithSortedList(orderedList);
        }

        public virtual void ReverseList()
        {
            //Get the ordered list, and reload it in the new order
            var orderedList = this.Reverse().ToList();

            //Remove all the current cards and add the new ones instead
            UpdateWithSortedList(orderedList);
        }

        /// <summary>
        /// The same card instances are cleared and reloaded. TotalChanged fires once for the clear
        /// (zero totals) and once when LoadFrom restores them.
        /// </summary>
        private void UpdateWithSortedList(List<CardAsset> sortedList)
        {
            //Remove all the current cards and add the new ones instead
            ClearList();

            LoadFrom(sortedList);
        }
    }
}
