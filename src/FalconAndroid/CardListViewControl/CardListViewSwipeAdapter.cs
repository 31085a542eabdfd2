/*
 * Binds a card list to swipeable rows of an Android ListView, and is used only with the main card
 * template. GenerateView inflates a row and wires its four swipe buttons. FillValues, called when
 * a row is bound to a position, stamps that position into each button's Tag and fills the card
 * fields through CardListViewUtils.UpdateViewWithCard. Button clicks read the Tag back and pass
 * the card at that position to the owning CardListView. A change to the list refreshes every row,
 * while a change to one card's properties redraws only that card's row, and only if it is on
 * screen.
 */
using System;
using System.Collections.Specialized;
using Android.Widget;
using Android.Views;
using FalconDB.ViewModel;
using AndroidSwipeLayout;
using Android.Content;
using Garsania.Android.Platform;
using Android.App;

namespace FalconAndroid.CardListViewControl
{
    public class CardListViewSwipeAdapter : AndroidSwipeLayout.Adapters.BaseSwipeAdapter, ICleanableListViewAdapter
    {
        private Activity activity;
        private FalconUI.UI.Controls.CardListView cardListView;
        /// <summary>
        /// Cached from the CardListView once, at construction, and never re-read afterwards. It
        /// becomes null after Dispose, which makes Count return 0.
        /// </summary>
        private CardAssetList cardList;
        private FalconUI.UI.Controls.CardListView.CardTemplate cardTemplateView;
        /// <summary>
        /// Used to map a card position to its on-screen child view in CardList_CardPropertyChanged.
        /// </summary>
        private ListView parentListView;

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        // Constructor used during CardListView construction:
        // takes a Context (typically an Activity) & a ref to the CardListView
        public CardListViewSwipeAdapter(Activity activity, FalconUI.UI.Controls.CardListView cardListView, ListView parentListView)
        {
            this.activity = activity;
            this.cardListView = cardListView;
            this.cardList = cardListView.CardList;
            this.cardTemplateView = cardListView.CardTemplateView;
            this.parentListView = parentListView;

            // Only the main template has the swipe row layout. CardListViewUtils.CreateAdapter
            // builds a different adapter for the other templates.
            if (cardTemplateView != FalconUI.UI.Controls.CardListView.CardTemplate.MainView)
            {
                throw new NotImplementedException("SwipeAdapter is only for CardTemplate.MainView!");
            }

            // Single mode lets the swipe library keep only one row open at a time.
            Mode = AndroidSwipeLayout.Util.Attributes.Mode.Single;

            // A null list is logged rather than thrown. Count then reports 0 and no events are
            // hooked.
            if (cardList != null)
            {
                cardList.CardPropertyChanged += CardList_CardPropertyChanged;
                cardList.CollectionChanged += CardList_CollectionChanged;
            }
            else
            {
                Garsania.Utils.Logging.ReportError(Log, "Attempting to instantiate CardListViewSwipeAdapter with null cardList");
            }
        }

        /// <summary>
        /// Exposes this object as the ListView adapter through ICleanableListViewAdapter.
        /// </summary>
        public Android.Widget.IListAdapter Adapter { get { return this; } }

