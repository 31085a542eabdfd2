/*
 * Drives the app end to end: each test writes a sequence of touches, runs the app in a process of
 * its own on a data folder from NewData, and checks what the screen showed after chosen touches
 * through After. Runs that reuse one data folder keep its saved state, so a second Run checks what
 * the first one stored, such as entry options or coaches already shown. One test instead builds a
 * ShopSimilarScroller in this process and decides, through TaskCompletionSource, when each card's
 * fetch ends, to check two overlapping loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconUI.UI.Controls;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xunit;
using static FalconTests.DeviceRun;

namespace FalconTests
{
    /// <summary>
    /// Adding a card by name, the card detail view, list entry options and the detail coach,
    /// through the device from a fresh start.
    /// </summary>
    public class DetailTests
    {
        [Fact]
        public void AddManuallyFindsCardsByNameAndNothingForAnUnknownName()
        {
            // Goes back from the start screen, searches "ember", adds the Tides of Frost printing,
            // searches a name with no match, clears the entry, then goes back twice to the list;
            // "quit" ends the run so the process exits.
            var output = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Add manually", "type Enter a card name ember",
                "tap Tides of Frost", "type Enter a card name zzzz", "tap falconentryButtonClear", "back", "back", "quit");
            // After returns only the text from this touch up to the next one, so these checks see
            // just this search's results.
            var found = After(output, "type Enter a card name ember");
            Assert.Contains("- Ember Drake | Arcane: Dawn of Embers", found);
            Assert.Contains("- Ember Drake | Arcane: Tides of Frost", found);
            Assert.Contains("GET /v1.39.0/pricing/sku/5016 -> 200", After(output, "tap Tides of Frost"));
            // Index 1 of the split is the text after the first popup header in this touch's
            // output, that is, the popup's body; the indexing throws if the header is missing.
            var none = After(output, "type Enter a card name zzzz").Split("== CardSearchPopup (popup) ==")[1];
            Assert.Contains("Enter a card name: zzzz_", none);
            // Each result line begins with "- ", so its absence means the search listed no card.
            Assert.DoesNotContain("- ", none);
            Assert.Contains("Enter a card name: _", After(output, "tap falconentryButtonClear"));
            // LastIndexOf finds the final "> back" and passes it as from, so After takes the first
            // "back" at or after it, the last one, whose screen is the list after both popups
            // closed.
            Assert.Contains("- 1x | Ember Drake | Tides of Frost (EN) | NM | Mythic Rare | $26.50", After(output, "back", from: output.LastIndexOf("> back")));
        }

        [Fact]
        public void DetailPickersTabsSetChooserAndArt()
        {
            // The first "tap Ember Drake" picks the card in the search popup; the second, after
            // the set chooser and two backs, opens its detail from the list, whose pickers are
            // then changed one at a time.
            var output = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Add manually", "type Enter a card name Ember", "tap Ember Drake",
                "tap Arcane: Dawn of Embers", "back", "back", "tap Ember Drake", "back", "tap Normal", "tap Foil", "tap Mid",
                "type Near Mint Lightly Played", "type English Japanese", "tap Market", "tap Dawn of Embers, Rare", "tap Tides of Frost",
                "tap detailsImageArtCrop", "back", "quit");
            // The first "back" after the last tap of Ember Drake; its text is the detail view as
            // shown once that back was handled.
            var opened = After(output, "back", from: output.LastIndexOf("> tap Ember Drake"));
            // The total is quantity times price per item: 2 × $4.50 = $9.00.
            Assert.Contains("Price Stats\n          $9.00\n          $4.50\n          2 in Your Inventory\n          Market Price Per Item", opened);
            Assert.Contains("CARD TEXT\n          Flying. When Ember Drake enters play, it deals 2 damage to any target.", opened);
            // An entry of another card in the detail's strip, with its lowest price.
            Assert.Contains("Frost Warden\n              Tides of Frost\n              As low as\n              $0.30", opened);
            // Each picker loads the SKU of the choice and its price; the quantity stays.
            Assert.Contains("GET /v1.39.0/pricing/sku/5003 -> 200", After(output, "tap Foil"));
            // The foil price per item is $12.75, so 2 cards give $25.50.
            Assert.Contains("Price Stats\n          $25.50\n          $12.75", After(output, "tap Foil"));
            // The Mid price per item is $12.50, so the total is 2 × $12.50 = $25.00.
            Assert.Contains("Price Stats\n          $25.00\n          $12.50\n          2 in Your Inventory\n          Mid Price Per Item", After(output, "tap Mid"));
            // No foil Lightly Played printing: the language and condition chosen win over the variant.
            Assert.Contains("- 2x | Ember Drake | Dawn of Embers (EN) | LP | Rare | $3.60", After(output, "type Near Mint Lightly Played"));
            Assert.Contains("- 2x | Ember Drake | Dawn of Embers (JP) | NM | Rare | $2.90", After(output, "type English Japanese"));
            // Tapping the set and rarity line opens the chooser of the card's printings in other
            // sets.
            var chooser = After(output, "tap Dawn of Embers, Rare");
            Assert.Contains("== CardSetChooserPage (popup) ==", chooser);
            Assert.Contains("- Tides of Frost | Ember Drake | Mythic Rare | $26.50", chooser);
            var chosen = After(output, "tap Tides of Frost");
            Assert.Contains("Tides of Frost, Mythic Rare", chosen);
            // The chosen set's price per item is $26.50, and the kept quantity of 2 gives $53.00.
            Assert.Contains("Price Stats\n          $53.00\n          $26.50\n          2 in Your Inventory", chosen);
            Assert.Contains("Flying. Other dragons you control get +1/+1.", chosen);
            Assert.Contains("== ImageViewPopup (popup) ==", After(output, "tap detailsImageArtCrop"));
            // The card's art can't be had here: the image falls back to the missing-image picture.
            Assert.Contains("(FallbackImage: https://cdn.cardvault.example/product/image-missing_in_1000x1000.jpg)", After(output, "tap detailsImageArtCrop"));
        }

        [Fact]
        public void EntryOptionsApplyToTheNextCardsAddedAndAreKept()
        {
            var data = DeviceRun.NewData();
            // Sets Foil and Japanese in the entry options, then adds one card by scanning and one
            // by name, so both are added after the options changed.
            var output = DeviceRun.Run(data, "back", "tap List Entry Options", "type entryoptionsPickerPrintingAC Foil",
                "type entryoptionsPickerLanguageAC Japanese", "back", "camera 1001", "back", "tap Add manually",
                "type Enter a card name Ember", "tap Tides of Frost", "back", "back", "quit");
            // The scanned card has no Japanese foil: the language wins; the searched one has no Japanese at all.
            Assert.Contains("GET /v1.39.0/pricing/sku/5004 -> 200", After(output, "camera 1001"));
            Assert.Contains("GET /v1.39.0/pricing/sku/5017 -> 200", After(output, "tap Tides of Frost"));
            // The final back's screen is the list holding both added cards.
            var list = After(output, "back", from: output.LastIndexOf("> back"));
            Assert.Contains("- 1x | Ember Drake | Dawn of Embers (JP) | NM | Rare | $2.90", list);
            Assert.Contains("- 1x | Ember Drake | Tides of Frost (EN) | NM | Mythic Rare | $65.00", list);
            // A second run on the same data folder shows the options as stored by the first run;
            // the condition was never changed and is Near Mint.
            var again = DeviceRun.Run(data, "tap List Entry Options", "quit");
            Assert.Contains("        Printing: Foil v\n        Condition\n        Condition: Near Mint v\n        Language\n        Language: Japanese v",
                After(again, "tap List Entry Options"));
        }

        [Fact]
        public async Task AlsoPurchasedStripIsLeftToTheLatestCard()
        {
            // Xamarin.Forms is set up before any control is built.
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            // Creates an Application with the two grey colour keys set, so lookups by those keys
            // find a value.
            new Application { Resources = { ["TCGmediumGrey"] = Color.Gray, ["TCGmediumLightGrey"] = Color.Gray } };
            // One TaskCompletionSource per printing id, so the test decides when, and with what,
            // each card's fetch ends.
            var fetches = new Dictionary<int, TaskCompletionSource<List<int>>>();
            // Each fetch stores a new source under the card's id and returns its task, which stays
            // pending until the test sets it.
            var strip = new ShopSimilarScroller { FuncRetrieveListAsync = id => (fetches[id] = new TaskCompletionSource<List<int>>()).Task };
            var first = strip.LoadForCardAsync(new CardAsset { PrintingId = 1001 });
            // The second load is not awaited, and its fetch for 1002 is never completed during the
            // test.
            _ = strip.LoadForCardAsync(new CardAsset { PrintingId = 1002 });
            // The first card's fetch ends with nothing while the second card's is still out: the strip keeps loading.
            fetches[1001].SetResult(new List<int>());
            await first;
            // The loading dots are still the content, so the first card's empty result did not
            // replace the strip.
            Assert.IsType<LoadingIndicatorDots>(strip.Content);
        }

        [Fact]
        public void DetailCoachesShowOnFirstUseOnly()
        {
            // Kept for the last Run, which must see what the first run stored.
            var data = DeviceRun.NewData();
            // What each touch showed: screens[i] after touch i.
            var screens = DeviceRun.Run(data, "back", "tap Add manually", "type Enter a card name frost", "tap Frost Warden", "back", "back",
                "tap Frost Warden", "back", "back", "tap Frost Warden", "back",
                "tap Add manually", "type Enter a card name ember", "tap Tides of Frost", "back", "back",
                "tap Mythic Rare", "back", "back", "tap Mythic Rare", "quit").Split("\n> ").Skip(1).ToArray();
            // screens[3] tapped Frost Warden in the search popup to add it; screens[6] is the
            // first opening of its detail from the list, where the set coach shows.
            Assert.Contains("Is this the correct set? If not, tap to change it.", screens[6].Split("== DetailCoach (popup) ==")[1]);
            // A cheap card opened again, then a valuable one: the valuable card's coach, once.
            Assert.Contains("Your Inventory Overview", screens[9]);
            Assert.DoesNotContain("DetailCoach", screens[9]);
            // screens[16] is the first opening of the Mythic Rare card, which shows the coach
            // about selling.
            Assert.Contains("Create a listing on cardmarket.example by tapping Sell Online.", screens[16].Split("== DetailCoach (popup) ==")[1]);
            Assert.Contains("Your Inventory Overview", screens[19]);
            Assert.DoesNotContain("DetailCoach", screens[19]);
            // A new process on the same data still shows no coach, so the coaches already shown
            // are kept in the data folder.
            var next = DeviceRun.Run(data, "tap Mythic Rare", "quit");
            Assert.Contains("Your Inventory Overview", next);
            Assert.DoesNotContain("DetailCoach", next);
        }
    }
}
