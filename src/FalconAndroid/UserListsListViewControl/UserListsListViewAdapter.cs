using AndroidSwipeLayout;
using AndroidSwipeLayout.Adapters;
using AndroidSwipeLayout.Util;

using Android.Database;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using NLog;

using FalconUI.UI.Controls;
using FalconUI.ViewModel;

using Garsania.Android.Platform;
using Garsania.UI.Controls;
using Garsania.Utils;
using System;

using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace FalconAndroid.UserListsListViewControl
{
	/// <summary>
	/// Swipeable adapter over an ObservableCollection of user lists; listens to both the collection
	/// and each item to refresh rows.
	/// </summary>
	public class UserListsListViewAdapter : BaseSwipeAdapter, ICleanableListViewAdapter
	{
		private static new Logger Log = LogManager.GetCurrentClassLogger();

		private static Typeface fontAwesome = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fa-light-300.ttf");

		private Activity activity;
		private UserListsListView userListsListView;
		private ObservableCollection<UserListView> userLists;
		private ListView parentListView;


		public UserListsListViewAdapter(Activity activity, UserListsListView userListsListView, ListView parentListView)
		{
			this.activity = activity;
			this.userListsListView = userListsListView;
			this.userLists = userListsListView.ItemsSource as ObservableCollection<UserListView>;
			this.parentListView = parentListView;

			// Single mode allows only one row to be swiped open at a time.
			Mode = Attributes.Mode.Single;

			if (userLists != null)
			{
				// Respond to changes in the user list view objects themselves
				foreach (UserListView userList in userLists)
				{
					// Items added later are subscribed as they arrive, in UserLists_CollectionChanged.
					userList.PropertyChanged += UserLists_PropertyChanged;
				}

				// Respond to changes within the set of user list view objects
				userLists.CollectionChanged += UserLists_CollectionChanged;
			}
			else
			{
				// With a null source the adapter still works and shows zero rows.
				Log.ReportError("Attempting to instantiate UserListsListViewAdapter with null userLists");
			}
		}


		public IListAdapter Adapter { get { return this; } }


		public override Java.Lang.Object GetItem(int position)
		{
			return null;		// Don't really need this
		}


		/// <summary>
		/// Ids are positions, so ids are not stable across inserts or removals.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}


		public override int Count
		{
			get
			{
				if (userLists != null)
				{
					return userLists.Count;
				}
				else
				{
					return 0;
				}
			}
		}


		/// <summary>
		/// Builds a fresh row; FillValues later binds the data, and the swipe library reuses these
		/// views.
		/// </summary>
		public override View GenerateView(int position, ViewGroup parent)
		{
			View view;

			// Inflated with no parent, so layout params of the root are not applied from the
			// parent.
			view = activity.LayoutInflater.Inflate(Resource.Layout.UserListControl, null);

			// Set the chevron font
			TextView tvChevron = view.FindViewById<TextView>(Resource.Id.IconChevronRight);
			if (tvChevron == null)
			{
				Log.ReportError("Unable to find chevron in user list ListView.");
			}
			else
			{
				tvChevron.SetTypeface(fontAwesome, TypefaceStyle.Normal);
				tvChevron.Text = FontAwesomeLabel.FAChevronRight;
			}

			// Set the swipe listener
			SwipeLayout swipeLayout = view.FindViewById<SwipeLayout>(Resource.Id.list_item_userlist_swipe_layout);

			if (swipeLayout != null)
			{
				swipeLayout.SetShowMode(SwipeLayout.ShowMode.PullOut);
			}
			else
			{
				Log.ReportError("Unable to setup user list swipe layout, null component value.");
			}

			return view;
		}


		/// <summary>
		/// Index is not range-checked; the list view asks only for positions below Count.
		/// </summary>
		public override void FillValues(int position, View convertView)
		{
			UserListView userlist = userLists[position];
			UpdateViewWithUserList(convertView, userlist);
		}


		// Note: This is coded on the assumption that the view is a user list item view
		private void UpdateViewWithUserList(View view, UserListView userlist)
		{
			if (view == null || userlist == null)
			{
				Log.ReportError("Unable to update userlist: null " + (view == null ? "view" : "") + " " + (userlist == null ? "userlist" : ""));
				return;
			}

			// Comply with accessibility requirements (only letters allowed)
			view.ContentDescription = "listItemUserList" + new string(userlist.Name.Where(char.IsLetter).ToArray());

			// Set title text
			TextView titleView = view.FindViewById<TextView>(Resource.Id.UserListTitle);
			if (titleView == null)
			{
				Log.ReportError("Unable to update title in list: null component.");
				return;
			}
			titleView.Text = userlist.Name;
		}
		
		
		public override int GetSwipeLayoutResourceId(int position)
		{
			return Resource.Id.list_item_userlist_swipe_layout;	// We wrap the entire list item with a SwipeLayout
		}
		


		private void UserLists_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Follow renames of added items; removed ones no longer need following
			foreach (UserListView userList in e.OldItems ?? new UserListView[0])
			{
				userList.PropertyChanged -= UserLists_PropertyChanged;
			}
			foreach (UserListView userList in e.NewItems ?? new UserListView[0])
			{
				userList.PropertyChanged += UserLists_PropertyChanged;
			}

			// Notify app that data in list view has been changed
			NotifyDataSetChanged();
		}


		private void UserLists_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (userLists == null)
			{
				return;
			}

			UserListView userlist = sender as UserListView;
			// Items no longer in the collection give -1 and are ignored.
			int index = userLists.IndexOf(userlist);

			if (userlist != null && index >= 0)
			{
				// Check if property is one we're interested in, then update that list item
				if (string.IsNullOrEmpty(e.PropertyName) ||
				    e.PropertyName == "Name")
				{
					// Only on-screen rows are patched in place; off-screen rows get fresh data
					// when next bound.
					if (parentListView != null &&
					    index >= parentListView.FirstVisiblePosition && index <= parentListView.LastVisiblePosition)
					{
						// Child index is relative to the first visible row, e.g. item 12 with
						// first visible 10 is child 2.
						View view = parentListView.GetChildAt(index - parentListView.FirstVisiblePosition);
						UpdateViewWithUserList(view, userlist);
					}
				}
			}
		}
		

		/// <summary>
		/// Must run while userLists still references the same collection and items, since
		/// unsubscribing needs the same instances.
		/// </summary>
		public void ClearEventSubscriptions()
		{
			// Remove property & collection change handlers
			if (userLists != null)
			{
				// Stop responding to changes in the user list view objects themselves
				foreach (UserListView userList in userLists)
				{
					userList.PropertyChanged -= UserLists_PropertyChanged;
				}

				// Stop responding to changes within the set of user list view objects
				userLists.CollectionChanged -= UserLists_CollectionChanged;
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClearEventSubscriptions();

				// Nulling after unsubscribing makes later callbacks return early.
				userLists = null;
				parentListView = null;
			}

			base.Dispose(disposing);
		}
	}
}
