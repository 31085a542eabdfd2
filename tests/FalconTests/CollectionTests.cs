using System.Collections.ObjectModel;
using FalconAndroid.UserListsListViewControl;
using FalconDB.DataModel;
using FalconUI.ViewModel;
using Xunit;

namespace FalconTests
{
    /// <summary>Collections and list import, through the device.</summary>
    public class CollectionTests
    {
        [Fact]
        public void CreateFillRenameDuplicateAndDeleteLists()
        {
            // The script's first "tap Create" has an empty name and its OK closes the refusal. The
            // later "Trades" create collides with the renamed list, so OK then Cancel abandon it.
            // "Trades Copy" is the duplicate, and it is the list deleted at the end.
            var screen = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Collection",
                "tap Create New List", "tap Create", "tap OK",
                "type Enter a name Binder", "tap Create",
                "tap Add manually", "type Enter a card name Frost", "tap Frost Warden", "back",
                "tap Add with Scanner", "camera 1001", "wait 1500", "back", "back",
                "tap editlistButtonEllipsis", "tap Rename List", "type Enter a new name Trades", "tap Rename",
                "tap editlistButtonEllipsis", "tap Duplicate List", "tap Duplicate", "tap editlistButtonClose",
                "tap Create New List", "type Enter a name Trades", "tap Create", "tap OK", "tap Cancel",
                "tap Trades Copy", "tap editlistButtonEllipsis", "tap Delete List", "tap Delete", "quit");
            // Raised by the first "tap Create", before any name was typed.
            Assert.Contains("The list name cannot be empty.", screen);
            // Raised by the second "Create New List", since "Binder" was renamed to "Trades" by
            // then.
            Assert.Contains("That list name already exists.", screen);
            // The list's count and value: a card found by search, then one scanned.
            Assert.Contains("1 card: $0.55", screen);
            // 0.55 for Frost Warden plus 4.50 for the scanned Ember Drake gives $5.05, with the
            // searched card listed first.
            Assert.Contains("2 cards: $5.05\n          - 1x | Frost Warden | Tides of Frost (EN) | NM | Uncommon | $0.55\n          - 1x | Ember Drake", screen);
            Assert.Contains("      - Trades\n      - Trades Copy\n        Create New List\n          [editlistButtonClose]\n        Trades Copy", screen);
            // LastIndexOf is needed because "> tap Delete List" starts with the same text. Only
            // the last match is the confirming tap, so this keeps just the screen after the
            // deletion.
            var last = screen.Substring(screen.LastIndexOf("> tap Delete"));
            Assert.Contains("      - Trades\n        Create New List", last);
            Assert.DoesNotContain("Trades Copy", last);
        }

        /// <summary>The head's row of a list added to the shown collection follows its rename.</summary>
        [Fact]
        public void AnAddedListsRowShowsItsNewName()
        {
            // Xamarin.Forms has to be initialized before any Forms element such as
            // UserListsListView is built.
            Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
            var lists = new ObservableCollection<UserListView>();
            var rows = new Android.Widget.ListView(Android.App.Application.Context);
            var element = new FalconUI.UI.Controls.UserListsListView { ItemsSource = lists };
            rows.Adapter = new UserListsListViewAdapter(new Android.App.Activity(), element, rows).Adapter;
            var binder = new UserList { Name = "Binder" };
            lists.Add(new UserListView(binder));
            // The rename comes after the row was added, so the row must follow the UserList's
            // change and not keep the name it was created with.
            binder.Name = "Trades";
            Assert.Equal("Trades", rows.GetChildAt(0).FindViewById<Android.Widget.TextView>(FalconAndroid.Resource.Id.UserListTitle).Text);
        }

        [Fact]
        public void ImportTextAndCsvFromTheClipboard()
        {
            // The second paste reuses the name "Pasted", which is refused, and OK returns to the
            // name field for "From CSV". The first paste has no header row, so it is read
            // card-per-line. The second starts with a header, so it is read as CSV.
            var screen = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Collection",
                "copy 2 Ember Drake\\n1 Frost Warden [TOF]\\nNo Such Card",
                "tap collectionButtonEllipsis", "tap Import List", "tap Paste", "type importEntryListName Pasted",
                "tap Import", "tap Close", "tap editlistButtonClose",
                "copy Quantity,Name,Set Code\\n3,Sparkmouse,BGV\\n1,Abyss Knight,LOA\\n2,Nobody,XYZ",
                "tap collectionButtonEllipsis", "tap Import List", "tap Paste", "type importEntryListName Pasted",
                "tap Import", "tap OK", "type importEntryListName From CSV", "tap Import", "tap Close", "quit");
            // "No Such Card" is the one failed line. The other two lines make up the 2 imported
            // items.
            Assert.Contains("<< Imported 2 items via Card-Per-Line >>\n  (1 errors)\nUnable to locate a product named exactly 'No Such Card'.", screen);
            // 2 × 4.50 for Ember Drake plus 0.55 for Frost Warden gives $9.55 over 3 cards.
            Assert.Contains("        Pasted\n          [editlistButtonEllipsis]\n              Add manually\n              [cardlistButtonSort]\n            3 cards: $9.55\n"
                + "          - 2x | Ember Drake | Dawn of Embers (EN) | NM | Rare | $4.50\n          - 1x | Frost Warden", screen);
            // A taken name is refused before anything is read.
            Assert.Contains("That list name already exists.", screen);
            // "Nobody" is the failed row, and its quantity of 2 is left out of the 4 cards counted
            // below.
            Assert.Contains("<< Imported 2 items via CSV >>\n  (1 errors)\nUnable to find product with name 'Nobody'", screen);
            Assert.Contains("        From CSV\n          [editlistButtonEllipsis]\n              Add manually\n              [cardlistButtonSort]\n            4 cards: $24.34\n"
                + "          - 3x | Sparkmouse", screen);
        }
    }
}
