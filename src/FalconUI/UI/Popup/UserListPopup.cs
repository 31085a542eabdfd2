/*
 * Asks the user for a list name in a text-entry popup, then creates, duplicates or renames a user
 * list through UserListService. Each public method calls GetNewListName, which shows an EntryPopup
 * with ValidateListName as its validator, waits for it to close, and returns null on cancel or the
 * trimmed text otherwise. A null or empty name makes the public methods skip every service call.
 * For new lists, the list is created before any cards are copied, because the copy needs the new
 * list's Id as its target.
 */
using FalconDB.DataModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Services;
using Garsania.UI.Popup;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    public static class UserListPopup
    {
        /// <summary>
        /// duplicateCardsFrom is the Id of a source list; when it is null, the new list starts
        /// empty. The result is null if the user cancels or the service returns no list.
        /// </summary>
        public static async Task<UserList> CreateNewList(int? duplicateCardsFrom = null)
        {
            UserList newList = null;

            var newListName = await GetNewListName(
                "Create New List",
                "Enter a name for your list.",
                string.Empty,
                "Create");

            if (!string.IsNullOrEmpty(newListName))
            {
                newList = await UserListService.Instance.CreateNewListAsync(newListName);
                if (newList != null)
                {
                    // Cards are copied only when the created list has an Id, since that Id is the
                    // copy target.
                    if (newList.Id.HasValue && duplicateCardsFrom.HasValue)
                    {
                        await UserListService.Instance.DuplicateUserListCardsAsync(duplicateCardsFrom.Value, newList.Id.Value);
                    }
                }
            }

            return newList;
        }

        public static async Task<UserList> DuplicateList(int duplicateCardsFrom, string originalListName)
        {
            UserList newList = null;

            // The entry starts as the old name plus " Copy", so "Deck" is offered as "Deck Copy".
            var newListName = await GetNewListName(
                 "Duplicate List",
                 "Enter a name for the list copy.",
                 originalListName + " Copy",
                 "Duplicate");

            if (!string.IsNullOrEmpty(newListName))
            {
                newList = await UserListService.Instance.CreateNewListAsync(newListName);
                if (newList != null)
                {
                    if (newList.Id.HasValue)
                    {
                        await UserListService.Instance.DuplicateUserListCardsAsync(duplicateCardsFrom, newList.Id.Value);
                    }
                }
            }

            return newList;
        }

        /// <summary>
        /// The result is the trimmed new name, or null on cancel, so callers can tell whether a
        /// rename was made.
        /// </summary>
        public static async Task<string> RenameList(int listId, string originalListName)
        {
            var newListName = await GetNewListName(
                "Rename List",
                "Enter a new name for the list.",
                originalListName,
                "Rename");

            if (!string.IsNullOrEmpty(newListName))
            {
                await UserListService.Instance.RenameUserListAsync(listId, newListName);
            }

            return newListName;
        }

        private static async Task<string> GetNewListName(
            string titleText,
            string entryLabelText,
            string initialEntryText,
            string okButtonText)
        {
            var entryPopup = new EntryPopup
            {
                DialogTitle = titleText,
                EntryLabel = entryLabelText,
                EntryText = initialEntryText,
                OkButtonText = okButtonText,
                ValidatorMethod = ValidateListName,
            };

            await entryPopup.Show();

            // Show only opens the popup; the result is read after PopupClosedTask completes.
            await entryPopup.PopupClosedTask;

            if (entryPopup.DidCancel)
            {
                return null;
            }
            else
            {
                // Trimming keeps the stored name equal to the trimmed name that ValidateListName
                // checked for duplicates.
                return entryPopup.EntryText.Trim();
            }
        }

        private static async Task<bool> ValidateListName(string name)
        {
            var valid = true;
            // The blank check comes first, so DoesListNameExist is never asked about a blank name.
            if (string.IsNullOrWhiteSpace(name))
            {
                await Application.Current.MainPage.DisplayAlert(
                    "List Name Error",
                    "The list name cannot be empty.",
                    "OK");
                valid = false;
            }
            else if (await UserListHelper.DoesListNameExist(name.Trim()))
            {
                await Application.Current.MainPage.DisplayAlert(
                   "List Name Error",
                   "That list name already exists.",
                   "OK");
                valid = false;
            }
            return valid;
        }
    }
}
