/*
 * ListView that lets code outside it raise UserListSelected, sending the list itself as sender.
 */
using System;
using Xamarin.Forms;

namespace FalconUI.UI.Controls
{
    public class UserListsListView : ListView
    {
        public event EventHandler<SelectedItemChangedEventArgs> UserListSelected;

        public void FireUserListSelected(SelectedItemChangedEventArgs e)
        {
            UserListSelected?.Invoke(this, e);
        }
    }
}
