/*
 * Static handlers behind the list screens' menus: each shows a popup or alert, acts on the list it
 * is given, and logs an analytics event tagged with the scan or collection-edit screen. ShowMenu
 * builds its items from the collection flag and the live-seller status, then switches on the
 * returned label, so the label constants also serve as case keys. The clipboard, email, file and
 * app-sharing branches all go through ExportList with their own output-format setting, and
 * WriteListFile puts that output in a cache file for attachments and sharing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Services;
using FalconUI.UI.MainView.Overlay;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using Garsania.Services;
using Garsania.UI.Platform;
using Garsania.UI.Popup;
using SolnoLin;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FalconUI.UI
{
    /// <summary>
    /// The list menus of the scan and collection screens: clearing, sorting, exporting (as plain
    /// text or CSV, following the export settings) and, for collections, renaming, duplicating and
    /// deleting.
    /// </summary>
    public static class ExportPage
    {
        /// <summary>
        /// These labels are both the shown text and the switch keys in ShowMenu, so renaming one
        /// changes both.
        /// </summary>
        const string MENU_SAVE_TO_COLLECTION = "Save to Collection";
        const string MENU_TRADE_IN = "Send to Trade-In";
        const string MENU_SELLER_INVENTORY = "Send to Seller Inventory";
        const string MENU_CLIPBOARD = "Copy to Clipboard";
        const string MENU_EMAIL = "Email";
        const string MENU_FILE = "Save to File";
        const string MENU_OTHER_APP = "Share with App";
        const string MENU_CLEAR = "Clear List";
        const string MENU_RENAME = "Rename List";
        const string MENU_DUPLICATE = "Duplicate List";
        const string MENU_DELETE = "Delete List";

        /// <summary>
        /// Sort labels, also used as the switch keys in ShowSortListMenu.
        /// </summary>
        const string SORT_NAME = "Name";
        const string SORT_PRICE_HIGH = "Price (High to Low)";
        const string SORT_PRICE_LOW = "Price (Low to High)";
        const string SORT_SET = "Set";
        const string SORT_REVERSE = "Reverse Order";

        /// <summary>
        /// False maps to the scan screen, true to the collection-edit screen.
        /// </summary>
        static Analytics.Screen ScreenFor(bool isCollection) => isCollection ? Analytics.Screen.CollectionEdit : Analytics.Screen.Scan;

        /// <summary>
        /// An empty list returns without prompting; the list is cleared only after the user
        /// confirms, and Cancel leaves it untouched.
        /// </summary>
        public static async Task OnClearListClick(MainPage mainPage, CardAssetDbList cardList, bool isCollection)
        {
            if (cardList.Count == 0)
                return;
            if (await mainPage.DisplayAlert("Clear List", "Remove all cards from this list?", "Clear", "Cancel"))
            {
                cardList.ClearList();
                Analytics.LogEventWithScreen(Analytics.Event.CardListCleared, ScreenFor(isCollection));
            }
        }

        public static async Task ShowMenu(MainPage mainPage, CardAssetDbList cardList, bool isCollection)
        {
            // Item order is menu order: Save to Collection for scan lists only, Trade-In always,
            // Seller Inventory for live sellers only, then the four exports, then the collection
            // actions. A scan list for a non-seller gets six items, a collection for a seller ten.
            var items = new List<string>();
            if (!isCollection)
                items.Add(MENU_SAVE_TO_COLLECTION);
            items.Add(MENU_TRADE_IN);
            if (SignInService.IsLiveSeller)
                items.Add(MENU_SELLER_INVENTORY);
            items.AddRange(new[] { MENU_CLIPBOARD, MENU_EMAIL, MENU_FILE, MENU_OTHER_APP });
            if (isCollection)
                items.AddRange(new[] { MENU_RENAME, MENU_DUPLICATE, MENU_CLEAR, MENU_DELETE });

            // A result that matches no label falls through the switch and nothing happens.
            string selection = await MenuPopup.ShowMenu(items.ToArray(), isCollection);
            var screen = ScreenFor(isCollection);
            // Used by the rename and duplicate popups; null when user lists are not loaded or no
            // list has this id.
            var listName = UserListService.Instance.UserLists?.FirstOrDefault(u => u.Model?.Id == cardList.UserListId)?.Name;
            switch (selection)
            {
                case MENU_SAVE_TO_COLLECTION:
                    // A null result skips both the logging and the navigation.
                    var newList = await UserListPopup.CreateNewList(cardList.UserListId);
                    if (newList != null)
                    {
                        Analytics.LogEventWithScreen(Analytics.Event.CardListExportCollection, screen);
                        Analytics.LogEvent(Analytics.Event.CollectionListCreatedFromScan);
                        await mainPage.OpenCollectionEditList(newList);
                    }
                    break;
                case MENU_TRADE_IN:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportTradeIn, screen);
                    // The popup is shown before the cards load, and awaiting PopupClosedTask keeps
                    // ShowMenu from completing until the popup closes.
                    var tradeInView = new TradeInView(mainPage);
                    var tradeInPopup = new WebViewPopup(tradeInView, "Trade-In");
                    await tradeInPopup.Show();
                    // Trade-In takes Magic cards only.
                    await tradeInView.LoadForCards(cardList.Where(card => card.CategoryId == CategoryUI.CATEGORY_MAGIC).ToList());
                    // The page's scanner link needs UIBusy clear while the popup stays open.
                    mainPage.UIBusy = false;
                    await tradeInPopup.PopupClosedTask;
                    break;
                case MENU_SELLER_INVENTORY:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportSellerInventory, screen);
                    // Each card becomes an item holding its quantity and product-condition id.
                    // Only success == true counts, so a null response or a false flag shows the
                    // failure alert.
                    var response = await MelrorenApi.Instance.PostInventoryProductList(cardList.Select(card =>
                        new MelrorenProductListItem { quantity = card.Quantity, productConditionId = card.ProductConditionId }));
                    if (response?.success == true)
                        await mainPage.DisplayAlert("Seller Inventory", $"{cardList.TotalCards} cards were sent to your store's inventory.", "OK");
                    else
                        await mainPage.DisplayAlert("Seller Inventory", "The cards could not be sent to your store's inventory.", "OK");
                    break;
                case MENU_CLIPBOARD:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportClipboard, screen);
                    // Each channel reads its own output-format setting, so the same list can go
                    // out as text in one channel and as CSV in another.
                    DependencyService.Get<IClipboard>().CopyToClipboard(ExportList(cardList, Settings.ClipboardOutputFormat));
                    await mainPage.DisplayAlert("Copy to Clipboard", "The list has been copied to the clipboard.", "OK");
                    break;
                case MENU_EMAIL:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportEmail, screen);
                    var message = new EmailMessage { Subject = "Card List" };
                    // With attachments on, the export is written to a cache file and attached;
                    // otherwise the same text becomes the body.
                    if (Settings.EmailAsAttachment)
                        message.Attachments.Add(new EmailAttachment(WriteListFile(cardList, Settings.EmailOutputFormat)));
                    else
                        message.Body = ExportList(cardList, Settings.EmailOutputFormat);
                    await Email.ComposeAsync(message);
                    break;
                case MENU_FILE:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportFile, screen);
                    // The file is written to the cache directory and handed to the system share
                    // sheet.
                    await Share.RequestAsync(new ShareFileRequest { Title = "Card List", File = new ShareFile(WriteListFile(cardList, Settings.FileOutputFormat)) });
                    break;
                case MENU_OTHER_APP:
                    Analytics.LogEventWithScreen(Analytics.Event.CardListExportOtherApp, screen);
                    DependencyService.Get<IAppSharing>().Share(ExportList(cardList, Settings.AppOutputFormat));
                    break;
                case MENU_RENAME:
                    // A null result from the rename popup means nothing was renamed, so no event
                    // is logged.
                    if (await UserListPopup.RenameList(cardList.UserListId, listName) != null)
                        Analytics.LogEvent(Analytics.Event.CollectionListRenamed);
                    break;
                case MENU_DUPLICATE:
                    var copy = await UserListPopup.DuplicateList(cardList.UserListId, listName);
                    if (copy != null)
                    {
                        Analytics.LogEvent(Analytics.Event.CollectionListDuplicated);
                        await mainPage.OpenCollectionEditList(copy);
                    }
                    break;
                case MENU_CLEAR:
                    await OnClearListClick(mainPage, cardList, isCollection);
                    break;
                case MENU_DELETE:
                    if (await mainPage.DisplayAlert("Delete List", "Delete this list and all of its cards?", "Delete", "Cancel"))
                    {
                        // The collection screen closes the views of a list that leaves the service.
                        await UserListService.Instance.DeleteUserListAsync(cardList.UserListId);
                        // Logged only after the awaited delete returns; an exception from it skips
                        // this.
                        Analytics.LogEvent(Analytics.Event.CollectionListDeleted);
                    }
                    break;
            }
        }

        public static async Task ShowSortListMenu(MainPage mainPage, CardAssetDbList cardList)
        {
            // The second Sort argument is ascending, so Price High passes false and Price Low
            // passes true; Reverse flips the current order and sorts by no key.
            switch (await MenuPopup.ShowMenu(new[] { SORT_NAME, SORT_PRICE_HIGH, SORT_PRICE_LOW, SORT_SET, SORT_REVERSE }))
            {
                case SORT_NAME:
                    cardList.Sort(card => card.MelrorenName, true);
                    Analytics.LogEvent(Analytics.Event.ListSortedByName);
                    break;
                case SORT_PRICE_HIGH:
                    cardList.Sort(card => card.Price, false);
                    Analytics.LogEvent(Analytics.Event.ListSortedByPriceHigh);
                    break;
                case SORT_PRICE_LOW:
                    cardList.Sort(card => card.Price, true);
                    Analytics.LogEvent(Analytics.Event.ListSortedByPriceLow);
                    break;
                case SORT_SET:
                    cardList.Sort(card => card.SetName, true);
                    Analytics.LogEvent(Analytics.Event.ListSortedBySet);
                    break;
                case SORT_REVERSE:
                    cardList.ReverseList();
                    Analytics.LogEvent(Analytics.Event.ListSortedReversed);
                    break;
            }
        }

        /// <summary>
        /// Any format other than CSV gives the plain-text export.
        /// </summary>
        public static string ExportList(CardAssetList cardList, Settings.Output format)
        {
            return format == Settings.Output.CSV ? ExportCsv(cardList) : ExportText(cardList);
        }

        /// <summary>
        /// One card a line in the form the importer reads back, e.g.
        /// "3 Card Name [SET] (Normal, Near Mint, English) - $1.50 ($0.50 ea)".
        /// </summary>
        public static string ExportText(CardAssetList cardList)
        {
            var text = new StringBuilder();
            // The optional summary puts the card count, and the total price when prices are on,
            // above the lines, followed by a blank line.
            if (Settings.ExportTextSummary)
            {
                text.Append($"{cardList.TotalCards} cards");
                if (Settings.ExportTextPrice)
                    text.Append(string.Format(CultureInfo.InvariantCulture, " - ${0:0.00}", cardList.TotalPrice));
                text.AppendLine().AppendLine();
            }
            foreach (var card in cardList)
            {
                if (Settings.ExportTextQuantity)
                    text.Append(card.Quantity).Append(' ');
                text.Append(card.MelrorenName);
                // A null or empty set code writes no brackets, even with the setting on.
                if (Settings.ExportTextSetCode && !string.IsNullOrEmpty(card.SetCode))
                    text.Append($" [{card.SetCode}]");
                var details = new List<string>();
                if (Settings.ExportTextVariant) details.Add(card.VariantDisplay);
                if (Settings.ExportTextCondition) details.Add(card.ConditionDisplay);
                if (Settings.ExportTextLanguage) details.Add(card.LanguageDisplay);
                // With all three detail settings off, no empty parentheses are written.
                if (details.Count > 0)
                    text.Append($" ({string.Join(", ", details)})");
                // A card whose price is not valid gets no price text even with prices on; the
                // each-price appears only for a quantity above 1.
                if (Settings.ExportTextPrice && card.IsPriceValid)
                {
                    text.Append(string.Format(CultureInfo.InvariantCulture, " - ${0:0.00}", card.PriceAtQuantity));
                    if (card.Quantity > 1)
                        text.Append(string.Format(CultureInfo.InvariantCulture, " (${0:0.00} ea)", card.Price));
                }
                text.AppendLine();
            }
            return text.ToString();
        }

        /// <summary>
        /// The columns chosen in the CSV settings, under the header names the importer reads.
        /// </summary>
        public static string ExportCsv(CardAssetList cardList)
        {
            // Disabled columns are filtered out first, so the header and every row use the same
            // columns in the same order. Prices are preformatted to two decimals, so 2.5 becomes
            // "2.50".
            var columns = new List<(bool include, string header, System.Func<CardAsset, object> value)>
            {
                (Settings.ExportCSVCount, "Quantity", card => card.Quantity),
                (Settings.ExportCSVName, "Name", card => card.MelrorenName),
                (Settings.ExportCSVSimpleName, "Simple Name", card => card.CardName),
                (Settings.ExportCSVEdition, "Set", card => card.SetName),
                (Settings.ExportCSVCardNumber, "Card Number", card => card.CollectorNumber),
                (Settings.ExportCSVSetCode, "Set Code", card => card.SetCode),
                (Settings.ExportCSVGathererID, "External ID", card => card.MultiverseId),
                (Settings.ExportCSVVariant, "Printing", card => card.VariantDisplay),
                (Settings.ExportCSVCondition, "Condition", card => card.ConditionDisplay),
                (Settings.ExportCSVLanguage, "Language", card => card.LanguageDisplay),
                (Settings.ExportCSVRarity, "Rarity", card => card.RarityDisplay),
                (Settings.ExportCSVProductID, "Product ID", card => card.PrintingId),
                (Settings.ExportCSVSKU, "SKU", card => card.ProductConditionId),
                (Settings.ExportCSVPrice, "Price", card => card.PriceAtQuantity.ToString("0.00", CultureInfo.InvariantCulture)),
                (Settings.ExportCSVPriceEach, "Price Each", card => card.Price.ToString("0.00", CultureInfo.InvariantCulture)),
            }.Where(column => column.include).ToList();

            // Ending the using block disposes the CsvWriter, which flushes its buffered fields
            // into the StringWriter before the text is read.
            var writer = new StringWriter();
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                foreach (var column in columns)
                    csv.WriteField(column.header);
                csv.NextRecord();
                foreach (var card in cardList)
                {
                    foreach (var column in columns)
                        csv.WriteField(System.Convert.ToString(column.value(card), CultureInfo.InvariantCulture));
                    csv.NextRecord();
                }
            }
            return writer.ToString();
        }

        static string WriteListFile(CardAssetList cardList, Settings.Output format)
        {
            // The name is fixed per format, so each export overwrites the previous cache file of
            // that format.
            var path = Path.Combine(FileSystem.CacheDirectory, format == Settings.Output.CSV ? "CardList.csv" : "CardList.txt");
            File.WriteAllText(path, ExportList(cardList, format));
            return path;
        }
    }
}
