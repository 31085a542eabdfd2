/*
 * Keeps a CardAssetList in step with a stored user list. Load fills it through
 * UserListHelper.LoadUserListCards, then hooks the collection and card-property events so that
 * later edits are written back with UserListHelper.SaveUserListCards. The handlers are attached
 * only after the initial fill, so loading itself does not trigger a save. The sort and reverse
 * overrides detach the collection handler while the base class rebuilds the list, then save once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using FalconDB.ViewModel.Factory;
using NLog;
using Garsania.Utils;

namespace FalconDB.ViewModel
{
    //A card list which is backed by a user list in the DB, and saves itself whenever it changes.
    public class CardAssetDbList : CardAssetList
    {
        /// <summary>
        /// Instances come only from here, and each one starts empty and unloaded until Load is
        /// awaited.
        /// </summary>
        public static CardAssetDbList GetByUserListId(int userListId)
        {
            return new CardAssetDbList(userListId);
        }

        public int UserListId { get; private set; }
        public bool IsLoaded { get; private set; }
        public bool HadErrorLoading { get; private set; }

        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private CardAssetDbList(int userListId)
        {
            UserListId = userListId;
            IsLoaded = false;
            HadErrorLoading = false;
        }

        /// <summary>
        /// Returns true only for the call that performed the load, and later calls return false
        /// without reloading. A null result from LoadUserListCards still counts as loaded, with
        /// HadErrorLoading set and an empty list. An exception leaves IsLoaded false, so a later
        /// call tries again.
        /// </summary>
        public async Task<bool> Load()
        {
            bool didDoLoad = false;

            if (!IsLoaded)
            {
                try
                {
                    List<CardAsset> cards = await UserListHelper.LoadUserListCards(UserListId);
                    if (cards == null)
                    {
                        HadErrorLoading = true;
                        LoadFrom(new List<CardAsset>());
                    }
                    else
                    {
                        HadErrorLoading = false;
                        LoadFrom(cards);
                    }

                    //Save the list whenever it changes from now on
                    CardPropertyChanged += This_CardPropertyChanged;
                    CollectionChanged += This_CollectionChanged;

                    IsLoaded = true;
                    didDoLoad = true;
                    FireTotalChanged();
                }
                catch (Exception e)
                {
                    HadErrorLoading = true;
                    Logging.ReportError(Log, e, $"Exception when attempting to load list {UserListId}:");
                }
            }

            return didDoLoad;
        }

        private async void This_CardPropertyChanged(object sender, CardAssetEventArgs e)
        {
            // An empty property name means any property may have changed, so it saves too. Other
            // property names, such as Price, do not save.
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Quantity" || e.PropertyName == "ProductConditionId")
            {
                await UserListHelper.SaveUserListCards(UserListId, this);
            }
        }

        private async void This_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            await UserListHelper.SaveUserListCards(UserListId, this);
        }

        //Sorting reloads the whole list, so only save once at the end
        public override void Sort(Func<CardAsset, string> orderBy, bool ascending)
        {
            // base.Sort clears and re-adds every card, which would otherwise save once per change.
            // The handler is called directly afterward, and since it ignores its arguments, null
            // is passed.
            CollectionChanged -= This_CollectionChanged;
            base.Sort(orderBy, ascending);
            CollectionChanged += This_CollectionChanged;
            This_CollectionChanged(this, null);
        }

        public override void Sort(Func<CardAsset, double> orderBy, bool ascending)
        {
            CollectionChanged -= This_CollectionChanged;
            base.Sort(orderBy, ascending);
            CollectionChanged += This_CollectionChanged;
            This_CollectionChanged(this, null);
        }

        public override void ReverseList()
        {
            CollectionChanged -= This_CollectionChanged;
            base.ReverseList();
            CollectionChanged += This_CollectionChanged;
            This_CollectionChanged(this, null);
        }
    }
}