        /// <summary>
        /// Rows are filled straight from cardList by position, so no Java item object is returned.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The position doubles as the item id, so ids shift whenever cards are inserted or
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get
            {
                if (cardList != null)
                {
                    return cardList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Inflates a new row and attaches its click handlers. The position is not used here,
        /// because the row's card index is written to the button Tags later, in FillValues.
        /// </summary>
        public override View GenerateView(int position, ViewGroup parent)
        {
            View view = null;
           
            if (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.MainView) 
            {
                view = activity.LayoutInflater.Inflate(Resource.Layout.CardCellViewMainViewSwipe, null);
            }
            else
            {
                throw new NotImplementedException("Unknown CardTemplate type!");
            }

            AndroidSwipeLayout.SwipeLayout swipeLayout = view.FindViewById<SwipeLayout>(Resource.Id.main_list_swipelayout);

            if (swipeLayout != null)
            {
                swipeLayout.SetShowMode(AndroidSwipeLayout.SwipeLayout.ShowMode.PullOut);

                // The left drag edge is bound to bottom_wrapper and the right drag edge to
                // bottom_wrapper2.
                swipeLayout.AddDrag(AndroidSwipeLayout.SwipeLayout.DragEdge.Left, swipeLayout.FindViewById(Resource.Id.bottom_wrapper));
                swipeLayout.AddDrag(AndroidSwipeLayout.SwipeLayout.DragEdge.Right, swipeLayout.FindViewById(Resource.Id.bottom_wrapper2));

                TextView button1 = swipeLayout.FindViewById<TextView>(Resource.Id.swipe_button_1);
                TextView button2 = swipeLayout.FindViewById<TextView>(Resource.Id.swipe_button_2);
                TextView button3 = swipeLayout.FindViewById<TextView>(Resource.Id.swipe_button_3);
                TextView button4 = swipeLayout.FindViewById<TextView>(Resource.Id.swipe_button_4);

                // If any button is missing, none of them get handlers, so the row still shows but
                // its swipe actions do nothing.
                if ((button1 == null) || (button2 == null) || (button3 == null) || (button4 == null))
                {
                    Garsania.Utils.Logging.ReportError(Log, "Unable to setup swipe button handlers, null component value.");
                }
                else
                {
                    button1.SetTypeface(CardListViewUtils.FontAwesome, Android.Graphics.TypefaceStyle.Normal);
                    button1.Click += Increment1_Click;

                    button2.SetTypeface(CardListViewUtils.FontAwesome, Android.Graphics.TypefaceStyle.Normal);
                    // The second button goes to Increment4_Click, not to the plain increment.
                    button2.Click += Increment4_Click;

                    button3.SetTypeface(CardListViewUtils.FontAwesome, Android.Graphics.TypefaceStyle.Normal);
                    button3.Click += Decrement_Click;

                    button4.SetTypeface(CardListViewUtils.FontAwesome, Android.Graphics.TypefaceStyle.Normal);
                    // Only the fourth button has its glyph set in code.
                    button4.Text = Garsania.UI.Controls.FontAwesomeLabel.FATrashAlt;
                    button4.Click += Delete_Click;
                }
            }
            else
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to setup swipe layout, null component value.");
            }

            return view;
        }

        /// <summary>
        /// Each click handler follows the same pattern. The Tag set in FillValues gives the row
        /// index, which is checked against the current list size so a stale index is ignored. Any
        /// exception, such as a null sender or a null Tag, is logged and swallowed.
        /// </summary>
        private void Increment1_Click(object sender, EventArgs e)
        {
            try
            {
                TextView textView = sender as TextView;
                int position = (int)textView.Tag;

                if ((position >= 0) && (position < cardList.Count))
                {
                    cardListView.HandleIncrement(cardList[position]);
                }
            }
            catch (Exception ex)
            {
                Garsania.Utils.Logging.ReportError(Log, ex, "Unable to Increment1");
            }
        }

        private void Increment4_Click(object sender, EventArgs e)
        {
            try
            {
                TextView textView = sender as TextView;
                int position = (int)textView.Tag;

                if ((position >= 0) && (position < cardList.Count))
                {
                    cardListView.HandleIncrement4(cardList[position]);
                }
            }
            catch (Exception ex)
            {
                Garsania.Utils.Logging.ReportError(Log, ex, "Unable to Increment4");
            }
        }

        private void Decrement_Click(object sender, EventArgs e)
        {
            try
            {
                TextView textView = sender as TextView;
                int position = (int)textView.Tag;

                if ((position >= 0) && (position < cardList.Count))
                {
                    // Quantity is read before HandleDecrement runs, so the check uses the count
                    // shown when the button was pressed. When that count was 1, all open rows are
                    // closed afterwards.
                    bool lastOne = (cardList[position].Quantity == 1);

                    cardListView.HandleDecrement(cardList[position]);

                    if (lastOne)
                    {
                        CloseAllItems();
                    }
                }
            }
            catch (Exception ex)
            {
                Garsania.Utils.Logging.ReportError(Log, ex, "Unable to Decrement");
            }
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            try
            {
                TextView textView = sender as TextView;
                int position = (int)textView.Tag;

                if ((position >= 0) && (position < cardList.Count))
                {
                    cardListView.HandleDelete(cardList[position]);

                    // Every open row is closed after a delete, the same as the decrement path when
                    // the count was 1.
                    CloseAllItems();
                }
            }
            catch (Exception ex)
            {
                Garsania.Utils.Logging.ReportError(Log, ex, "Unable to Delete");
            }
        }

        /// <summary>
        /// Runs when a row is bound to a position. Rewriting the Tags here is what keeps the
        /// handlers from GenerateView pointing at the card this row now shows.
        /// </summary>
        public override void FillValues(int position, View convertView)
        {
            TextView button1 = convertView.FindViewById<TextView>(Resource.Id.swipe_button_1);
            TextView button2 = convertView.FindViewById<TextView>(Resource.Id.swipe_button_2);
            TextView button3 = convertView.FindViewById<TextView>(Resource.Id.swipe_button_3);
            TextView button4 = convertView.FindViewById<TextView>(Resource.Id.swipe_button_4);

            if ((button1 == null) || (button2 == null) || (button3 == null) || (button4 == null))
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to setup swipe buttons, null component value.");
            }
            else
            {
                button1.Tag = position;
                button2.Tag = position;
                button3.Tag = position;
                button4.Tag = position;
            }

            CardAsset card = cardList[position];
            CardListViewUtils.UpdateViewWithCard(convertView, card, cardTemplateView, activity);
        }

