/*
 * Xamarin.Forms renderer that puts a CardListViewAdapter, built by
 * CardListViewUtils.CreateAdapter, on the native ListView. It forwards native item clicks and
 * scroll-to-end requests to the CardListView element. When the element changes, the handlers on
 * the old element are detached and the old adapter's subscriptions are cleared before the new ones
 * are attached. A change to the card list or the card template rebuilds the adapter outright. The
 * renderer holds one adapter at a time.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using NLog;

using FalconDB.ViewModel;

using FalconUI.UI.Controls;

using Garsania.Android.Platform;
using Garsania.UI.Controls;
using Garsania.Utils;

using FFImageLoading;

using System;
using System.ComponentModel;
using AndroidSwipeLayout;
using AndroidSwipeLayout.Adapters;
using AndroidSwipeLayout.Util;


[assembly: ExportRenderer(typeof(FalconUI.UI.Controls.CardListView), typeof(FalconAndroid.CardListViewControl.CardListViewRenderer))]
namespace FalconAndroid.CardListViewControl
{
	public class CardListViewRenderer : ListViewRenderer
	{
		private ICleanableListViewAdapter cardListViewAdapter;


		public CardListViewRenderer(Context context) : base(context)
		{
		}


		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null)
			{
				// Without this removal, handlers would pile up on the same Control across element
				// changes and one click would fire FireCardSelected more than once.
				Control.ItemClick -= OnItemClick;
				((CardListView)e.OldElement).ScrollListToEnd -= OnScrollListToEnd;
				cardListViewAdapter?.ClearEventSubscriptions();
				cardListViewAdapter = null;
			}

			if (e.NewElement != null)
			{
				// This runs after the base call, so the adapter set here overrides any adapter the
				// base call installed.
				cardListViewAdapter = CardListViewUtils.CreateAdapter(GarsaniaMainActivity.Instance,
				                                                      e.NewElement as CardListView, Control);
				Control.Adapter = cardListViewAdapter.Adapter;
				Control.ItemClick += OnItemClick;
				((CardListView)e.NewElement).ScrollListToEnd += OnScrollListToEnd;
			}
		}


		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == CardListView.CardListProperty.PropertyName ||
				e.PropertyName == CardListView.CardTemplateViewProperty.PropertyName)
			{
				// On ItemsSource or ItemTemplate change, refresh the entire ListView
				cardListViewAdapter?.ClearEventSubscriptions();
				cardListViewAdapter = CardListViewUtils.CreateAdapter(GarsaniaMainActivity.Instance,
				                                                      Element as CardListView, Control);
				Control.Adapter = cardListViewAdapter.Adapter;

				// We don't need individual collection change subscriptions or property change subscriptions, because we have reconstructed the adapter entirely, not just using NotifyDataSetChanged()
			}
		}


		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// e.Position indexes CardList directly; rows map one to one to cards because the
			// adapter's Count is the list's Count.
			var selectedItemChangedEventArgs = new SelectedItemChangedEventArgs(((CardListView)Element).CardList [e.Position], e.Position);
			((CardListView) Element).FireCardSelected(selectedItemChangedEventArgs);
		}


		private void OnScrollListToEnd(object sender, EventArgs e)
		{
			// Scroll to the final item
			if (Control != null && Element != null)
			{
				// The last index; an empty list gives -1, which the list view ignores.
				Control.SetSelectionFromTop(((CardListView) Element).CardList.Count - 1, 0);
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing here stops the card list from calling into an adapter whose renderer is
				// gone.
				cardListViewAdapter?.ClearEventSubscriptions();
			}

			base.Dispose(disposing);
		}
	}
}
