/*
 * Keeps one shared, bindable collection of user list view models and passes list changes to the
 * database helper. Creation, rename and delete each reload the collection afterwards. Callers read
 * UserLists and listen to PropertyChanged. Each reload replaces the whole collection instead of
 * editing it, and a counter shared between overlapping reloads decides which result is kept.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using FalconDB.DataModel;
using FalconDB.ViewModel.Factory;
using FalconUI.ViewModel;

namespace FalconUI.Services
{
    public class UserListService : INotifyPropertyChanged
    {
        // thread safe singleton implementation:
        // https://csharpindepth.com/Articles/Singleton
        private static readonly UserListService instance = new UserListService();
        public static UserListService Instance => instance;

        // properly enforce the singleton pattern:
        // https://riptutorial.com/csharp/example/1854/singleton-implementations
        private UserListService() { }

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<UserListView> _userLists;
        private int _loadCount;
        public ObservableCollection<UserListView> UserLists
        {
            get => _userLists;
            private set
            {
                _userLists = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserLists)));
            }
        }

        /// <summary>
        /// Builds a new collection and swaps it in whole, so bindings get one change event. A null
        /// result from the database gives an empty list. Only the last reload started swaps its
        /// result in, so one that finishes late cannot bring back older lists.
        /// </summary>
        public async Task LoadUserListsAsync()
        {
            // Each call takes a ticket. If reload A gets 1 and reload B gets 2, then when A
            // finishes after B it reads 2, fails the check at the end and drops its lists.
            int load = Interlocked.Increment(ref _loadCount);
            ObservableCollection<UserListView> userListViews = new ObservableCollection<UserListView>();
            List<UserList> userListsFromDB = await UserListHelper.LoadListUserLists();
            if (userListsFromDB != null)
            {
                foreach (UserList userList in userListsFromDB)
                {
                    userListViews.Add(new UserListView(userList));
                }
            }
            if (load == Volatile.Read(ref _loadCount))
                UserLists = userListViews;
        }

        /// <summary>
        /// Returns null without touching the database when the name is blank, and also when the
        /// helper creates nothing. The collection is reloaded only after a successful create.
        /// </summary>
        public async Task<UserList> CreateNewListAsync(string name)
        {
            UserList newUserList = null;
            if (!string.IsNullOrWhiteSpace(name))
            {
                newUserList = await UserListHelper.CreateUserList(name);
                if (newUserList != null)
                {
                    await LoadUserListsAsync();
                }
            }
            return newUserList;
        }

        /// <summary>
        /// Unlike the other changes, no reload follows, so UserLists stays as it was until some
        /// other call reloads it.
        /// </summary>
        public async Task DuplicateUserListCardsAsync(int sourceListId, int destinationListId)
        {
            await UserListHelper.DuplicateUserListCards(sourceListId, destinationListId);
        }

        /// <summary>
        /// A blank name is ignored silently; otherwise the reload runs once the rename call has
        /// returned.
        /// </summary>
        public async Task RenameUserListAsync(int listId, string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                await UserListHelper.RenameUserList(listId, name);
                await LoadUserListsAsync();
            }
        }

        public async Task DeleteUserListAsync(int listId)
        {
            await UserListHelper.DeleteUserList(listId);
            await LoadUserListsAsync();
        }
    }
}