        /// <summary>
        /// Tells the swipe base class which view inside the row is the SwipeLayout. The same id is
        /// used for every position.
        /// </summary>
        public override int GetSwipeLayoutResourceId(int position)
        {
            return Resource.Id.main_list_swipelayout;
        }

        private void CardList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, move or reset rebinds all rows, because the positions stored in the
            // button Tags may have shifted.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Redraws a single visible row in place instead of rebinding the whole list.
        /// </summary>
        private void CardList_CardPropertyChanged(object sender, FalconDB.ViewModel.CardAssetEventArgs e)
        {
            if (cardList == null)
            {
                return;
            }

            View updateView;
            int position = cardList.IndexOf(e.Card);

            if ((e.Card == null) || (position < 0))
            {
                return;
            }

            // A null or empty property name is treated as a change to every property. Names
            // outside this set cause no redraw.
            if (string.IsNullOrEmpty(e.PropertyName) ||
                e.PropertyName == "MelrorenName" ||
                e.PropertyName == "QuantityDisplay" ||
                e.PropertyName == "IsFoily" ||
                e.PropertyName == "Condition" ||
                e.PropertyName == "ConditionDisplayCode" ||
                e.PropertyName == "DetailDisplay" ||
                e.PropertyName == "PriceDisplay" ||
                e.PropertyName == "RarityDisplay" ||
                e.PropertyName == "SetImage")
            {
                // Update the visible item as appropriate
                if ((parentListView != null) && (position >= parentListView.FirstVisiblePosition) && (position <= parentListView.LastVisiblePosition))
                {
                    // Child views are indexed from the first visible row. With
                    // FirstVisiblePosition 10 and position 12, child 2 is updated. Cards that are
                    // off screen are skipped here and get filled by FillValues when their row is
                    // bound.
                    updateView = parentListView.GetChildAt(position - parentListView.FirstVisiblePosition);

                    CardListViewUtils.UpdateViewWithCard(updateView, e.Card, cardTemplateView, activity);
                }
            }
        }

        /// <summary>
        /// Detaches both handlers so the card list no longer holds a reference to this adapter.
        /// Removing a handler that is not attached has no effect in C#.
        /// </summary>
        public void ClearEventSubscriptions()
        {
            if (cardList != null)
            {
                cardList.CardPropertyChanged -= CardList_CardPropertyChanged;
                cardList.CollectionChanged -= CardList_CollectionChanged;
            }
        }

        /// <summary>
        /// Unsubscribes before nulling cardList, because ClearEventSubscriptions needs that
        /// reference.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearEventSubscriptions();

                cardList = null;
                parentListView = null;
            }

            base.Dispose(disposing);
        }
    }
}
