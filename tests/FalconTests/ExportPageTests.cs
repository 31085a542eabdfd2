/*
 * Exercises ExportPage's text and CSV export, sort menu, clear and list menu on user lists saved
 * in the catalog's user data, with the "Catalog" collection fixture recording the events the page
 * logs. SavedList builds a list and waits for each background save to land before the next change.
 * The main page is made once and reused across tests. Each test starts an ExportPage call without
 * awaiting it, answers the popups or alerts it shows through Tap, Top and Answer, which poll every
 * 20 ms up to 100 times, and only then awaits the call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Services;
using FalconUI.UI;
using FalconUI.UI.MainView;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace FalconTests
{
    /// <summary>
    /// ExportPage's entries on lists kept in the catalog's user data, with the app's main page on the
    /// headless platform: menus are tapped on the popup stack and alerts answered as a user would.
    /// </summary>
    [Collection("Catalog")]
    public class ExportPageTests
    {
        /// <summary>
        /// Shared by the "Catalog" collection; its Events holds the names of events logged, read by
        /// the sort, clear and delete checks.
        /// </summary>
        readonly CatalogFixture fixture;
        /// <summary>
        /// Static so Forms, the app and the main page are set up once per test process and reused
        /// by every test here.
        /// </summary>
        static MainPage mainPage;

        public ExportPageTests(CatalogFixture fixture) { this.fixture = fixture; }

        static MainPage Page()
        {
            // MainPage.Create(ViewTab.Scan) returns a NavigationPage, and its root is the MainPage
            // the menus are shown over.
            if (mainPage == null)
            {
                Forms.Init(Android.App.Application.Context, null);
                new FalconUI.App(new Stopwatch());
                mainPage = (MainPage)((NavigationPage)MainPage.Create(ViewTab.Scan)).RootPage;
                mainPage.IsPlatformEnabled = true;
            }
            return mainPage;
        }

        /// <summary>A saved user list holding the given SKUs and quantities.</summary>
        static async Task<CardAssetDbList> SavedList(string name, params (int sku, int quantity)[] cards)
        {
            // Creates the user list record first, then loads the card list kept under its id.
            var userList = await UserListHelper.CreateUserList(name);
            var list = CardAssetDbList.GetByUserListId(userList.Id.Value);
            await list.Load();
            // Each change is saved in the background; the next one waits for it to land.
            foreach (var (sku, quantity) in cards)
            {
                list.AddOrIncrementCard(await CardAssetBuilder.LoadFromProductCondition(sku, quantity));
                // The expected saved state is a snapshot of the list in memory, as (SKU, quantity)
                // in list order.
                await Saved(list.UserListId, list.Select(c => (c.ProductConditionId, c.Quantity)).ToArray());
            }
            // Reloads the service's lists so the new list is among UserLists, which the menu tests
            // read.
            await UserListService.Instance.LoadUserListsAsync();
            return list;
        }

        /// <summary>Waits until the list's saved cards are these, in this order.</summary>
        static async Task Saved(int userListId, params (int, int)[] cards)
        {
            // Reads the saved cards from storage on each call, blocking on the task, so each poll
            // sees the latest save.
            IEnumerable<(int, int)> Load() => UserListHelper.LoadUserListCards(userListId).Result.Select(c => (c.ProductConditionId, c.Quantity));
            // Polls for up to 100 × 50 ms, about 5 seconds; the final Assert.Equal then reports
            // both sequences when they still differ.
            for (int i = 0; i < 100 && !Load().SequenceEqual(cards); i++)
                await Task.Delay(50);
            Assert.Equal(cards, Load());
        }

        /// <summary>Taps the button of that text on the top popup once it is shown.</summary>
        static async Task Tap(string text)
        {
            for (int i = 0; i < 100; i++)
            {
                // LastOrDefault is null when no popup is shown, and Descendants then yields
                // nothing, so the loop just waits again; the text must match exactly.
                var button = Descendants(PopupNavigation.Instance.PopupStack.LastOrDefault()).OfType<RoundedBorderButtonBase>().FirstOrDefault(b => b.Text == text);
                // Runs the button's command directly rather than touching it, for the first
                // matching button only.
                if (button != null) { button.Command.Execute(null); return; }
                await Task.Delay(20);
            }
            // Reached after about 2 seconds without such a button.
            Assert.Fail("no button " + text);
        }

        static async Task<T> Top<T>() where T : class
        {
            for (int i = 0; i < 100 && !(PopupNavigation.Instance.PopupStack.LastOrDefault() is T); i++)
                await Task.Delay(20);
            // Last throws if the stack is empty; IsType fails if the top popup is not a T.
            return Assert.IsType<T>(PopupNavigation.Instance.PopupStack.Last());
        }

        /// <summary>
        /// Depth-first, each element before its logical children; a null element gives an empty
        /// sequence.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) => element == null ? Enumerable.Empty<Element>() :
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        static async Task Answer(string button)
        {
            // Waits for any dialog, then answers the most recent one by its button text.
            for (int i = 0; i < 100 && HeadlessPlatform.Dialogs.Count == 0; i++)
                await Task.Delay(20);
            HeadlessPlatform.Dialogs.Last().Choose(button);
        }

        /// <summary>
        /// Loaded fresh on each use, so each import starts from the default entry options.
        /// </summary>
        static IList<CategoryEntryOptions> Defaults => CategoryEntryOptionsHelper.LoadFromDefault();

        [Fact]
        public async Task TextAndCsvExportsImportBackToTheSameCards()
        {
            // 2 + 1 + 3 = 6 cards, the count the text export starts with.
            var list = await SavedList("Export", (5003, 2), (5009, 1), (5012, 3));
            // Puts condition, language and variant into the text export; the finally turns them
            // off again so later tests see them off.
            Settings.ExportTextCondition = Settings.ExportTextLanguage = Settings.ExportTextVariant = true;
            try
            {
                string text = ExportPage.ExportText(list);
                // Carriage returns are removed so the check holds with either line ending.
                Assert.StartsWith("6 cards\n\n2 Ember Drake [", text.Replace("\r", ""));
                // Skips the first line, the card count, so only card lines are imported.
                var fromText = await CardListImporter.ImportList(text.Substring(text.IndexOf('\n') + 1), Defaults);
                Assert.Equal("Card-Per-Line", fromText.ImportMethod);
                Assert.Equal(new[] { (5003, 2), (5009, 1), (5012, 3) }, fromText.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity)));
            }
            finally { Settings.ExportTextCondition = Settings.ExportTextLanguage = Settings.ExportTextVariant = false; }

            string csv = ExportPage.ExportCsv(list);
            Assert.StartsWith("Quantity,Name,Simple Name,Set,Card Number,Set Code,Printing,Condition,Language,Rarity,Product ID,SKU", csv);
            var fromCsv = await CardListImporter.ImportList(csv, Defaults);
            Assert.Equal("CSV", fromCsv.ImportMethod);
            Assert.Equal(new[] { (5003, 2), (5009, 1), (5012, 3) }, fromCsv.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity)));

            // Without the SKU and product id columns the cards are found again by name and set.
            Settings.ExportCSVSKU = Settings.ExportCSVProductID = false;
            try
            {
                var byName = await CardListImporter.ImportList(ExportPage.ExportCsv(list), Defaults);
                Assert.Equal(new[] { (5003, 2), (5009, 1), (5012, 3) }, byName.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity)));
            }
            finally { Settings.ExportCSVSKU = Settings.ExportCSVProductID = true; }
        }

        [Fact]
        public async Task SortMenuReordersAndSavesTheList()
        {
            // Added in an order that is not alphabetical, so sorting by name has to move cards.
            var list = await SavedList("Sort", (5012, 1), (5009, 1), (5003, 1));

            var sorting = ExportPage.ShowSortListMenu(Page(), list);
            await Tap("Name");
            await sorting;
            // 5009, 5003 and 5012 are Abyss Knight, Ember Drake and Sparkmouse, so name order
            // saves them as checked next.
            Assert.Equal(new[] { "Abyss Knight", "Ember Drake", "Sparkmouse" }, list.Select(c => c.MelrorenName));
            await Saved(list.UserListId, (5009, 1), (5003, 1), (5012, 1));

            sorting = ExportPage.ShowSortListMenu(Page(), list);
            await Tap("Reverse Order");
            await sorting;
            // Reverse Order flips the name order just saved.
            await Saved(list.UserListId, (5012, 1), (5003, 1), (5009, 1));
            Assert.Contains("list_sorted_reversed", fixture.Events);
        }

        [Fact]
        public async Task ClearAsksBeforeEmptyingTheList()
        {
            var list = await SavedList("Clear", (5003, 2));

            var clearing = ExportPage.OnClearListClick(Page(), list, false);
            await Answer("Cancel");
            await clearing;
            // Cancel keeps the list's single entry of two copies.
            Assert.Single(list);

            clearing = ExportPage.OnClearListClick(Page(), list, false);
            await Answer("Clear");
            await clearing;
            Assert.Empty(list);
            // No cards given: waits until the saved list is empty.
            await Saved(list.UserListId);
            Assert.Contains("card_list_cleared", fixture.Events);
        }

        [Fact]
        public async Task CollectionMenuRenamesDuplicatesAndDeletes()
        {
            var list = await SavedList("Menu List", (5009, 4));
            // Kept because the list is deleted at the end and is then looked up by this id.
            int id = list.UserListId;

            var menu = ExportPage.ShowMenu(Page(), list, true);
            await Tap("Rename List");
            (await Top<EntryPopup>()).EntryText = "Renamed List";
            await Tap("Rename");
            await menu;
            // The service's lists, which the menu names the list from, show the new name once the rename is done.
            Assert.Contains(UserListService.Instance.UserLists, u => u.Name == "Renamed List");
            Assert.Equal("Renamed List", (await UserListHelper.LoadListUserLists()).Single(l => l.Id == id).Name);

            menu = ExportPage.ShowMenu(Page(), list, true);
            await Tap("Duplicate List");
            // The proposed name is the current name followed by " Copy".
            Assert.Equal("Renamed List Copy", (await Top<EntryPopup>()).EntryText);
            await Tap("Duplicate");
            await menu;
            var copy = (await UserListHelper.LoadListUserLists()).Single(l => l.Name == "Renamed List Copy");
            await Saved(copy.Id.Value, (5009, 4));

            menu = ExportPage.ShowMenu(Page(), list, true);
            await Tap("Delete List");
            await Answer("Delete");
            await menu;
            // The deleted list is gone from the service, from storage and, with its cards, from
            // the saved card rows.
            Assert.DoesNotContain(UserListService.Instance.UserLists, u => u.Model.Id == id);
            Assert.DoesNotContain(id, (await UserListHelper.LoadListUserLists()).Select(l => l.Id));
            Assert.Empty(await UserListHelper.LoadUserListCards(id));
            Assert.Contains("collection_list_deleted", fixture.Events);
        }
    }
}
