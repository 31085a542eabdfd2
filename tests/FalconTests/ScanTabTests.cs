using System;
using System.Linq;
using FalconAndroid.CameraControl;
using FalconUI.Camera;
using Xunit;
using static FalconTests.DeviceRun;

namespace FalconTests
{
    public class ScanTabTests
    {
        /// <summary>Job 2 (and the scan coach of job 15): the camera adds a card with its price, with a sound and a box
        /// on the overlay; showing it again raises its quantity; a picture of no card adds nothing; the first-scan
        /// coach shows on the first start only.</summary>
        [Fact]
        public void CameraAddsTheCardWithItsPriceAndShowingItAgainRaisesItsQuantity()
        {
            var data = DeviceRun.NewData();
            var screen = DeviceRun.Run(data, "tap coachButtonClose", "camera nocard", "wait 500", "camera 1001", "wait 500",
                "tap coachButtonClose", "wait 300", "camera nocard", "wait 500", "camera 1001", "wait 500", "tap coachButtonClose", "wait 301", "quit");

            Assert.Contains("To scan, place a card on plain paper within the frame.", screen);
            Assert.Contains("Ready to scan!", After(screen, "wait 500"));
            Assert.Contains("GET /v1.39.0/pricing/sku/5001 -> 200", After(screen, "camera 1001"));
            // The scan sound, then the price tier's once the price comes ($4.50 is low).
            Assert.InRange(screen.IndexOf("[sound] pickup2\n"), screen.IndexOf("[sound] pickup9\n") + 1, screen.IndexOf("> tap coachButtonClose", screen.IndexOf("> camera 1001")));
            Assert.Contains("Great! Tap the card name", screen);
            var once = After(screen, "wait 300");
            Assert.Contains("1 card: $4.50", once);
            Assert.Contains("- 1x | Ember Drake | Dawn of Embers (EN) | NM | Rare | $4.50", once);
            // The overlay draws the reticle and the card's blue box.
            Assert.Contains("(RectangleOverlay: lines 8 #FFA9A9A9, 8 #FFFFFFFF, 4 #FF0000FF)", once);
            Assert.Contains("- 1x | Ember Drake", After(screen, "wait 500", 3));
            Assert.Contains("(RectangleOverlay: lines 8 #FFA9A9A9, 8 #FFFFFFFF)\n", After(screen, "wait 500", 3));
            Assert.Contains("- 2x | Ember Drake | Dawn of Embers (EN) | NM | Rare | $4.50", After(screen, "wait 301"));

            var again = DeviceRun.Run(data, "wait 300", "quit");
            Assert.DoesNotContain("To scan, place a card", again);
            Assert.Contains("- 2x | Ember Drake", again);
        }

