/*
 * Wraps a UserList model for UI binding, exposing its name and a price display, and passes the
 * model's change notifications on as its own so bound views refresh. Only a name change or a
 * whole-object change is forwarded; changes to other model properties raise nothing here.
 */
using FalconDB.DataModel;
using FalconDB.ViewModel;
using System;
using System.ComponentModel;

namespace FalconUI.ViewModel
{
    public class UserListView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public UserList Model { get; private set; }

        public string Name { get { return Model?.Name; } }

        public PriceQuote PriceQuote { get; private set; }

        public string PriceDisplay { get { return PriceQuote?.PriceDisplay; } }

        public UserListView(UserList userListData)
        {
            Model = userListData;
            Model.PropertyChanged += Model_PropertyChanged;
            PriceQuote = new PriceQuote();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means every property changed, so it is passed on as
            // empty to refresh all bindings, PriceDisplay included.
            if (String.IsNullOrEmpty(e.PropertyName))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(String.Empty));
                return;
            }

            if (e.PropertyName == nameof(Name))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
    }
}
