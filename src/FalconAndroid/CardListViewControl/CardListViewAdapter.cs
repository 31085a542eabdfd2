/*
 * Feeds a native Android ListView with rows built from a CardAsset list, for the set-selection and
 * search-result templates. The constructor subscribes to the list's collection and per-card
 * property events. A collection change triggers a full NotifyDataSetChanged. A property change
 * repaints only the affected row, and only while it is on screen, through
 * CardListViewUtils.UpdateViewWithCard, which GetView also uses. The subscriptions stay live until
 * ClearEventSubscriptions or Dispose removes them, so an adapter that is replaced must be cleared
 * or it keeps receiving events.
 */
using Android.Database;
using Android.App;
using Android.Views;
using Android.Widget;

using NLog;

using FalconDB.ViewModel;

using FalconUI.UI.Controls;

using Garsania.Android.Platform;
using Garsania.Utils;

using System;

using System.Collections.Specialized;


namespace FalconAndroid.CardListViewControl
{
	public class CardListViewAdapter : BaseAdapter<CardAsset>, ICleanableListViewAdapter
	{
		private static new Logger Log = LogManager.GetCurrentClassLogger();

		private Activity activity;
		private CardAssetList cardList;
		private CardListView.CardTemplate cardTemplateView;
		private ListView parentListView;


		public CardListViewAdapter(Activity activity, CardListView cardListView, ListView parentListView)
		{
			this.activity = activity;
			this.cardList = cardListView.CardList;
			this.cardTemplateView = cardListView.CardTemplateView;
			this.parentListView = parentListView;

			// MainView is rejected here, so GetView only has to handle the remaining templates; a
			// template it doesn't recognize still throws there.
			if (cardTemplateView == CardListView.CardTemplate.MainView)
			{
				throw new NotImplementedException("CardListViewAdapter is not for CardTemplate.MainView!");
			}

			// A null list is logged instead of thrown, and Count then reports 0, so the ListView
			// asks for no rows.
			if (cardList != null)
			{
				cardList.CardPropertyChanged += CardList_CardPropertyChanged;
				cardList.CollectionChanged += CardList_CollectionChanged;
			}
			else
			{
				Log.ReportError("Attempting to instantiate CardListViewAdapter with null cardList");
			}
		}


		public IListAdapter Adapter { get { return this; } }


		public override CardAsset this [int position]
		{
			get { return cardList?[position]; }
		}


		/// <summary>
		/// Ids are the positions themselves, so a row's id changes when items before it are added
		/// or removed.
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


		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			CardAsset card = cardList[position];
			// A non-null convertView is a recycled row that is reused as it is, with only its
			// contents refreshed; this works because the template is fixed for the lifetime of the
			// adapter.
			View view = convertView;

			// Use template specified to build up cell contents
			if (view == null)
			{
				if (cardTemplateView == CardListView.CardTemplate.SetSelectionView)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.SetsSelectionControl, null);
				}
				else if (cardTemplateView == CardListView.CardTemplate.SearchResultsView ||
				cardTemplateView == CardListView.CardTemplate.SellSearchResultsView)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.SearchResultControl, null);
				}
				else
				{
					throw new NotImplementedException("Unknown CardTemplate type!");
				}
			}

			CardListViewUtils.UpdateViewWithCard(view, card, cardTemplateView, activity);

			return view;
		}


		private void CardList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Notify app that data in list view has been changed
			NotifyDataSetChanged();
		}


		private void CardList_CardPropertyChanged(object sender, CardAssetEventArgs e)
		{
			if (cardList == null)
			{
				return;
			}

			// IndexOf gives -1 for a card that is no longer in the list, and then nothing is
			// repainted.
			int index = cardList.IndexOf(e.Card);

			if (e.Card != null && index >= 0)
			{
				// Check if property is one we're interested in, then update that list item
			if ((cardTemplateView == CardListView.CardTemplate.SetSelectionView) &&
				    (string.IsNullOrEmpty(e.PropertyName) ||
				     e.PropertyName == "SetName" ||
				     e.PropertyName == "PriceDisplay" ||
				     e.PropertyName == "RarityDisplay" ||
				     e.PropertyName == "SetImage" ||
				     e.PropertyName == "SetImageLargeUriSource" ||
				     e.PropertyName == "SetImageLargeListViewWidth") ||
				    ((cardTemplateView == CardListView.CardTemplate.SearchResultsView ||
				        cardTemplateView == CardListView.CardTemplate.SellSearchResultsView) &&
				    (string.IsNullOrEmpty(e.PropertyName) ||
				     e.PropertyName == "MelrorenName" ||
				     e.PropertyName == "GameNameAndSetName" ||
				     e.PropertyName == "SetImage" ||
				     e.PropertyName == "SetImageUriSource")))
				{
					if (parentListView != null)
					{
						// Only visible rows have child views, and GetChildAt takes an offset from
						// the first visible one: with rows 10 to 15 on screen, index 12 is child
						// 2. Rows that are off screen are rebuilt by GetView when they scroll in.
						int first = parentListView.FirstVisiblePosition;
						int last = parentListView.LastVisiblePosition;
						if (index >= first && index <= last)
						{
							View view = parentListView.GetChildAt(index - first);
							CardListViewUtils.UpdateViewWithCard(view, e.Card, cardTemplateView, activity);
						}
					}
				}
			}
		}


		/// <summary>
		/// The renderer calls this when it drops the adapter; otherwise the card list keeps a
		/// reference to it and keeps invoking its handlers.
		/// </summary>
		public void ClearEventSubscriptions()
		{
			// Remove property & collection change handlers
			if (cardList != null)
			{
				cardList.CardPropertyChanged -= CardList_CardPropertyChanged;
				cardList.CollectionChanged -= CardList_CollectionChanged;
			}
		}


		/// <summary>
		/// After disposal the list reference is gone, so Count returns 0.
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