        /// <summary>The torch turned on while the camera is stopped lights once the camera starts.</summary>
        [Fact]
        public void TorchSetWhileTheCameraIsStoppedLightsWhenItStarts()
        {
            Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
            var activity = Garsania.Android.Platform.GarsaniaMainActivity.Instance;
            Garsania.Android.Platform.GarsaniaMainActivity.Instance = new Garsania.Android.Platform.GarsaniaMainActivity();
            // No context is left from an earlier test, so the granted permission is answered before the torch is set.
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var preview = new AndroidCameraPreview(Android.App.Application.Context, CameraOptions.Rear, false);
            try
            {
                preview.SurfaceCreated(null);
                preview.Flashlight = FlashlightOptions.LightOn;
                preview.OnCaptureActiveChanged(true);
                Assert.Equal(Android.Hardware.Camera.Parameters.FlashModeTorch, preview.CameraPreview.GetParameters().FlashMode);
            }
            finally
            {
                preview.StopCamera();
                Garsania.Android.Platform.GarsaniaMainActivity.Instance = activity;
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>Job 3: the Scan list by hand: swipe buttons, sorts, the list menu's exports and sends, clear.</summary>
        [Fact]
        public void ScanListSwipeSortExportSendAndClear()
        {
            var screen = DeviceRun.Run(DeviceRun.NewData(), "tap coachButtonClose",
                "camera 1001", "wait 500", "tap coachButtonClose", "camera 1002", "wait 500", "tap coachButtonClose", "camera 1003", "wait 500", "tap coachButtonClose",
                "tap cardlistButtonSort", "tap Price (High to Low)", "tap cardlistButtonSort", "tap Reverse Order",
                "tap cardlistButtonSort", "tap Set", "tap cardlistButtonSort", "tap Name",
                "swipe Ember Drake right", "tap +1", "tap coachButtonClose", "tap +4", "swipe Ember Drake left", "tap -1",
                "swipe Frost Warden left", "tap swipe_button_4",
                "tap scanButtonEllipsis", "tap Copy to Clipboard", "tap OK", "tap scanButtonEllipsis", "tap Share with App",
                "tap scanButtonEllipsis", "tap Send to Trade-In", "tap Login", "tap webpopupButtonClose",
                "tap You", "tap Settings", "type Clipboard Export CSV", "back", "tap Log In", "go /login?user=sam@cards.test&password=sellerpass",
                "tap Scan", "tap scanButtonEllipsis", "tap Copy to Clipboard", "tap OK",
                "tap scanButtonEllipsis", "tap Send to Seller Inventory", "tap OK",
                "tap scanButtonEllipsis", "tap Send to Trade-In", "tap Scan a card to trade in", "camera 1001", "wait 3000",
                "tap webpopupButtonClose",
                "tap scanButtonEllipsis", "tap Save to Collection", "type Enter a name Binder", "tap Create",
                "tap Scan", "swipe Abyss Knight left", "tap -1", "tap scanButtonClearList", "tap Clear", "quit");

            string Rows(string touch, int n = 1) => string.Join(",", After(screen, touch, n).Split('\n')
                .Where(l => l.Contains(" | ")).Select(l => l.Split(" | ")[1]));
            Assert.Equal("Abyss Knight,Ember Drake,Frost Warden", Rows("tap Price (High to Low)"));
            Assert.Equal("Frost Warden,Ember Drake,Abyss Knight", Rows("tap Reverse Order"));
            Assert.Equal("Ember Drake,Abyss Knight,Frost Warden", Rows("tap Set"));
            Assert.Equal("Abyss Knight,Ember Drake,Frost Warden", Rows("tap Name"));

            Assert.Contains("- 2x | Ember Drake", After(screen, "tap +1"));
            // +4 rounds up to the next multiple of four.
            Assert.Contains("- 4x | Ember Drake", After(screen, "tap +4"));
            Assert.Contains("- 3x | Ember Drake", After(screen, "tap -1"));
            Assert.Contains("| <-1> | <swipe_button_4>", After(screen, "swipe Frost Warden left"));
            Assert.DoesNotContain("Frost Warden", After(screen, "tap swipe_button_4"));
            Assert.Contains("4 cards: $33.49", After(screen, "tap swipe_button_4"));

            Assert.Contains("[clipboard] 4 cards\n\n  1 Abyss Knight [LOA]\n  3 Ember Drake [DOE]\n", After(screen, "tap Copy to Clipboard"));
            Assert.Contains("[other app] android.intent.action.CHOOSER Share via\n  4 cards\n  1 Abyss Knight [LOA]\n  3 Ember Drake [DOE]\n", After(screen, "tap Share with App"));
            Assert.Contains("[clipboard] Quantity,Name,", After(screen, "tap Copy to Clipboard", 2));
            Assert.Contains("  3,Ember Drake,Ember Drake,Dawn of Embers,", After(screen, "tap Copy to Clipboard", 2));
            var sent = After(screen, "tap Send to Seller Inventory");
            Assert.Contains("POST /v1.39.0/inventory/productLists", sent);
            Assert.Contains("4 cards were sent to your store's inventory.", sent);
            // Signed out, the trade-in placeholder's Login opens the login page, over https on the trade-in page's host.
            Assert.Contains("You must be logged in to use", After(screen, "tap Send to Trade-In"));
            Assert.Contains("Adding 1 Magic card to Trade-In...", After(screen, "tap Send to Trade-In"));
            Assert.Contains("GET /login?ReturnUrl=%2fbuylist -> 200", After(screen, "tap Login"));
            Assert.Contains("Web https://127.0.0.1/login?ReturnUrl=%2fbuylist\n", After(screen, "tap Login"));
            // Signed in, the page's script takes the Magic cards of the list; its
            // scanner gets the phone's one camera from the Scan tab and searches a card's printings; the Scan list keeps its cards.
            var trade = After(screen, "tap Send to Trade-In", 2);
            trade = trade.Substring(trade.IndexOf("== WebViewPopup"));
            Assert.Contains("Signed in as sam@cards.test.\n      Your cards:\n      Ember Drake (Normal, Near Mint, English) x 3: $2.80 each\n      Total: $8.40", trade);
            Assert.DoesNotContain("Abyss Knight", trade);
            Assert.Contains("== WebScannerPopup (popup) ==", After(screen, "tap Scan a card to trade in"));
            Assert.Contains("Searching for Ember Drake...", After(screen, "camera 1001", 2));
            Assert.Contains("Ember Drake - Dawn of Embers: Normal, Near Mint, English $2.80; Foil, Near Mint, English $8.00\n      Ember Drake - Tides of Frost", After(screen, "wait 3000"));
            Assert.Contains("4 cards: $33.49", After(screen, "wait 3000"));
            var saved = After(screen, "tap Create");
            Assert.Contains("- Binder", saved);
            Assert.Contains("- 3x | Ember Drake", saved);
            // -1 on the last copy takes the card off the list.
            Assert.Equal("Ember Drake", Rows("tap -1", 2));
            Assert.Contains("Remove all cards from this list?", After(screen, "tap scanButtonClearList"));
            Assert.Contains("Ready to scan!", After(screen, "tap Clear"));
        }
    }
}
