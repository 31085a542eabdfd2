/*
 * Xamarin.Forms renderer that backs a UserListsListView with a swipeable UserListsListViewAdapter
 * over the element's ObservableCollection of UserListView, and turns native item clicks into the
 * element's user-list-selected event. Attaching a new element creates a fresh adapter. Detaching
 * removes the click handler and clears the old adapter's subscriptions. Changing ItemsSource or
 * ItemTemplate rebuilds the adapter entirely, so the adapter's own subscriptions only have to
 * follow changes made in place.
 */
using Android.Content;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using NLog;

using FalconUI.UI.Controls;
using FalconUI.ViewModel;

using Garsania.Android.Platform;
using Garsania.Utils;

using System.ComponentModel;
using System.Collections.ObjectModel;


[assembly: ExportRenderer(typeof(FalconUI.UI.Controls.UserListsListView), typeof(FalconAndroid.UserListsListViewControl.UserListsListViewRenderer))]
namespace FalconAndroid.UserListsListViewControl
{
	public class UserListsListViewRenderer : ListViewRenderer
	{
		private ICleanableListViewAdapter userListsListViewAdapter;
		

		public UserListsListViewRenderer(Context context)
			: base(context)
		{
		}


		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null)
			{
				// Removing the handler first keeps click handlers from accumulating on the same
				// Control across element changes.
				Control.ItemClick -= OnItemClick;
				userListsListViewAdapter?.ClearEventSubscriptions();
				userListsListViewAdapter = null;
			}

			if (e.NewElement != null)
			{
				userListsListViewAdapter = new UserListsListViewAdapter(GarsaniaMainActivity.Instance,
				                                                        e.NewElement as UserListsListView, Control);
				Control.Adapter = userListsListViewAdapter.Adapter;
				Control.ItemClick += OnItemClick;
			}
		}


		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == ItemsView<Xamarin.Forms.Cell>.ItemsSourceProperty.PropertyName ||
				e.PropertyName == ItemsView<Xamarin.Forms.Cell>.ItemTemplateProperty.PropertyName)
			{
				// On ItemsSource or ItemTemplate change, refresh the entire ListView
				userListsListViewAdapter?.ClearEventSubscriptions();
				userListsListViewAdapter = new UserListsListViewAdapter(GarsaniaMainActivity.Instance,
				                                                        Element as UserListsListView, Control);
				Control.Adapter = userListsListViewAdapter.Adapter;

				// We don't need individual collection change subscriptions or property change subscriptions, because we have reconstructed the adapter entirely, not just using NotifyDataSetChanged()
			}
		}


		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// ItemsSource has to be an ObservableCollection<UserListView> for this lookup to work;
			// e.Position matches the collection index because the adapter's Count is that
			// collection's count.
			var selectedItemChangedEventArgs = new SelectedItemChangedEventArgs((((UserListsListView)Element).ItemsSource as ObservableCollection<UserListView>)[e.Position], e.Position);
			((UserListsListView) Element).FireUserListSelected(selectedItemChangedEventArgs);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing here stops the collection and its items from calling into the adapter
				// after the renderer is disposed.
				userListsListViewAdapter?.ClearEventSubscriptions();
			}

			base.Dispose(disposing);
		}
	}
}
